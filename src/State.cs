/*
 * Holds the tray proxy's runtime state as a single State instance reachable through get. Its
 * mutable data lives in an Inner object created through the active object and read through
 * InnerData. Media are registered under increasing ids and can then be held for tasks or locked,
 * and every lock change recomputes each tray's in-use flag. Update_QA_Media_Mapping derives
 * printed-to-QA media associations from the trays and pushes any change to QA clients. The Report_
 * methods notify tray clients, rescheduling themselves on the active object when called while it
 * is not scheduled.
 */
using System;
using System.Collections.Generic;
using AmsClientVendor.Utils;
using Ixvera.IFace.AO;
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.Devicecontrol;
using FeedDirection = Ixvera.IFace.Dmmi.FeedDirection;
using Ixvera.Proglibs.Dus;
using static ao;
using static dmmi;
using System.Linq;

namespace Ixvera.Dvcprx.Dmms.Tray
{

/*
 * State represents the internal tray state machine
 */
public class State : IDisposable
{
  // static singleton only one instance shall be used
  internal static State get { get; private set; }

  // the AO of our tray (used to be created in main.cs only)
  internal IActiveObject Activeobject { get; private set; }

  /// <summary>
  /// Mutable tray data, handed to the active object through CreateInner in the constructor and
  /// reached only through InnerData.
  /// </summary>
  internal class Inner
  {
    // if this is true, we're waiting for synchronization, so no other changes (possibly from outside!) should be listened to
    public bool FlushingMediaInformation;
    public bool WaitingForMediaReleased;

    // incremented when a request is made to sync media information, decrement when synchronized
    // starts of with 0
    public int SynchronizeMediaCount = 0;

    /// <summary>
    /// Only stored and read here through the traced ConnectedToEngine property.
    /// </summary>
    public bool ConnectedToEngine = false;

    public List<ITrayClient> clients = [];
    // qa media list
    public List<QaMediaAssociation> qaMediaMapping = null;

    // clients of our qa media list
    public List<IQaMediaInfoClient> qaclients = [];

    public int QaMediaFrequency = 0;
    /// <summary>
    /// QaMediaFrequency and QaMediaNumberOfSheets are copied into every QA association as
    /// QaInterval and SheetsPerInterval, so one sheet per interval unless changed.
    /// </summary>
    public int QaMediaNumberOfSheets = 1;

    /// <summary>
    /// Ids start at 1 and only grow, so the -1 returned by GetRegisteredMediaId for "not
    /// registered" can never be a real id.
    /// </summary>
    public int NextUniqueMediaId = 1;

    /// <summary>
    /// Keyed by the id RegisterMedia handed out. Entries are added here but never removed.
    /// </summary>
    public Dictionary<int, RegisteredMedia> registeredMedia = [];

    // media is "reserved" for a task
    public List<RegisteredMedia> heldMedia = [];

    /// <summary>
    /// Keyed by tray id. Update_QA_Media_Mapping asserts that tray 1 is present.
    /// </summary>
    public Dictionary<int, TrayInfo> trayInfoData = [];

    // media is locked ("assigned" in AMS)
    public HashSet<RegisteredMedia> lockedMedia = [];

    /// <summary>
    /// RequestMediaSynchronization queues a MediaSynchronizationStartTask here.
    /// </summary>
    internal TaskQueue Tasks = new TaskQueue();
  }

  // keep inner data opaque
  internal static Inner InnerData => (Inner) get.inner.Value;

  /// <summary>
  /// This property and the four after it wrap the matching Inner fields, and each setter traces the
  /// new value before storing it.
  /// </summary>
  internal bool FlushingMediaInformation
  {
    get
    {
      return InnerData.FlushingMediaInformation;
    }

    set
    {
      Dus.Trace2("FlushingMediaInformation=" + value);
      InnerData.FlushingMediaInformation = value;
    }
  }

  internal bool WaitingForMediaReleased
  {
    get
    {
      return InnerData.WaitingForMediaReleased;
    }

    set
    {
      Dus.Trace2("WaitingForMediaReleased=" + value);
      InnerData.WaitingForMediaReleased = value;
    }
  }

  internal int SynchronizeMediaCount
  {
    get
    {
      return InnerData.SynchronizeMediaCount;
    }

    set
    {
      Dus.Trace2("SynchronizeMediaCount=" + value);
      InnerData.SynchronizeMediaCount = value;
    }
  }

  internal bool ConnectedToEngine
  {
    get
    {
      return InnerData.ConnectedToEngine;
    }

    set
    {
      Dus.Trace2("ConnectedToEngine=" + value);
      InnerData.ConnectedToEngine = value;
    }
  }

  // id for next media
  internal int NextUniqueMediaId
  {
    get
    {
      return InnerData.NextUniqueMediaId;
    }

    set
    {
      Dus.Trace2("NextUniqueMediaId=" + value);
      InnerData.NextUniqueMediaId = value;
    }
  }

  // other clients
  internal EiiClient EiiClient;
  internal CeiAdapterClient CeiAdapterClient;
  internal PersistClient PersistClient;
  internal McatClient McatClient;
  internal SystemConfigClient SystemConfigClient;

  // opaque data
  private readonly Ao.Inner<object> inner;

  // Assumption: must be created in setup of Activeobject
  // if this fails, probably the State is still active but the application dies and !IsScheduled
  public State(IActiveObject activeobject)
  {
    // Activeobject must be set before CreateInner, which is called on it.
    Activeobject = activeobject;
    inner = Activeobject.CreateInner(new Inner());

    // A second State while one is alive trips this assertion. Dispose clears get so a new one can
    // be created.
    Dus.Assert(get == null, "State already set");
    get = this;
  }

  public void Dispose()
  {
    get = null;
  }

  internal bool IsMediaRegistered(MediaInfo media, FeedDirection feedDirection)
  {
    return GetRegisteredMediaId(media, feedDirection) != -1;
  }

  /// <summary>
  /// Linear scan over all registered media, returning the first id whose media Equals the given one
  /// and whose direction matches, or -1. A null media throws on the Equals call.
  /// </summary>
  internal int GetRegisteredMediaId(MediaInfo media, FeedDirection feedDirection)
  {
    foreach(KeyValuePair<int, RegisteredMedia> pair in InnerData.registeredMedia)
    {
      int id = pair.Key;
      MediaInfo mediaInfo = pair.Value.Media;
      FeedDirection direction = pair.Value.Direction;

      if (media.Equals(mediaInfo) && (direction == feedDirection))
      {
        return id;
      }
    }

    return -1;
  }

  internal RegisteredMedia GetRegisteredMedia(MediaInfo media, FeedDirection feedDirection)
  {
    RegisteredMedia registeredMedia = null;

    // Yields null when the media is not registered. Callers such as addMediaHold assert on that.
    int id = GetRegisteredMediaId(media, feedDirection);
    if (id != -1)
    {
      Dus.Assert(InnerData.registeredMedia.TryGetValue(id, out registeredMedia),
        "Error retrieving registered media");
    }

    return registeredMedia;
  }

  // register media together with its print modes from mcat
  internal int RegisterMedia(MediaInfo media, FeedDirection feedDirection)
  {
    // Each media/direction pair may be registered only once.
    Dus.Assert(!IsMediaRegistered(media, feedDirection), "Media already registered");

    // The id is read first and the counter is bumped only after the entry is added. For example,
    // the first call stores id 1, returns 1 and leaves the counter at 2.
    int id = NextUniqueMediaId;
    MediaDetails details = McatClient.GetMediaDetails(media);

    string modeNames = "";
    // Only builds a trace string, e.g. modes A and B give "A;B;".
    details.PrintModes.ForEach(p => modeNames += p + ";");

    Dus.Trace2("print modes: [#=" + details.PrintModes.Count + "] modes=[" + modeNames + "]");

    InnerData.registeredMedia.Add(id,
        new RegisteredMedia(media, feedDirection, McatClient.GetMediaId(media), details));
    NextUniqueMediaId++;

    return id;
  }

  /// <summary>
  /// addMediaHold does not check for an existing hold, so the same media can be held twice.
  /// removeMediaHold drops every matching entry at once.
  /// </summary>
  internal bool IsMediaHeld(MediaInfo media, FeedDirection feedDirection)
  {
    return InnerData.heldMedia.Exists(m =>
      m.Media == media && m.Direction == feedDirection);
  }

  internal void addMediaHold(MediaInfo media, FeedDirection feedDirection)
  {
    RegisteredMedia heldMedia = GetRegisteredMedia(media, feedDirection);
    // Only registered media can be held, because the stored entry is the registered one.
    Dus.Assert(heldMedia != null, "hold for not registered media");
    InnerData.heldMedia.Add(heldMedia);
  }

  internal void removeMediaHold(MediaInfo media, FeedDirection feedDirection)
  {
    InnerData.heldMedia.RemoveAll(m =>
      m.Media == media && m.Direction == feedDirection);
  }

  internal void addMediaLock(MediaInfo media, FeedDirection feedDirection)
  {
    // Locks are stored as new LockedMedia built from media and direction. Removal and in-use
    // checks build an equal-looking instance the same way.
    InnerData.lockedMedia.Add(new LockedMedia(media, feedDirection));

    // update in-use statuses
    UpdateInUseStatuses();
  }

  internal void removeMediaLock(MediaInfo media, FeedDirection feedDirection)
  {
    InnerData.lockedMedia.Remove(new LockedMedia(media, feedDirection));

    // update in-use statuses
    UpdateInUseStatuses();
  }

  /// <summary>
  /// A tray is in use only when its sheet is defined and its media and direction are locked. The
  /// notify flag is passed through to each TrayInfo.
  /// </summary>
  internal void UpdateInUseStatuses(bool notify = true)
  {
    foreach(TrayInfo trayInfo in InnerData.trayInfoData.Values)
    {
      bool inUse = trayInfo.SheetDefined &&
        InnerData.lockedMedia.Contains(new LockedMedia(trayInfo.Tray.Media, trayInfo.Tray.Direction));

      Dus.Trace2("tray media [" + trayInfo.Tray.Media +"] direction [" + trayInfo.Tray.Direction + "]");
      trayInfo.UpdateInUse(inUse, notify);

    }
  }

  internal bool IsTrayKnown(int trayId)
  {
    return InnerData.trayInfoData.ContainsKey(trayId);
  }

  public TrayInfo GetTrayInfo(int trayId)
  {
    // Use IsTrayKnown first when the tray may be missing.
    Dus.Assert(InnerData.trayInfoData.ContainsKey(trayId), "Tray not found");

    return InnerData.trayInfoData[trayId];
  }

  public void RequestMediaSynchronization()
  {
    Dus.Trace2("");

    // Increments the field directly, bypassing the traced setter. Only the 0-to-1 transition
    // queues the start task, so nested requests (count 2, 3…) add nothing.
    InnerData.SynchronizeMediaCount++;
    if (InnerData.SynchronizeMediaCount == 1)
    {

      InnerData.Tasks.Add(new MediaSynchronizationStartTask());
    }
  }

  internal void Update_QA_Media_Mapping(bool initial = false)
  {
    var inner = (Inner)get.inner.Value;
    // Until a call with initial set to true stores a first mapping, every other call returns here.
    if (inner.qaMediaMapping is null && !initial)
    {
      // we are still initializing
      // - don't send the initial list to clients
      return;
    }

    // While any synchronization is pending the mapping is left unchanged.
    if (this.SynchronizeMediaCount > 0)
    {
      return;
    }

    List<QaMediaAssociation> mapping = new List<QaMediaAssociation>();

    Dus.Assert(inner.trayInfoData.Keys.Contains(1), "");

    foreach(var trayEntry in InnerData.trayInfoData)
    {
      // does the tray have a printed medium?
      var printedTray = trayEntry.Value;
      var printedMedium = printedTray.GetOrientedMedia();
      // Only trays with assigned media count, and a printed medium already mapped is skipped. Two
      // trays with the same medium therefore yield one association, taken from the first tray
      // enumerated.
      if (printedTray.HasAssignedMedia() && (mapping.Any(ma => ma.PrintedMedia == printedMedium) is false))
      {
        // there is not mapping for this printed medium yet...
        var printedCandidate = GetRegisteredMedia(printedTray.Tray.Media, printedTray.Tray.Direction);
        if (printedCandidate != null)
        {
          // we have registered media for the printed tray
          OrientedMedia qaMedium = null;
          // Collects every assigned tray carrying exactly medium m.
          Func<OrientedMedia, List<TrayInfo>> getQaTrays = m =>
            inner.trayInfoData.Where(ti => ti.Value.Tray.AssignState == AssignState.ASSIGNED &&
                                           ti.Value.GetOrientedMedia() == m)
                       .Select(ti => ti.Value)
                       .ToList();

          // A QA tray list fits when at least one tray has paper left, is lifted up and has its
          // drawer in.
          Func<List<TrayInfo>, bool> qaTraysFit = l =>
            l.Any(ti => ti.Amount.FillPercentage > 0 &&
                        ti.Tray.LiftState == TrayLiftState.UP &&
                        ti.Tray.DrawerState == TrayDrawerState.IN);

          // QA medium choice: the printed medium itself if suited for QA; otherwise the configured
          // QA media fed LEFT, then BOTTOM. Each orientation is rejected if no tray fits or its
          // cross-feed size is below the printed one's. For example, a LEFT size of 200 against a
          // printed 210 falls through to BOTTOM, and if that fails too, no QA medium is used.
          if (printedCandidate.Details.SuitedForQA)
          {
            // use the media in the printed tray
            qaMedium = printedTray.GetOrientedMedia();
          }
          else if (McatClient.QaMedia != null)
          {
            // if we have a configured qa media in settings, return it
            qaMedium = Convert.ConvertToDeviceControlType(McatClient.QaMedia, FeedDirection.LEFT);

            if (qaTraysFit(getQaTrays(qaMedium)) is false ||
                Convert.XFeedSize(qaMedium) < Convert.XFeedSize(printedMedium))
            {
              qaMedium = Convert.ConvertToDeviceControlType(McatClient.QaMedia, FeedDirection.BOTTOM);
              if (qaTraysFit(getQaTrays(qaMedium)) is false ||
                  Convert.XFeedSize(qaMedium) < Convert.XFeedSize(printedMedium))
              {
                // no suitable qa media, stop using qa medium
                qaMedium = null;
              }
            }
          }

          // is there a suitable qa tray with the required tray?
          if (qaMedium != null)
          {
            // Recomputed here because a printed medium suited for QA was never checked for fitting
            // trays above.
            var qaTrays = getQaTrays(qaMedium);
            if (qaTraysFit(qaTrays))
            {
              // Create a mapping from printed tray to qa tray(s)
              var mediaTrayInfo = new MediaTrayInfo()
              {
                EngineMediaId = GetRegisteredMediaId(qaTrays.First().Tray.Media,
                                                     qaTrays.First().Tray.Direction),
                InputTrays = qaTrays.Select(ti => ti.Id).ToList(),
                QaMediaIdentifier = qaMedium
              };
              mapping.Add(new QaMediaAssociation()
              {
                PrintedMedia = printedTray.GetOrientedMedia(),
                QaInterval = inner.QaMediaFrequency,
                AssociatedQaMedia = mediaTrayInfo,
                SheetsPerInterval = inner.QaMediaNumberOfSheets
              });
            }
          }
        }
      }
    }

    // Clients are notified only for the first mapping or when an element differs by Equals. The
    // first initial call therefore stores even an empty list, which unblocks later updates.
    if (InnerData.qaMediaMapping is null ||
        !mapping.SequenceEqual(InnerData.qaMediaMapping))
    {
      // update
      InnerData.qaMediaMapping = mapping;
      InnerData.qaclients.ForEach(c => c.QaMediaMappingChanged(mapping));


      Dus.Trace2(mapping.ToString());
    }
  }

  internal void Report_TrayInfoChanged(int trayId)
  {
    // Runs directly when IsScheduled is set. Otherwise it schedules itself with the same tray id
    // and reruns there, as do the three Report_ methods below.
    if (get.Activeobject.IsScheduled)
    {
      TrayInfo trayInfo = null;
      Dus.Assert(InnerData.trayInfoData.TryGetValue(trayId, out trayInfo),
          "Tray id " + trayId + " not found");
      // Assigned media must already carry a known media id before clients are told.
      Dus.Assert(trayInfo.Tray.AssignState != AssignState.ASSIGNED ||
                 trayInfo.Tray.MediaId != -1,
          "If media is assigned, the Media id must be known");

      // inform clients
      InnerData.clients.ForEach(c => c.TrayInfoChanged(trayId, trayInfo.Tray));
    }
    else
    {
      //request schedule
      get.Activeobject.Schedule(() => this.Report_TrayInfoChanged(trayId));
    }

  }

  internal void Report_PaperAmountChanged(int trayId)
  {
    if (get.Activeobject.IsScheduled)
    {
      TrayInfo trayInfo = null;
      // The tray must exist by the time the scheduled call runs, not only when it was requested.
      Dus.Assert(InnerData.trayInfoData.TryGetValue(trayId, out trayInfo),
          "Tray id " + trayId + " not found");

      // inform clients
      InnerData.clients.ForEach(c => c.PaperAmountChanged(trayId, trayInfo.Amount));
    }
    else
    {
      //request schedule
      get.Activeobject.Schedule(() => this.Report_PaperAmountChanged(trayId));
    }
  }

  /// <summary>
  /// Only forwards the start notice to each tray client, with no state change here.
  /// </summary>
  internal void Report_MediaSynchronizationStart()
  {
    if (get.Activeobject.IsScheduled)
    {
      // inform clients
      InnerData.clients.ForEach(c => c.MediaSynchronizationStart());

    }
    else
    {
      //request schedule
      get.Activeobject.Schedule(() => this.Report_MediaSynchronizationStart());
    }
  }

  /// <summary>
  /// Mirrors Report_MediaSynchronizationStart. SynchronizeMediaCount is not touched here.
  /// </summary>
  internal void Report_MediaSynchronizationDone()
  {
    if (get.Activeobject.IsScheduled)
    {
      // inform clients
      InnerData.clients.ForEach(c => c.MediaSynchronizationDone());
    }
    else
    {
      //request schedule
      get.Activeobject.Schedule(() => Report_MediaSynchronizationDone());
    }
  }
}
}
