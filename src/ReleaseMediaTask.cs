/*
 * Removes one hold on a media and direction, only tracing when no such hold exists. While media
 * information is being flushed, every release queues a CheckAllMediaReleasedTask, so the flush
 * state is rechecked each time a hold goes away.
 */
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Dmmi;

namespace Ixvera.Dvcprx.Dmms.Tray
{
	internal class ReleaseMediaTask : ATask
	{
		public ReleaseMediaTask(MediaInfo media, FeedDirection direction)
		{
			mMedia = media;
			mDirection = direction;
		}

		internal override void Execute()
		{
			if (State.get.IsMediaHeld(mMedia, mDirection) == false)
			{
				Dus.Trace2("ABORT - Media not found in held media administration: [media=" + mMedia + "][direction=" + mDirection.ToString() + "]");
			}
			else
			{
				State.get.removeMediaHold(mMedia, mDirection);
			}

			if (State.get.FlushingMediaInformation)
			{
				State.InnerData.Tasks.Add(new CheckAllMediaReleasedTask());
			}

			this.Done();
		}

		public override string ToString()
		{
			return base.ToString() + "[media=" + mMedia + "][direction=" + mDirection.ToString() + "]";
		}

		private MediaInfo mMedia;
		private FeedDirection mDirection;
	}
}
