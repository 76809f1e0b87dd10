/*
 * Registers a media and feed direction with the engine. After the connection, flush and
 * already-registered checks, it reads the media's characteristics from the catalogue client, takes
 * a local id from State.RegisterMedia and sends that id with the settings and print modes to the
 * engine adapter. The task finishes only when onReady receives the reply, so later queued tasks
 * wait for the registration.
 */
using System;
using System.Collections.Generic;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Ceiadapterimainnode;
using Ixvera.IFace.Dmmi;

namespace Ixvera.Dvcprx.Dmms.Tray
{
	internal class RegisterMediaTask : ATask
	{
		public RegisterMediaTask(MediaInfo media, FeedDirection direction)
		{
			mMedia = media;
			mDirection = direction;
		}

		internal override void Execute()
		{
			if (State.get.ConnectedToEngine == false)
			{
				Dus.Trace2("ABORT - Not connected");
				this.Done();
				return;
			}

			if (State.get.FlushingMediaInformation == true)
			{
				Dus.Trace2("ABORT - Flushing media information.");
				this.Done();
				return;
			}

			if (State.get.IsMediaRegistered(mMedia, mDirection))
			{
				Dus.Trace2("ABORT - Media already registered.");
				this.Done();
				return;
			}

			// An empty result means the catalogue does not know the media; no local id is taken
			// then.
			Dictionary<string, Dictionary<string, string>> characteristics = State.get.McatClient.GetMediaCharacteristics(mMedia);
			if (characteristics.Count == 0)
			{
				Dus.Trace2("ABORT - Media not found in catalogue.");
				this.Done();
				return;
			}

			// The local id is taken before the request is built, since the request carries it.
			mId = State.get.RegisterMedia(mMedia, mDirection);
			Dus.Trace2(ToString());

			SettingList setting = new SettingList();
			PrintModeList printModeList = new PrintModeList();
			foreach (KeyValuePair<string, Dictionary<string, string>> pair in characteristics)
			{
				// The entry with an empty key holds settings not tied to any print mode; every
				// other key names a print mode whose settings go into a list of their own.
				if (pair.Key == "")
				{
					foreach (KeyValuePair<string, string> keyval in pair.Value)
					{
						setting.Add(new Setting {Key = keyval.Key, Value = keyval.Value} );
					}
				}
				else
				{
					PrintMode printMode = new PrintMode();
					SettingList modeSettings = new SettingList();
					foreach (KeyValuePair<string, string> keyval in pair.Value)
					{
						modeSettings.Add(new Setting {Key = keyval.Key, Value = keyval.Value} );
					}
					printMode.Mode = Convert.ToUTF7(pair.Key);
					printMode.SettingList = modeSettings;
					printModeList.Add(printMode);
				}
			}

			State.get.CeiAdapterClient.Send_RegisterMediaRequest(new MediaRegistration()
				{
					MediaId=Convert.mediaIdToIpc(mId), 
					Orientation=Convert.feedDirectionToIpc[mDirection],
					SettingList=setting,
					PrintModeList=printModeList
				}, onReady);
		}

		private void onReady(MediaId id)
		{
			// The reply must carry the same id that was sent.
			Dus.Assert(id.Id == mId, "Unexpected media id received: " + System.Convert.ToString(id));
			this.Done();
		}

		public override string ToString()
		{
			return base.ToString() + ": [mediaId=" + System.Convert.ToString(mId) + "][media=" + mMedia + "][direction=" + mDirection.ToString() + "]";
		}

		private int mId = -1;
		private MediaInfo mMedia;
		private FeedDirection mDirection;
	}
}
