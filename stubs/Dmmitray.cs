// Stand-in for the tray plug-in interface of the media manager (Ixvera.IFace.Dmmitray): keeps the registered
// tray server, through which a tray client reaches ITrayServer.
using Ixvera.IFace.Dmmi;

namespace Ixvera.IFace.Dmmitray
{
    public interface ITrayServer
    {
        void Subscribe(string clientName, ITrayClient client);
        void SubscribeQaMediaInfo(string clientName, IQaMediaInfoClient client);
        void AssignMediaToTray(int trayId, MediaInfo media, FeedDirection direction);
        void UnassignMediaToTray(int trayId);
        void EnableSeparation(int trayId);
        void OpenTray(int trayId);
        void HoldMedia(MediaInfo media, FeedDirection direction, IMediaHoldNotification notification);
        void ReleaseMedia(MediaInfo media, FeedDirection direction);
        void LockTraysWithMedia(MediaInfo media, FeedDirection direction, IMediaLockNotification notification);
        void UnlockTraysWithMedia(MediaInfo media, FeedDirection direction);
    }

    public interface IServer
    {
        ITrayServer Get();
    }

    public static class ServerConnector
    {
        public static IServer Server { get; private set; }

        public static void RegisterServer(IServer server) => Server = server;

        public static void UnregisterServer() => Server = null;
    }
}
