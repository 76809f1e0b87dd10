// Stand-in for the media manager interface (Ixvera.IFace.Dmmi): its data types, the interfaces of tray and QA
// clients, and the wait-info server that keeps the set of current waits.
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvera.IFace.Devicecontrol;

namespace Ixvera.IFace.Dmmi
{
    public enum FeedDirection { LongSideEdge, ShortSideEdge, LongEdgeFeed = LongSideEdge, LEFT = LongSideEdge, BOTTOM = ShortSideEdge }

    public enum InsertType { None, Overlap, NoOverlap }

    public enum AssignState { Undefined, Ok, Error, ASSIGNED = Ok }

    public enum TrayLiftState { kLT_DOWN, kLT_ATTEMPTING, kLT_ERROR, kLT_LIFTING, kLT_UP, Somewhere, Moving, Releasing, UP = kLT_UP, Up = kLT_UP, Down = kLT_DOWN, Error = kLT_ERROR }

    public enum TrayDrawerState { kDS_CLOSED, kDS_OPEN, kDS_UNKNOWN, Closing, IN = kDS_CLOSED, Closed = kDS_CLOSED, Open = kDS_OPEN }

    public enum WaitReason { MEDIA_SYNC }

    public record MediaInfo
    {
        public int CycleCount { get; set; }
        public string Description { get; set; }
        public InsertType InsertType { get; set; }
        public int Length { get; set; }
        public int Width { get; set; }
        public string MediaColor { get; set; }
        public bool Oriented { get; set; }
        public bool Tab { get; set; }
        public int Weight { get; set; }
        public string Name { get; set; }
        public int Punchcount { get; set; }
    }

    public record TrayInfo
    {
        public MediaInfo Media { get; set; }
        public FeedDirection Direction { get; set; }
        public int SliderMinX { get; set; }
        public int SliderMaxX { get; set; }
        public int SliderMinZ { get; set; }
        public int SliderMaxZ { get; set; }
        public bool InUse { get; set; }
        public bool IsPresent { get; set; }
        public bool SeparationEnabled { get; set; }
        public int? MediaId { get; set; }
        public List<PrintMode> MediaPrintModes { get; set; }
        public AssignState AssignState { get; set; }
        public TrayLiftState LiftState { get; set; }
        public TrayDrawerState DrawerState { get; set; }
    }

    public record PaperAmount
    {
        public int FillPercentage { get; set; }
        public int NumberOfSheets { get; set; }
        public int? PaperThickness { get; set; }
    }

    public record MediaTrayInfo
    {
        public int EngineMediaId { get; set; }
        public List<int> InputTrays { get; set; }
        public OrientedMedia QaMediaIdentifier { get; set; }

        public virtual bool Equals(MediaTrayInfo other) =>
            other is not null && EngineMediaId == other.EngineMediaId && InputTrays.SequenceEqual(other.InputTrays) &&
            QaMediaIdentifier == other.QaMediaIdentifier;

        public override int GetHashCode() => HashCode.Combine(EngineMediaId, QaMediaIdentifier);
    }

    public record QaMediaAssociation
    {
        public OrientedMedia PrintedMedia { get; set; }
        public int QaInterval { get; set; }
        public MediaTrayInfo AssociatedQaMedia { get; set; }
        public int SheetsPerInterval { get; set; }
    }

    public class WaitInfo
    {
        public bool InProcessWait { get; set; }
        public WaitReason WaitReason { get; set; }
    }

    public interface ITrayClient
    {
        void TrayInfoChanged(int trayId, TrayInfo tray);
        void PaperAmountChanged(int trayId, PaperAmount amount);
        void MediaSynchronizationStart();
        void MediaSynchronizationDone();
    }

    public interface IQaMediaInfoClient
    {
        void QaMediaMappingChanged(List<QaMediaAssociation> mapping);
    }

    public interface IMediaHoldNotification
    {
        void MediaHeld(MediaInfo media, FeedDirection direction, int mediaId, List<PrintMode> printModes);
        void FailedToHoldMedia();
    }

    public interface IMediaLockNotification
    {
        void TraysWithMediaLocked(MediaInfo media, FeedDirection direction);
    }

    public interface IWaitInfoServer
    {
        void AddWait(string key, WaitInfo info);
        void RemoveWait(string key);
    }

    public interface IDmmi
    {
        IWaitInfoServer GetWaitInfoServer(string name);
    }

    public static class DmmiConnector
    {
        /// <summary>The waits shown now, by key.</summary>
        public static Dictionary<string, WaitInfo> Waits = [];

        public static IDmmi Connect() => new Connection();

        private class Connection : IDmmi, IWaitInfoServer
        {
            public IWaitInfoServer GetWaitInfoServer(string name) => this;

            public void AddWait(string key, WaitInfo info)
            {
                lock (Waits) Waits[key] = info;
            }

            public void RemoveWait(string key)
            {
                lock (Waits) Waits.Remove(key);
            }
        }
    }
}
