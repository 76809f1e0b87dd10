/*
 * Runs media synchronization as a chain of queued tasks that share flags on State. The start task
 * opens a wait entry and sets both flags. The check task moves on to flushing only when no media
 * are held. The flush task clears local registrations, asks the engine to flush, and then
 * re-queues register and assign tasks for every tray with a defined sheet. The done task clears
 * the flags, removes the wait entry, and either restarts the chain or refreshes QA media. Each
 * step appends its successor to State.InnerData.Tasks instead of calling it directly.
 */
using Dus = Ixvera.Proglibs.Dus.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
    internal class MediaSynchronizationStartTask : ATask
    {
        /// <summary>
        /// The same key selects the wait server and names the wait entry, so the done task must
        /// remove the entry with this exact key.
        /// </summary>
        internal const string sWaitKey = "MediaSynchronization";

        #region Implementation of ATask

        internal override void Execute()
        {         
            State.Report_MediaSynchronizationStart();          
            Ixvera.IFace.Dmmi.WaitInfo waitInfo = new Ixvera.IFace.Dmmi.WaitInfo();
            waitInfo.InProcessWait = true;
            waitInfo.WaitReason = Ixvera.IFace.Dmmi.WaitReason.MEDIA_SYNC;
            IpcFacade.Instance.Connect_Dmmi().GetWaitInfoServer(sWaitKey).AddWait(sWaitKey, waitInfo);

            // Both flags are set before the connection check, so later tasks see a sync in
            // progress even on the abort path; the done task resets them.
            State.FlushingMediaInformation = true;
            State.WaitingForMediaReleased = true;

            if (!State.ConnectedToEngine)
            {
                Dus.Trace2("ABORT - Not connected");
                
                // Even when not connected, the chain still ends through the done task, so the wait
                // entry is removed and the sync count is decremented.
                State.InnerData.Tasks.Add(new MediaSynchronizationDoneTask()); // Add ending the media synchronization 

                Done();
                return;
            }

            State.InnerData.Tasks.Add(new CheckAllMediaReleasedTask());
            Done();
        }

        #endregion

    }

    internal class CheckAllMediaReleasedTask : ATask
    {
        #region Implementation of ATask

        internal override void Execute()
        {
            // Either flag may have been cleared by a done task that ran in between; this check
            // then ends without queuing a flush.
            if (!State.FlushingMediaInformation)
            {
                Dus.Trace2("ABORT - Not flushing media information anymore");
                Done();
                return;
            }

            if (!State.WaitingForMediaReleased)
            {
                Dus.Trace2("ABORT - Not waiting for media release anymore");
                Done();
                return;
            }

            // A flush is queued only once nothing is held. Otherwise this task finishes and leaves
            // WaitingForMediaReleased true.
            if (State.InnerData.heldMedia.Count == 0) 
            {
                State.WaitingForMediaReleased = false;
                State.InnerData.Tasks.Add(new FlushEngineMediaTask());
            }
            else
            {
                Dus.Trace2("Media held by PBE");
            }



            Done();
        }

        #endregion
    }

    internal class FlushEngineMediaTask : ATask
    {
        #region Implementation of ATask

        internal override void Execute()
        {
            // Precondition set by the check task, which queues this task only when the held set is
            // empty.
            Dus.Assert(State.InnerData.heldMedia.Count == 0, "");

            // Cleared before the connection check, so the local registry is empty even if the
            // flush is aborted.
            State.InnerData.registeredMedia.Clear();

            if (!State.ConnectedToEngine)
            {
                Dus.Trace2("ABORT - Not connected");
                
                State.InnerData.Tasks.Add(new MediaSynchronizationDoneTask()); // Add ending the media synchronization 

                Done();
                return;
            }

            // Done is not called here; the task stays open until the flush reply invokes
            // onFlushReady.
            State.CeiAdapterClient.Send_FlushMediaInfoRequest(onFlushReady);
        }

        private void onFlushReady()
        {
            State.FlushingMediaInformation = false;
            // Registrations were cleared, so media ids start over from 1.
            State.NextUniqueMediaId = 1;

            foreach (var trayTuple in State.InnerData.trayInfoData)
            {
                if (trayTuple.Value.SheetDefined)
                {
                    // Registration is queued before assignment for each tray, so the assign step
                    // finds its media already registered.
                    State.InnerData.Tasks.Add(new RegisterMediaTask(trayTuple.Value.Tray.Media, trayTuple.Value.Tray.Direction));
                    State.InnerData.Tasks.Add(new AssignMediaTask(trayTuple.Key, trayTuple.Value.Tray.Media, trayTuple.Value.Tray.Direction));
                }
            }

            // Queued after all re-registrations, so the sync completes only after the trays are
            // re-populated.
            State.InnerData.Tasks.Add(new MediaSynchronizationDoneTask());
         
            Done();
        }

        #endregion

    }


    internal class MediaSynchronizationDoneTask : ATask
    {
        #region Implementation of ATask

        internal override void Execute()
        {
            State.WaitingForMediaReleased = false;
            State.FlushingMediaInformation = false;
            IpcFacade.Instance.Connect_Dmmi().GetWaitInfoServer(MediaSynchronizationStartTask.sWaitKey).RemoveWait(MediaSynchronizationStartTask.sWaitKey);
            State.Report_MediaSynchronizationDone();
            Done();

            // Counts queued sync requests. For example, 2 becomes 1 and a fresh start task is
            // queued; 1 becomes 0 and QA media are refreshed instead.
            State.SynchronizeMediaCount--;
            Dus.Assert(State.SynchronizeMediaCount >= 0, "Mismatch in media synchronization counts");

            if (State.SynchronizeMediaCount > 0)
            {
                State.InnerData.Tasks.Add(new MediaSynchronizationStartTask());  // Add a media update during flushing  
            }
            else
            {
                State.McatClient.UpdateQaMedia();
                State.Update_QA_Media_Mapping(false);
            }
        }

        #endregion
    }
}
