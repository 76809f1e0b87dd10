/*
 * Asks the engine adapter to unassign the media of one tray. When the reply arrives, the task
 * clears the tray's media locally, recomputes in-use statuses and reports the tray as changed. If
 * no engine is connected, it finishes without touching local state.
 */
using Dus = Ixvera.Proglibs.Dus.Dus;
using System;

namespace Ixvera.Dvcprx.Dmms.Tray
{
    /*!
     * Task - unassign media from a tray
     */
    internal class UnassignMediaTask : ATask
    {
        #region Built-in

        public UnassignMediaTask(int trayId)
        {
            mTrayId = trayId;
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

            // The tray must already be present in trayInfoData.
            Dus.Assert(State.InnerData.trayInfoData.ContainsKey(mTrayId), "Tray unknown in tray info data");

            // The tray id is converted to adapter form here and converted back in onReady for
            // comparison; Done waits for that reply.
            State.CeiAdapterClient.Send_UnassignMediaRequest(Convert.trayIdToCeiadapteri(mTrayId), onReady);
        }

        #endregion Implementation of ATask

        #region Private

        private void onReady(Ixvera.IFace.Ceiadapterimainnode.TrayId trayId)
        {
            int tray = Convert.trayIdFromCeiadapteri(trayId);

            Dus.Assert(tray == mTrayId, "Unexpected tray id received: " + System.Convert.ToString(tray));

            State.GetTrayInfo(tray).UnassignMedia();
            // Runs after UnassignMedia so the statuses reflect the cleared tray.
            State.UpdateInUseStatuses(false);
            State.Report_TrayInfoChanged(tray);

            Done();
        }
        #endregion

     
        #region Members

        private int mTrayId;

        #endregion Members

        public override string ToString()
        {
            return base.ToString() + ": [trayId=" + System.Convert.ToString(mTrayId) + "]";
        }
    }
}
