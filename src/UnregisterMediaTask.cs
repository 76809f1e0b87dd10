/*
 * Unregisters one media id. The local record is removed when the task is constructed, and the
 * engine request is sent later when the task executes. If the engine is not connected or a flush
 * is in progress, no request is sent, but the local removal has already happened.
 */
using Dus = Ixvera.Proglibs.Dus.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
    internal class UnregisterMediaTask : ATask
    {
        #region Built-in

        /// <summary>
        /// The registry is updated when the task is created, not when it runs, so queuing this task
        /// removes the entry even if Execute later aborts.
        /// </summary>
        public UnregisterMediaTask(int mediaId)
        {
            // keep track of the media synchronization
            Dus.Assert(State.InnerData.registeredMedia.ContainsKey(mediaId), "Media unknown in media info data");
            State.InnerData.registeredMedia.Remove(mediaId);
            
            mMediaId = mediaId;
        }

        #endregion Built-in

        #region Implementation of ATask

        internal override void Execute()
        {
            if (!State.ConnectedToEngine)
            {
                Done();
                return;
            }
                
            // During a flush the engine's media information is being discarded anyway, so no
            // request is sent.
            if (State.FlushingMediaInformation) // MediaSynchronizationStartTask is running
            {
                Dus.Trace2("ABORT - Flushing media information.");
                Done();
                return;
            }
            
            Dus.Trace2(ToString());

            State.CeiAdapterClient.Send_UnregisterMediaRequest(Convert.mediaIdToIpc(mMediaId), onReady);
        }

        #endregion Implementation of ATask

        #region Private
            /// <summary>
            /// The returned media id is not checked; the reply only ends the task.
            /// </summary>
            private void onReady(Ixvera.IFace.Ceiadapterimainnode.MediaId mediaId)
            {
                Done();
            }
        #endregion

        #region Members

        private int mMediaId;

        #endregion Members

        public override string ToString()
        {
            return base.ToString() + ": [mediaId=" + System.Convert.ToString(mMediaId) + "]";
        }
    }
}
