/*
 * Stores a new drawer state on a known tray's info and finishes at once, with no engine request.
 */
using Dus = Ixvera.Proglibs.Dus.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
    internal class UpdateTrayDrawerTask : ATask
    {
        #region Built-in

        public UpdateTrayDrawerTask(int tray, Ixvera.IFace.Dmmi.TrayDrawerState drawer)
        {
            mTray = tray;
            mDrawer = drawer;
        }

        #endregion Built-in

        #region Implementation of ATask

        internal override void Execute()
        {
            // Asserts the tray is known before its info is fetched.
            Dus.Assert(State.IsTrayKnown(mTray), "");

            State.GetTrayInfo(mTray).UpdateDrawer(mDrawer);

            Done();
        }

        #endregion Implementation of ATask

        #region Members

        /// <summary>
        /// Internal, so code in the same assembly can read the queued values.
        /// </summary>
        internal int mTray;
        internal Ixvera.IFace.Dmmi.TrayDrawerState mDrawer;

        #endregion Members

        public override string ToString()
        {
            return base.ToString() + ": [tray=" + mTray + "][drawer=" + mDrawer + "]";
        }
    }
}
