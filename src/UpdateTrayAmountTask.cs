/*
 * Stores a new fill percentage on a known tray's info and finishes at once, without any engine
 * request.
 */
using Dus = Ixvera.Proglibs.Dus.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
    internal class UpdateTrayAmountTask : ATask
    {
        #region Built-in

        public UpdateTrayAmountTask(int tray, int percentage)
        {
            mTray = tray;
            mPercentage = percentage;
        }

        #endregion Built-in

        #region Implementation of ATask

        internal override void Execute()
        {
            // The tray must be known before its info is fetched.
            Dus.Assert(State.IsTrayKnown(mTray), "");

            State.GetTrayInfo(mTray).UpdateAmount(mPercentage);
            
            Done();
        }

        #endregion Implementation of ATask

        #region Members

        /// <summary>
        /// Internal, so code in the same assembly can read the queued values.
        /// </summary>
        internal int mTray;
        internal int mPercentage;

        #endregion Members

        public override string ToString()
        {
            return base.ToString() + ": [tray=" + mTray + "][percentage=" + mPercentage + "]";
        }
    }
}
