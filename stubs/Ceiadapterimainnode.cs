// Stand-in for the engine adapter main node (Ixvera.IFace.Ceiadapterimainnode): the engine keeps registered
// media and tray assignments and answers each request synchronously with its Ready call while it is bound.
// From outside the connection can be dropped and restored.
using System.Collections.Generic;
using Ixvera.Proglibs.Dus;

namespace Ixvera.IFace.Ceiadapterimainnode
{
    public enum MediaOrientation { LongSideEdge, ShortSideEdge }

    public record MediaId
    {
        public int Id { get; set; }
    }

    public record TrayId
    {
        public string Id { get; set; }
    }

    public class Setting
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class SettingList : List<Setting> { }

    public class PrintMode
    {
        public string Mode { get; set; }
        public SettingList SettingList { get; set; }
    }

    public class PrintModeList : List<PrintMode> { }

    public class MediaRegistration
    {
        public MediaId MediaId { get; set; }
        public MediaOrientation Orientation { get; set; }
        public SettingList SettingList { get; set; }
        public PrintModeList PrintModeList { get; set; }
    }

    public class MediaAssignment
    {
        public TrayId TrayId { get; set; }
        public MediaId MediaId { get; set; }
    }

    public interface IIMediaCatalogClient
    {
        void BoundTo(string peer);
        void UnboundFrom(string peer);
        void RegisterMediaRequestReady(MediaId id);
        void UnregisterMediaRequestReady(MediaId id);
        void FlushMediaInfoRequestReady();
        void AssignMediaRequestReady(TrayId id);
        void UnassignMediaRequestReady(TrayId id);
    }

    public interface IIMediaCatalogServer
    {
        void BindTo(string peer);
        void UnbindFrom(string peer);
        void RegisterMediaRequest(MediaRegistration registration);
        void UnregisterMediaRequest(MediaId id);
        void FlushMediaInfoRequest();
        void AssignMediaRequest(MediaAssignment assignment);
        void UnassignMediaRequest(TrayId id);
    }

    public interface ICeiadapterimainnodeProtocols
    {
        IIMediaCatalogServer GetIMediaCatalogServer(IIMediaCatalogClient client);
    }

    public interface ICeiadapterimainnode
    {
        ICeiadapterimainnodeProtocols GetProtocolsServer(string name);
    }

    public static class CeiadapterimainnodeConnector
    {
        public static Engine Current = new();

        public static ICeiadapterimainnode Connect() => Current;
    }

    public class Engine : ICeiadapterimainnode, ICeiadapterimainnodeProtocols, IIMediaCatalogServer
    {
        /// <summary>Registered media by id.</summary>
        public readonly Dictionary<int, MediaRegistration> Media = [];

        /// <summary>Media id assigned to each tray, by the adapter's tray id.</summary>
        public readonly Dictionary<string, int> Assignments = [];

        public bool Bound { get; private set; }

        private IIMediaCatalogClient mClient;
        private string mPeer;

        public ICeiadapterimainnodeProtocols GetProtocolsServer(string name) => this;

        public IIMediaCatalogServer GetIMediaCatalogServer(IIMediaCatalogClient client)
        {
            mClient = client;
            return this;
        }

        public void BindTo(string peer)
        {
            mPeer = peer;
            Restore();
        }

        public void UnbindFrom(string peer) => Drop();

        /// <summary>The connection to the engine is lost.</summary>
        public void Drop()
        {
            Bound = false;
            mClient.UnboundFrom(mPeer);
        }

        /// <summary>The connection to the engine is (re)established.</summary>
        public void Restore()
        {
            Bound = true;
            mClient.BoundTo(mPeer);
        }

        public void RegisterMediaRequest(MediaRegistration registration)
        {
            if (!Bound) return;
            Media[registration.MediaId.Id] = registration;
            Dus.Trace2("engine: media " + registration.MediaId.Id + " registered");
            mClient.RegisterMediaRequestReady(registration.MediaId);
        }

        public void UnregisterMediaRequest(MediaId id)
        {
            if (!Bound) return;
            Media.Remove(id.Id);
            Dus.Trace2("engine: media " + id.Id + " unregistered");
            mClient.UnregisterMediaRequestReady(id);
        }

        public void FlushMediaInfoRequest()
        {
            if (!Bound) return;
            Media.Clear();
            Assignments.Clear();
            mClient.FlushMediaInfoRequestReady();
        }

        public void AssignMediaRequest(MediaAssignment assignment)
        {
            if (!Bound) return;
            Assignments[assignment.TrayId.Id] = assignment.MediaId.Id;
            Dus.Trace2("engine: media " + assignment.MediaId.Id + " assigned to " + assignment.TrayId.Id);
            mClient.AssignMediaRequestReady(assignment.TrayId);
        }

        public void UnassignMediaRequest(TrayId id)
        {
            if (!Bound) return;
            Assignments.Remove(id.Id);
            Dus.Trace2("engine: tray " + id.Id + " unassigned");
            mClient.UnassignMediaRequestReady(id);
        }
    }
}
