/*
 * Holds the state of one input tray: its assigned media and feed direction, slider limits, drawer
 * and lift states, fill level and the LED states last sent to the engine. The constructor adds the
 * object to State's trayInfoData and reports it, so creating one has side effects. The Update
 * methods act only when a value differs, recompute derived state such as assign state, sheet count
 * and LEDs, report the change and, where media availability can change, refresh the QA media
 * mapping. UpdateAssignedState decides Undefined, Ok or Error from the sheet definition and
 * whether the media fits the sliders.
 */
using System;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.Devicecontrol;
using FeedDirection = Ixvera.IFace.Dmmi.FeedDirection;

namespace Ixvera.Dvcprx.Dmms.Tray
{
	public class TrayInfo
	{
		public int Id;

		public Ixvera.IFace.Dmmi.TrayInfo Tray = new Ixvera.IFace.Dmmi.TrayInfo();
		public Ixvera.IFace.Dmmi.PaperAmount Amount = new Ixvera.IFace.Dmmi.PaperAmount();
		/// <summary>
		/// While false, UpdateAssignedState makes the tray Undefined whatever Tray.Media holds.
		/// </summary>
		internal bool SheetDefined;
		/// <summary>
		/// InUseLed, ErrorLed and UndefinedLed hold the values last sent to the engine, so
		/// UpdateEngineLeds sends only changes.
		/// </summary>
		internal bool InUseLed;
		internal bool ErrorLed;
		internal bool UndefinedLed;
		/// <summary>
		/// Sheet count when full; NumberOfSheets is this scaled by FillPercentage.
		/// </summary>
		internal int MaxCapacity;

		public TrayInfo(int id, bool sheetDefined, MediaInfo media, FeedDirection direction, int capacity, int minx, int maxx, int minz, int maxz)
		{
			Id = id;
			SheetDefined = sheetDefined;
			Tray.Media = media;
			Tray.Direction = direction;
			Tray.SliderMinX = minx;
			Tray.SliderMaxX = maxx;
			Tray.SliderMinZ = minz;
			Tray.SliderMaxZ = maxz;

			Tray.InUse = false;
			Tray.IsPresent = true;
			Tray.MediaId = null;
			Tray.MediaPrintModes = null;

			Amount.FillPercentage = 0;
			Amount.NumberOfSheets = 0;
			Amount.PaperThickness = 102;

			MaxCapacity = capacity;

			// A defined sheet whose media is missing from the catalogue is made undefined before
			// the assign state is computed.
			if (SheetDefined && State.get.McatClient.GetMediaCharacteristics(Tray.Media).Count == 0)
			{
				Dus.Trace2("Media not found in catalogue: Undefining sheet.");
				SheetDefined = false;
			}

			// The assign state is computed before the object is added and reported, so the first
			// report already carries it.
			UpdateAssignedState();
			State.InnerData.trayInfoData.Add(Id, this);
			State.get.Report_TrayInfoChanged(Id);
			State.get.Report_PaperAmountChanged(Id);
		}

		internal void AssignMedia(MediaInfo media, FeedDirection direction)
		{
			SheetDefined = true;
			Tray.Media = media;
			Tray.Direction = direction;

			UpdateAssignedState();
			UpdateNumberOfSheets();

			// The assignment is persisted and the QA media mapping refreshed only after the assign
			// state and sheet count are recomputed.
			State.get.PersistClient.Trays[Id].PersistAssignedState();
			State.get.Update_QA_Media_Mapping(false);

			Dus.Trace2( ToString() );
		}

		internal void UnassignMedia()
		{
			// Tray.Media and Tray.Direction keep their old values; only SheetDefined marks the
			// tray as empty.
			SheetDefined = false;

			UpdateAssignedState();
			UpdateNumberOfSheets();

			State.get.PersistClient.Trays[Id].PersistAssignedState();
			State.get.Update_QA_Media_Mapping(false);

			Dus.Trace2( ToString() );
		}

		/// <summary>
		/// True only when a sheet is defined and the media fits the sliders or exceeds the
		/// detectable size.
		/// </summary>
		internal bool HasAssignedMedia()
		{
			return SheetDefined && Tray.AssignState == AssignState.Ok;
		}

		/// <summary>
		/// Long edge feed uses Length across the feed and short edge uses Width; UpdateAssignedState
		/// checks this size against the sliders.
		/// </summary>
		internal int GetCrossFeedSize()
		{
			return (Tray.Direction == FeedDirection.LongEdgeFeed) ? Tray.Media.Length : Tray.Media.Width;
		}

		internal void UpdateDrawer(TrayDrawerState drawer)
		{
			if (drawer == Tray.DrawerState)
			{
				return;
			}

			Tray.DrawerState = drawer;
			State.get.Report_TrayInfoChanged(Id);
			State.get.Update_QA_Media_Mapping(false);
		}

		internal void UpdateLift(TrayLiftState lift)
		{
			if (lift == Tray.LiftState)
			{
				return;
			}

			Tray.LiftState = lift;

			// The lift state feeds the error LED, which is lit while Releasing, so LEDs are
			// updated after it changes.
			UpdateEngineLeds(false);
			State.get.Report_TrayInfoChanged(Id);
			State.get.Update_QA_Media_Mapping(false);
		}

		internal void UpdateInformation(int minx, int minz, int maxx, int maxz, bool separationEnabled, bool sheetUndefined)
		{
			// A sheetUndefined of true always passes, even with unchanged sliders, so the sheet
			// still gets undefined.
			if (minx == Tray.SliderMinX && minz == Tray.SliderMinZ && maxx == Tray.SliderMaxX && maxz == Tray.SliderMaxZ && separationEnabled == Tray.SeparationEnabled && sheetUndefined == false)
			{
				return;
			}

			Tray.SliderMinX = minx;
			Tray.SliderMaxX = maxx;
			Tray.SliderMinZ = minz;
			Tray.SliderMaxZ = maxz;
			Tray.SeparationEnabled = separationEnabled;

			// sheetUndefined can only clear SheetDefined, never set it.
			SheetDefined = sheetUndefined ? false : SheetDefined;

			AssignState prevState = Tray.AssignState;
			UpdateAssignedState();

			State.get.Report_TrayInfoChanged(Id);

			if (prevState != Tray.AssignState)
			{
				State.get.Update_QA_Media_Mapping(false);
			}
		}

		internal void UpdateAmount(int percentage)
		{
			if (percentage == Amount.FillPercentage)
			{
				return;
			}

			int prevPercentage = Amount.FillPercentage;

			Amount.FillPercentage = percentage;
			UpdateNumberOfSheets();
			State.get.Report_PaperAmountChanged(Id);

			// The QA mapping is refreshed only when the tray becomes empty or stops being empty,
			// e.g. 0 to 40 or 40 to 0, but not 40 to 60.
			if (prevPercentage == 0 || percentage == 0)
			{
				State.get.Update_QA_Media_Mapping(false);
			}
		}

		internal void UpdateInUse(bool inUse, bool notify)
		{
			if (Tray.InUse != inUse)
			{
				Tray.InUse = inUse;

				if (notify)
				{
					State.get.Report_TrayInfoChanged(Id);
				}
			}

			// Runs even when InUse is unchanged; UpdateEngineLeds itself sends only values that
			// differ.
			UpdateEngineLeds(false);
		}

		internal void UpdateAssignedState()
		{
			Dus.Trace2("");
			// Cleared first so an unregistered media (id -1) leaves MediaId and MediaPrintModes null
			// rather than holding those of the previous media.
			Tray.MediaId = null;
			Tray.MediaPrintModes = null;

			if (SheetDefined == false)
			{
				Dus.Trace2("no sheetdefined");
				Tray.AssignState = AssignState.Undefined;
				Amount.PaperThickness = 102;
				UpdateEngineLeds();
				return;
			}

			Amount.PaperThickness = State.get.McatClient.GetSheetThickness( Tray.Media );

			int mediaId = State.get.GetRegisteredMediaId(Tray.Media, Tray.Direction);
			Dus.Trace2("thickness [" + Amount.PaperThickness.Value + "]; id [" + mediaId + "]");
			if (mediaId != -1)
			{
				Tray.MediaId = mediaId;
			}

			RegisteredMedia media = State.get.GetRegisteredMedia(Tray.Media, Tray.Direction);
			if (media != null)
			{
				Tray.MediaPrintModes = media.Details.PrintModes;
			}

			// Example with long edge feed and media Width 210, Length 297: crossFeedSize is 297
			// and feedLength 210, checked against the X and Z slider ranges.
			int crossFeedSize = GetCrossFeedSize();
			int feedLength = (Tray.Direction == FeedDirection.LongEdgeFeed) ? Tray.Media.Width : Tray.Media.Length;

			bool fits = crossFeedSize >= Tray.SliderMinX && crossFeedSize <= Tray.SliderMaxX && feedLength >= Tray.SliderMinZ && feedLength <= Tray.SliderMaxZ;
			if (!fits)
			{
				// Media too large for the sliders to detect counts as fitting: with
				// MaxDetectableXSize 500, a cross-feed size of 600 outside the sliders still gives
				// Ok.
				fits = crossFeedSize > State.get.SystemConfigClient.MaxDetectableXSize || feedLength > State.get.SystemConfigClient.MaxDetectableZSize;
			}
			if (fits)
			{
				Tray.AssignState = AssignState.Ok;
			}
			else
			{
				Tray.AssignState = AssignState.Error;
			}

			UpdateEngineLeds();
		}

		private void UpdateNumberOfSheets()
		{
			// Integer arithmetic truncates: capacity 250 at 33% gives 8250 / 100 = 82 sheets;
			// multiplying first keeps small percentages from rounding to zero.
			Amount.NumberOfSheets = MaxCapacity * Amount.FillPercentage / 100;
		}

		internal void UpdateEngineLeds(bool initial=false)
		{
			// initial forces all three LEDs to be sent, as EngineConfigurationTask does for every
			// tray.
			if ((Tray.InUse != InUseLed) || initial)
			{
				InUseLed = Tray.InUse;
				State.get.EiiClient.SetInUseLed(Id, Tray.InUse);
			}

			// The error LED is lit for media that do not fit or while the lift is releasing.
			bool currentErrorStatus = Tray.AssignState == AssignState.Error || Tray.LiftState == TrayLiftState.Releasing;
			if ((currentErrorStatus != ErrorLed) || initial)
			{
				ErrorLed = currentErrorStatus;
				State.get.EiiClient.SetErrorLed(Id, currentErrorStatus);
			}

			bool currentUndefinedLed = Tray.AssignState == AssignState.Undefined;
			if ((currentUndefinedLed != UndefinedLed) || initial)
			{
				UndefinedLed = currentUndefinedLed;
				State.get.EiiClient.SetUndefinedLed(Id, UndefinedLed);
			}
		}

		public OrientedMedia GetOrientedMedia()
		{
			var result = new OrientedMedia();
			result.Media = Convert.ConvertToDeviceControlType(Tray.Media);
			result.Direction = Convert.ConvertToDeviceControlType(Tray.Direction);
			return result;
		}

		public override string ToString()
		{
			return "[trayId=" + Id + "]" +
				   "[Defined=" + SheetDefined.ToString() + "]" +
				   "[InUseLed=" + InUseLed.ToString() + "]" +
				   "[ErrorLed=" + ErrorLed.ToString() + "]" +
				   "[UndefinedLed=" + UndefinedLed.ToString() + "]" +
				   "[TrayInfo=" + Tray + "]" +
				   "[Amount=" + Amount + "]";
		}
	}
}
