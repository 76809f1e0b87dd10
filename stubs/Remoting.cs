// Stand-in for the remoting layer (the global dmmi class and AmsClientVendor.Utils): keeps the registered
// connection handler; a QA client connects with its service object, and a proxy to it is that object itself.

public static class dmmi
{
    public interface IConnectionHandler
    {
        void Connected(foreign_client cl);
    }

    /// <summary>The service object a remote client offers.</summary>
    public class mediaInfoService
    {
    }

    public class foreign_client(mediaInfoService service)
    {
        public mediaInfoService GetMihObj() => service;
    }

    public static IConnectionHandler Handler { get; private set; }

    public static void RegisterConnectionHandler(IConnectionHandler handler) => Handler = handler;

    /// <summary>A remote client connects with its service object.</summary>
    public static void Connect(mediaInfoService service) => Handler.Connected(new foreign_client(service));
}

namespace AmsClientVendor.Utils
{
    public static class NetStdRemoting
    {
        public static T CreateProxy<T>(object remote, string channel) => (T)remote;
    }
}
