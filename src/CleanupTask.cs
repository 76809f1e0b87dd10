/*
 * Finds registered media that no hold covers and that no tray with a defined sheet uses, and
 * queues one UnregisterMediaTask for each such id. The queued tasks do not start until this task
 * calls Done, since it is still the running head of the queue.
 */
using System.Collections.Generic;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
	internal class CleanupTask : ATask
	{
		public CleanupTask()
		{
		}

		internal override void Execute()
		{
			if (State.get.ConnectedToEngine == false)
			{
				this.Done();
				return;
			}

			List<int> toBeUnregistered = new List<int>();
			foreach (KeyValuePair<int, RegisteredMedia> keyValuePair in State.InnerData.registeredMedia)
			{
				RegisteredMedia registeredMedia = keyValuePair.Value;
				if (State.get.IsMediaHeld(registeredMedia.Media, registeredMedia.Direction) == false)
				{
					int id = keyValuePair.Key;
					bool usedInTray = false;

					Dus.Assert(id != -1, "");
					// Trays are compared by registered id, so a tray whose media and direction map
					// to the same id counts as a use.
					foreach (KeyValuePair<int, TrayInfo> pair in State.InnerData.trayInfoData)
					{
						if (pair.Value.SheetDefined)
						{
							int otherId = State.get.GetRegisteredMediaId(pair.Value.Tray.Media, pair.Value.Tray.Direction);

							Dus.Assert(otherId != -1, "");
							if (otherId == id)
							{
								usedInTray = true;
								break;
							}
						}
					}

					if (usedInTray == false)
					{
						toBeUnregistered.Add(id);
					}
				}
			}

			foreach (int mediaId in toBeUnregistered)
			{
				State.InnerData.Tasks.Add(new UnregisterMediaTask(mediaId));
			}

			this.Done();
		}
	}
}
