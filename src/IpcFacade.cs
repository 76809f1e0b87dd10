/*
 * Exposes each static connector and factory of the interface libraries through a virtual instance
 * method on one shared object. Tray code reaches them as IpcFacade.Instance.Xxx() and does not
 * call the connectors directly, so a subclass assigned to Instance can replace any of them. The
 * facade keeps no state: every call goes straight to the library, so each Connect_ call asks the
 * connector again.
 */
using AO = Ixvera.IFace.AO;
using Dmmi = Ixvera.IFace.Dmmi;
using Dmmitray = Ixvera.IFace.Dmmitray;
using Eii = Ixvera.IFace.Eii;
using Ceiadapterimain = Ixvera.IFace.Ceiadapterimainnode;
using Mcat = Ixvera.IFace.Mcat;
using Persist = Ixvera.IFace.Persisti;
using SystemConfig = Ixvera.IFace.Systemconfig;

namespace Ixvera.Dvcprx.Dmms.Tray
{
    public class IpcFacade
    {
        /// <summary>
        /// A public, non-readonly static field, so assigning a subclass instance here changes what
        /// every later caller receives.
        /// </summary>
        public static IpcFacade Instance = new IpcFacade();

        public virtual AO.IActiveObject CreateActiveObject()
        {
            return AO.ActiveObjectFactory.CreateActiveObject();
        }

        public virtual Persist.IPersist ConnectPersist()
        {
            return Persist.PersistConnector.Connect();
        }

        public virtual SystemConfig.ISystemConfig ConnectSystemConfig()
        {
            return SystemConfig.SystemConfigConnector.Connect();
        }

        public virtual Mcat.IMediaCatalog Connect_Mcat()
        {
            return Mcat.MediaCatalogConnector.Connect();
        }

        /// <summary>
        /// Pairs with Connect_Mcat; the server passed in is the one that Connect_Mcat returned.
        /// </summary>
        public virtual void Disconnect_Mcat(Mcat.IMediaCatalog server)
        {
            Mcat.MediaCatalogConnector.Disconnect(server);
        }

        public virtual Eii.IEngineInformationInterface Connect_Eii()
        {
            return Eii.EngineInformationInterfaceConnector.Connect();
        }

        public virtual Ceiadapterimain.ICeiadapterimainnode ConnectCeiadapterimainnode()
        {
            return Ceiadapterimain.CeiadapterimainnodeConnector.Connect();
        }

        public virtual Dmmi.IDmmi Connect_Dmmi()
        {
            return Dmmi.DmmiConnector.Connect();
        }

        /// <summary>
        /// Registration takes the server object, but unregistration takes none, so only one
        /// registration is addressed at a time.
        /// </summary>
        public virtual void Register_DmmiPlugin(Dmmitray.IServer server)
        {
            Dmmitray.ServerConnector.RegisterServer(server);
        }

        public virtual void Unregister_DmmiPlugin()
        {
            Dmmitray.ServerConnector.UnregisterServer();
        }

        /// <summary>
        /// Passes the handler to dmmi.RegisterConnectionHandler as it stands; no matching
        /// unregister exists in this class.
        /// </summary>
        public virtual void Register_QaMediaInfoServer(dmmi.IConnectionHandler handler)
        {
            dmmi.RegisterConnectionHandler(handler);
        }
    }
}
