/*
 * Adds each newly connected QA media client to the shared QA client list. The proxy is built on
 * the calling thread, but the list is touched only inside an action scheduled on the tray's active
 * object. A new client is sent the current QA media mapping right away if one exists.
 */
using System;
using System.Linq;
using AmsClientVendor.Utils;
using Ixvera.IFace.AO;
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.Devicecontrol;
using Ixvera.Proglibs.Dus;
using static dmmi;

namespace Ixvera.Dvcprx.Dmms.Tray
{
class QaMediaInfoClientImpl : IConnectionHandler
{
  public QaMediaInfoClientImpl()
  {
  }

  // from the viewpoint of the server: happens from another thread then the active object
  public void Connected(foreign_client cl)
  {
    mediaInfoService obj = cl.GetMihObj();
    IQaMediaInfoClient proxy = NetStdRemoting.CreateProxy<IQaMediaInfoClient>(obj, "CsRemoting2");
    State.get.Activeobject.Schedule(() =>
    {
      // A proxy already in the list is skipped, so it is neither added nor sent the mapping a
      // second time.
      if (!State.InnerData.qaclients.Contains(proxy))
      {
        Dus.Assert(State.get.Activeobject.IsScheduled, "connected from wrong thread");
        State.InnerData.qaclients.Add(proxy);
        if (State.InnerData.qaMediaMapping != null)
        {
          proxy.QaMediaMappingChanged(State.InnerData.qaMediaMapping);
        }
      }
    });
  }
}
}
