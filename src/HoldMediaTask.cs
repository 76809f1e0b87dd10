/*
 * Records a hold on a registered media and direction and answers the caller through an
 * IMediaHoldNotification, reporting the registered id and print modes on success or a failure
 * otherwise. Execute clears the notification after answering, so Dispose sends a failure only for
 * a task discarded from the queue before it ran.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Dmmi;

namespace Ixvera.Dvcprx.Dmms.Tray
{
	internal class HoldMediaTask : ATask
	{
		public HoldMediaTask(MediaInfo media, FeedDirection direction, IMediaHoldNotification notification)
		{
			mMedia = media;
			mDirection = direction;
			mNotification = notification;
		}

		public override void Dispose()
		{
			if (mNotification != null)
			{
				mNotification.FailedToHoldMedia();
			}

			base.Dispose();
		}

		internal override void Execute()
		{
			if (State.get.ConnectedToEngine == false)
			{
				Dus.Trace2("ABORT - Not connected.");
				mNotification.FailedToHoldMedia();
			}
			else if (State.get.FlushingMediaInformation == true)
			{
				Dus.Trace2("ABORT - Flushing media information.");
				mNotification.FailedToHoldMedia();
			}
			else if (State.get.IsMediaRegistered(mMedia, mDirection) == false)
			{
				Dus.Trace2("ABORT - Media is not registered.");
				mNotification.FailedToHoldMedia();
			}
			else
			{
				State.get.addMediaHold(mMedia, mDirection);
				mNotification.MediaHeld(mMedia, mDirection, State.get.GetRegisteredMediaId(mMedia, mDirection), State.get.GetRegisteredMedia(mMedia, mDirection).Details.PrintModes);
			}

			// Cleared so the Dispose that follows Done does not report a failure after a success.
			mNotification = null;
			this.Done();
		}

		public override string ToString()
		{
			return base.ToString() + "[media=" + mMedia + "][direction=" + mDirection.ToString() + "]";
		}

		private MediaInfo mMedia;
		private FeedDirection mDirection;
		private IMediaHoldNotification mNotification;
	}
}
