/*
 * Keeps a session with the persist server and copies persisted printer data into the tray model.
 * The constructor opens the session. Init then uses it to build a PersistTray for each persisted
 * input tray that the system configuration gives a capacity for, and to load the QA-media
 * frequency and sheet count into State.InnerData. Both QA-media values are also subscribed, so
 * each later change is applied again through State.get.Update_QA_Media_Mapping. Disconnect
 * disposes the trays and ends the session, so calls go constructor, Init, then Disconnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvera.Proglibs.Dus;
using Convert = Ixvera.Dvcprx.Dmms.Tray.Convert;
using Ixvera.IFace.Persisti;
using Ixvera.ctlrsvc.Persist.Types;
using Ixvera.IFace.Dmmi;

namespace Ixvera.Dvcprx.Dmms.Tray
{
  /// <summary>
  /// The client <-> server-port for persisting state-changes.
  /// </summary>
  public class PersistClient
  {
    private IPersist mServer = null;
    /// <summary>
    /// Session returned by RegisterClient, and Init reads every resource through it; after
    /// Disconnect sets it to null, a call to Init fails with a null reference.
    /// </summary>
    private IServerSession mServerSession = null;
    public bool WaitStateShown { get; private set; }

    /// <summary>
    /// Trays, keyed by their physical trayNumber.
    /// </summary>
    internal Dictionary<int, PersistTray> Trays = new Dictionary<int, PersistTray>();

    /// <summary>
    /// Connects to the persist-server, and registers ourselves as a client.
    /// </summary>
    public PersistClient()
    {
      WaitStateShown = false;
      mServer = IpcFacade.Instance.ConnectPersist();
      mServerSession = mServer.RegisterClient("MediaLibrary");
    }

    /// <summary>
    /// unregisters ourselves as a client from the persist-server.
    /// </summary>
    public void Disconnect()
    {
      // Each tray is disposed before the dictionary is cleared, so no PersistTray keeps its
      // resource or tray state once the client is disconnected.
      foreach (var iter in Trays)
      {
        iter.Value.Dispose();
      }
      Trays.Clear();

      // The session is unregistered only after the trays are released; nulling both fields
      // afterwards makes any later use fail instead of reusing the old session.
      mServerSession.UnregisterClient();
      mServerSession = null;
      mServer = null;
    }

    internal void Init()
    {
      Dus.Trace2("Reading persisted data");

      // Fetch capacity upper limit from SysConf.
      Dictionary<int, int> maxSheets = new Dictionary<int, int>();
      // Builds a map from tray number to maximum sheets; Dictionary.Add throws if two available
      // trays report the same number.
      IpcFacade.Instance.ConnectSystemConfig().
                           RegisterClient("MediaLibrary").
                           GetPrinterConfiguration().
                           GetAvailableInputTrays().
                           ForEach(tray => {
                                           maxSheets.Add(tray.GetTrayNumber(), tray.GetMaxSheets());
                                           Dus.Trace2(String.Format("Capacity for tray {0}: {1}", tray.GetTrayNumber(), tray.GetMaxSheets()));
                                         });

      // found is passed by ref and reused for all three lookups below, so each Assert checks the
      // value set by the call just before it.
      bool found = false;
      IResource resInputList = mServerSession.GetResourceByPath(PersistPaths.RES_PRINT_ENGINE_RES_LIST_INPUTS, ref found);
      Dus.Assert(found, "Could not find RES_LIST_INPUTS");

      // Construct the PersistTrays.
      resInputList.GetAllChildResources().
                     ForEach(trayResource =>
                             {
                               Dus.Assert(trayResource.HasAttribute(RemInputLib.ATTR_TRAY_ID));
                               int trayId = trayResource.GetIntAttribute(RemInputLib.ATTR_TRAY_ID);

                               // Persisted trays that the system configuration does not list get
                               // no PersistTray, so Trays holds only trays with a known capacity.
                               if (maxSheets.ContainsKey(trayId))
                               {
                                 // The new instance is not stored here because the PersistTray
                                 // constructor adds itself to Trays under trayId.
                                 new PersistTray(this, trayResource, trayId, maxSheets[trayId]);
                               }
                             });

      // Fetch the current path for QA-Media
      IResource resQaMedia = mServerSession.GetResourceByPath(PersistPaths.RES_MODULAR_RESOURCE_MODEL_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_PRINTER_RES_LIST_ENGINE_INFORMATION_ITEMS_RES_ENGINE_INFORMATION_ITEM_ATTR_ID_STRING_INSERT_NFD_TESTCHARTS_AFTER_X_PRINTS_RES_LIST_VALUES_RES_VALUE, ref found);
      Dus.Assert(found, "Could not find insertNfdTestChartsAfterXPrints");
      // Read once at start; the subscription below keeps QaMediaFrequency current and refreshes
      // the QA-media mapping on each change.
      State.InnerData.QaMediaFrequency = resQaMedia.GetIntAttribute(RemAttributesLib.AI_INT_VALUE);
      resQaMedia.SubscribeAttributeChanged(new IntAttributeNotifier(RemAttributesLib.AI_INT_VALUE,
                                                                    frequency =>
                                                                    {
                                                                      Dus.Trace2("[frequency=" + frequency + "]");
                                                                      State.InnerData.QaMediaFrequency = frequency;
                                                                      State.get.Update_QA_Media_Mapping(false);
                                                                    }));

      // Fetch 'insertNfdTestChartsEnabled' - whether the number-of-sheets for testcharts should be 1 (=false) or 2 (=true).
      IResource resNumberOfSheets = mServerSession.GetResourceByPath(PersistPaths.RES_MODULAR_RESOURCE_MODEL_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_PRINTER_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_EMBEDDEDCONTROL_RES_LIST_ENGINE_INFORMATION_ITEMS_RES_ENGINE_INFORMATION_ITEM_ATTR_ID_STRING_INSERTION_OF_MICRTESTCHARTS_ENABLED_RES_LIST_VALUES_RES_VALUE, ref found);
      Dus.Assert(found, "Could not find insertionOfMicrTestchartsEnabled");
      // The persisted int is treated as a flag: 1 gives 2 test-chart sheets, and any other value,
      // such as 0, gives 1.
      State.InnerData.QaMediaNumberOfSheets = resNumberOfSheets.GetIntAttribute(RemAttributesLib.AI_INT_VALUE) == 1 ? 2 : 1;
      resNumberOfSheets.SubscribeAttributeChanged(new IntAttributeNotifier(RemAttributesLib.AI_INT_VALUE,
                                                                           enabled =>
                                                                           {
                                                                             State.InnerData.QaMediaNumberOfSheets = enabled == 1 ? 2 : 1;
                                                                             Dus.Trace2("[numberOfSheets=" + State.InnerData.QaMediaNumberOfSheets + "]");
                                                                             State.get.Update_QA_Media_Mapping(false);
                                                                           }));
    }

    /// <summary>
    /// Glue to handle int-type attribute-changes.
    /// </summary>
    private class IntAttributeNotifier : INotifyAttribute
    {
      private Action<int> mOnChange; // func = handler
      private int mId = -1; // attribute-id

      public IntAttributeNotifier(int id, Action<int> onChange)
      {
        mId = id;
        mOnChange = onChange;
      }

      /// <summary>
      /// Handler for attribute-changes; schedules the handler for a change of our attribute.
      /// </summary>
      public void AttributeChanged(NotifyAttributeData data)
      {
        // Each notifier reacts only to the attribute id it was built with, and changes to other
        // attributes of the same resource are ignored.
        if (data.Id == mId)
        {
          Dus.Assert(data.HasIntValue);
          // The handler is not run inside the notification call; it is passed to
          // State.get.Activeobject.Schedule with the int value captured now.
          State.get.Activeobject.Schedule(() => mOnChange(data.IntValue.Value));
        }
      }
    }
  }
}
