/*
 * Stores a new lift state on a known tray's info and finishes at once, with no engine request.
 */
using Dus = Ixvera.Proglibs.Dus.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
    internal class UpdateTrayLiftTask : ATask
    {
        #region Built-in

        public UpdateTrayLiftTask(int tray, Ixvera.IFace.Dmmi.TrayLiftState lift)
        {
            mTray = tray;
            mLift = lift;
        }

        #endregion Built-in

        #region Implementation of ATask

        internal override void Execute()
        {
            // Asserts the tray is known before its info is fetched.
            Dus.Assert(State.IsTrayKnown(mTray), "");

            State.GetTrayInfo(mTray).UpdateLift(mLift);

            Done();
        }

        #endregion Implementation of ATask

        #region Members

        /// <summary>
        /// Internal, so code in the same assembly can read the queued values.
        /// </summary>
        internal int mTray;
        internal Ixvera.IFace.Dmmi.TrayLiftState mLift;

        #endregion Members

        public override string ToString()
        {
            return base.ToString() + ": [tray=" + mTray + "][mLift=" + mLift + "]";
        }
    }
}
