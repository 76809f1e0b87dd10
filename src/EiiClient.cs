/*
 * Bridges the tray module and an engine information server. The constructor connects through
 * IpcFacade, gets the server named "DmmsTray" and registers this object as its client. The
 * outgoing setters write one-element lists to per-tray item paths, each built from a tray id plus
 * a fixed suffix. Incoming updates and configure requests are rescheduled onto State's active
 * object, so parsing and queuing happen there rather than on the calling thread. Each accepted
 * update becomes a task added to State.InnerData.Tasks, except tray-type detection, which goes
 * straight to the system config client.
 */
using System;
using System.Collections.Generic;

using Ixvera.IFace.Eii;
using Ixvera.IFace.Dmmi;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
  //--------------------------------------------------------------------------------------------------
  // interface towards tray module of the dmms process
  // the eii client implementing this interface is to be instantiated by the Tray module itself
  //--------------------------------------------------------------------------------------------------


  internal class EiiClient : IEngineInformationClient
  {
    //variables

    private IEngineInformationInterface mEii;
    /// <summary>
    /// Set in the constructor and cleared by Disconnect; every setter below dereferences it, so
    /// calling one after Disconnect throws NullReferenceException.
    /// </summary>
    private IEngineInformationServer mEiiServer;
    /// <summary>
    /// Leaf item names this client acts on; an update whose last path segment is anything else is
    /// dropped before any tray lookup.
    /// </summary>
    private HashSet<string> mEiItems =  new HashSet<string>{ 
                "trayInformation", 
                "paperAmount", 
                "liftStatus", 
                "drawerStatus",
                "detectedTrayType"
                };

    //constructor


    internal EiiClient()
    {
      // Registration comes last, after mEiiServer is assigned, so this object is fully set up
      // before it is handed to the server.
      mEii = IpcFacade.Instance.Connect_Eii();
      mEiiServer = mEii.GetEngineInformationServer("DmmsTray");
      mEiiServer.RegisterClient(this);
    }

    /// <summary>
    /// Drops both references without calling the server; the update callback below does not use
    /// these fields.
    /// </summary>
    internal void Disconnect() {
      mEiiServer = null;
      mEii = null;
    }

    //functions towards engine information


    internal void SetUndefinedLed(int id, bool value)
    {
      // The LED and switch setters share one pattern: the path is the tray's prefix plus a fixed
      // suffix, and the boolean is sent as a one-element list, 1 for true and 0 for false.
      mEiiServer.SetInformatonItemValue(Convert.TrayIdToMri(id) + "/undefinedSwitchStatus", new List<int> { value ? 1 : 0 });
    }

    internal void SetInUseLed(int id, bool value)
    {
      mEiiServer.SetInformatonItemValue(Convert.TrayIdToMri(id) + "/inUseLedStatus", new List<int> { value ? 1 : 0 });
    }

    internal void SetErrorLed(int id, bool value)
    {
      mEiiServer.SetInformatonItemValue(Convert.TrayIdToMri(id) + "/errorLedStatus", new List<int> { value ? 1 : 0 });
    }

    internal void OpenTray(int id)
    {
      // Sends a fixed one-element list holding 0, whatever the tray's state.
      mEiiServer.SetInformatonItemValue(Convert.TrayIdToMri(id) + "/openInputTray", new List<int> { 0 });
    }

    internal void SetRequestedSeparationEnabled(int id)
    {
      // Always writes 1; nothing in this class writes 0 to this item.
      mEiiServer.SetInformatonItemValue(Convert.TrayIdToMri(id) + "/enabledInputTrayStatus", new List<int> { 1 });
    }

    //functions from IEngineInformationClient

    public void Connected()
    {
    }

    public void Disconnected()
    {
    }

    /// <summary>
    /// The body is scheduled, so this returns at once and values is read later, on the active
    /// object's thread.
    /// </summary>
    public void EngineInformationUpdate(string item, List<int> values)
    {
      State.get.Activeobject.Schedule(() =>
      {
        // Splits at the last '/': for example "a/b/liftStatus" gives the prefix "a/b" and the leaf
        // "liftStatus". An item with no '/' makes lastSlash -1, and Substring then throws.
        int lastSlash = item.LastIndexOf('/');
        string trayMri = item.Substring(0, lastSlash);
        string eiItem = item.Substring(lastSlash + 1);
        int id;

        if (!mEiItems.Contains(eiItem))
        {
          return;
        }

        // This if-statement is to make sure that the engine information is
        // already sent to the tray module. If not, the information is discarded.
        if(!Convert.IsKnownTray(trayMri))
        {
          Dus.Trace1("Unknown tray mri in " + item);
          return;
        }
        // This will always succeed because of the previous if-statement.
        id = Convert.MriToTrayId(trayMri);

        switch (eiItem)
        {
          case "trayInformation":
            // The six values arrive in a fixed order that differs from the task constructor's
            // order, so each is named first and then passed in the task's order.
            Dus.Assert(values.Count == 6);
            // This code updates the parameters of the tray, when information changes.
            int trayType = values[0];
            int paperLevel = values[1];
            int inputTrayAmountOfSheets = values[2];
            int inputTrayDrawerOutButtonState = values[3];
            bool isMediaEmpty = values[4] != 0;
            bool isMediaSensorTriggered = values[5] != 0;
            State.InnerData.Tasks.Add(new UpdateTrayInformationTask(
                id,
                inputTrayAmountOfSheets,
                trayType,
                inputTrayDrawerOutButtonState,
                paperLevel,
                isMediaSensorTriggered,
                isMediaEmpty));
            break;
          case "paperAmount":
            // Three values are required, but only the first, the sheet count, is used.
            Dus.Assert(values.Count == 3);
            // This code updates the number of sheets left in the tray, when information changes.
            int numberOfSheets = values[0];
            State.InnerData.Tasks.Add(new UpdateTrayAmountTask(id, numberOfSheets));
            break;
          case "liftStatus":
            Dus.Assert(values.Count == 1);
            // Maps the engine's lift code to a state; both 2 and 6 mean error, and a code not in
            // the table, such as 3, makes the indexer throw KeyNotFoundException inside the
            // scheduled action.
            TrayLiftState liftState = new Dictionary<int, TrayLiftState>
            {
              {0, TrayLiftState.kLT_DOWN},
              {1, TrayLiftState.kLT_ATTEMPTING},
              {2, TrayLiftState.kLT_ERROR},
              {4, TrayLiftState.kLT_LIFTING},
              {5, TrayLiftState.kLT_UP},
              {6, TrayLiftState.kLT_ERROR}
            }[values[0]];
            State.InnerData.Tasks.Add(new UpdateTrayLiftTask(id, liftState));
            break;
          case "drawerStatus":
            Dus.Assert(values.Count == 1);
            // Codes 0 to 2 map to closed, open and unknown; any other code throws
            // KeyNotFoundException.
            TrayDrawerState drawerState = new Dictionary<int, TrayDrawerState>
            {
              {0, TrayDrawerState.kDS_CLOSED},
              {1, TrayDrawerState.kDS_OPEN},
              {2, TrayDrawerState.kDS_UNKNOWN}
            }[values[0]];
            State.InnerData.Tasks.Add(new UpdateTrayDrawerTask(id, drawerState));
            break;
          case "detectedTrayType":
            Dus.Assert(values.Count == 1);
            // Sent directly rather than queued as a task; the flag is true only when the value is
            // exactly 1.
            State.get.SystemConfigClient.SetDuoTray(trayMri, values[0] == 1);
            break;
          default:
            // The method should not be entered, because of first if-statement.
            break;
        }
      });
    }
    

    public void EngineStateUpdate(EngineState state)
    {
    }

    public void ExecuteConfigureActions(IClientDoneNotification onDone)
    {
      State.get.Activeobject.Schedule(() =>
      {
        // onDone is handed to the queued task instead of being signalled here.
        State.InnerData.Tasks.Add(new EngineConfigurationTask(onDone));
      });
    }
    public void ExecuteUnconfigureActions(IClientDoneNotification onDone)
    {
      // There is nothing to undo, so completion is reported at once, on the calling thread.
      onDone.SignalDone();
    }
  } //endClass
} //endNamespace
