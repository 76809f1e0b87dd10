/*
 * Assigns a registered media and feed direction to one tray as a queued task. Execute checks the
 * engine connection, that no media flush is running and that the media is registered, then sends
 * an assign request with onReady as the reply callback. onReady records the assignment on the
 * tray, refreshes in-use statuses and reports the changes before calling Done, so the queue stays
 * busy until the engine answers.
 */
using System;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Ceiadapterimainnode;
using Ixvera.IFace.Dmmi;

namespace Ixvera.Dvcprx.Dmms.Tray
{
	internal class AssignMediaTask : ATask
	{
		public AssignMediaTask(int trayId, MediaInfo media, FeedDirection direction)
		{
			mMediaId = -1;
			mTrayId = trayId;
			mMedia = media;
			mDirection = direction;
		}

		internal override void Execute()
		{
			if (State.get.ConnectedToEngine == false)
			{
				Dus.Trace2("ABORT - Not connected.");
				this.Done();
				return;
			}

			if (State.get.FlushingMediaInformation)
			{
				Dus.Trace2("ABORT - Synchronizing media.");
				this.Done();
				return;
			}

			// An unregistered media cannot be assigned, so the tray is unassigned and reported,
			// leaving it undefined rather than showing its old media.
			if (State.get.IsMediaRegistered(mMedia, mDirection) == false)
			{
				Dus.Trace2("ABORT - Media not registered.");
				State.get.GetTrayInfo(mTrayId).UnassignMedia();
				State.get.Report_TrayInfoChanged(mTrayId);
				this.Done();
				return;
			}

			Dus.Assert(State.InnerData.trayInfoData.ContainsKey(mTrayId), "Tray unknown in tray info data");

			// Stays -1 when an abort path is taken, which ToString then shows.
			mMediaId = State.get.GetRegisteredMediaId(mMedia, mDirection);

			State.get.CeiAdapterClient.Send_AssignMediaRequest(new MediaAssignment()
			{
				TrayId = Convert.trayIdToCeiadapteri(mTrayId),
				MediaId = Convert.mediaIdToIpc(mMediaId)
			}, onReady);
		}

		private void onReady(TrayId trayId)
		{
			int tray = Convert.trayIdFromCeiadapteri(trayId);
			Dus.Assert(tray == mTrayId, "Unexpected tray id received: " + System.Convert.ToString(tray));

			State.get.GetTrayInfo(tray).AssignMedia(mMedia, mDirection);
			State.get.UpdateInUseStatuses(false);
			State.get.Report_TrayInfoChanged(tray);
			State.get.Report_PaperAmountChanged(mTrayId);

			this.Done();
		}

		public override string ToString()
		{
			return base.ToString() + ": [mediaId=" + System.Convert.ToString(mMediaId) + "][trayId=" + System.Convert.ToString(mTrayId) + "][media=" + mMedia + "][direction=" + mDirection.ToString() + "]";
		}

		private int mMediaId;
		private int mTrayId;
		private MediaInfo mMedia;
		private FeedDirection mDirection;
	}
}
