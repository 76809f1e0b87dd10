/*
 * Applies tray size limits together with the separation and sheet flags to a known tray's info. It
 * finishes at once without any engine request. The values are captured at construction and passed
 * unchanged to TrayInfo.UpdateInformation when the task runs.
 */
using Dus = Ixvera.Proglibs.Dus.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
    internal class UpdateTrayInformationTask : ATask
    {
        #region Built-in

        /// <summary>
        /// The parameter order is min x, min z, max x, max z, and Execute passes them to
        /// UpdateInformation in that same order, so the order must match UpdateInformation's
        /// signature.
        /// </summary>
        public UpdateTrayInformationTask(int tray, int minx, int minz, int maxx, int maxz,
        	bool separationEnabled, bool sheetUndefined)
        {
            mTray = tray;
            mMinx = minx;
            mMaxx = maxx;
        	mMinz = minz;
        	mMaxz = maxz;
        	mSeparationEnabled = separationEnabled;
        	mSheetUndefined = sheetUndefined;
        }

        #endregion Built-in

        #region Implementation of ATask

        internal override void Execute()
        {
            // The tray must be known before its info is fetched.
            Dus.Assert(State.IsTrayKnown(mTray), "");
			
            TrayInfo trayInfo = State.GetTrayInfo(mTray);
            	
            // All six values are applied in one call instead of field by field.
            trayInfo.UpdateInformation(mMinx, mMinz, mMaxx, mMaxz, mSeparationEnabled, mSheetUndefined);

            Done();
        }

        #endregion Implementation of ATask

        #region Members

        internal int mTray;
        internal int mMinx;
        internal int mMinz;
        internal int mMaxx;
        internal int mMaxz;
        internal bool mSeparationEnabled;
        internal bool mSheetUndefined;

        #endregion Members

        public override string ToString()
        {
            return base.ToString() +
            	": [tray=" + mTray + "]" +
            	"[mMinx=" + mMinx + "]" +
            	"[mMaxx=" + mMaxx + "]" +
            	"[mMinz=" + mMinz + "]" +
            	"[mMaxz=" + mMaxz + "]" +
            	"[mSeparationEnabled=" + mSeparationEnabled + "]" +
            	"[mMinx=" + mMinx + "]" +
            	"[mSheetUndefined=" + mSheetUndefined + "]";
        }
    }
}
