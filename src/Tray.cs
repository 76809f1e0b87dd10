/*
 * Implements the module lifecycle. Init builds State and TrayServer at once. Every later phase
 * runs on the module's active object through Schedule and returns a task that completes when that
 * work has run. The phases rely on their order: Prepare uses the PersistClient created in Connect,
 * Start and Stop use the adapter client created there, and Disconnect sets the clients to null, so
 * only Terminate may follow it.
 */
using Dus = Ixvera.Proglibs.Dus.Dus;
using System;
using System.Threading.Tasks;

namespace Ixvera.Dvcprx.Dmms.Tray
{
    /// <summary>
    /// Forwards the module entry points to Module.
    /// </summary>
    public class Pri2Module : Ixvera.IFace.Pri2.ForwardingModule<Module>
    {
        #region Built-in

        public Pri2Module()
        {
        }

        #endregion Built-in
    }

    public class Module : Ixvera.IFace.Pri2.ModuleRequest
    {
        #region Implementation of IModule

        public override Task Init()
        {
            // State is given the active object created at construction, so later state work can
            // use the same thread as Schedule.
            State = new State(ActiveObject);
            TrayServer = new TrayServer();

            return Task.CompletedTask;
        }

        public override Task InfraRegister()
        {
            // Registers the tray server and the QA media info handler before any client
            // connections are made in Connect.
            return Schedule(() =>
            {
                TrayServer.Register();
                IpcFacade.Instance.Register_QaMediaInfoServer(new QaMediaInfoClientImpl());
            });
        }

        public override Task Connect()
        {
            return Schedule(() =>
            {
                State.PersistClient = new PersistClient();
                State.EiiClient = new EiiClient();
                State.CeiAdapterClient = new CeiAdapterClient();
                State.PersistClient = new PersistClient();
                State.McatClient = new McatClient();
                State.SystemConfigClient = new SystemConfigClient();
            });
        }

        public override Task Prepare()
        {
            return Schedule(() =>
            {
                State.PersistClient.Init();
                State.Update_QA_Media_Mapping(true);
            });
        }

        public override Task Start()
        {
            return Schedule(() =>
            {
                State.CeiAdapterClient.Start();
            });
        }

        public override Task Stop()
        {
            return Schedule(() =>
            {
                  // Client entries are dropped before the adapter client is stopped.
                  State.InnerData.clients.Clear();
                  State.CeiAdapterClient.Stop();
            });
        }

        public override Task Disconnect()
        {
            return Schedule(() =>
            {
                State.SystemConfigClient.Disconnect();
                State.SystemConfigClient = null;
                
                State.PersistClient.Disconnect();
                State.PersistClient = null;
                
                State.McatClient.Disconnect();
                State.McatClient = null;   
                
                // The adapter client is disposed, while the other clients are disconnected.
                State.CeiAdapterClient.Dispose();
                State.CeiAdapterClient = null;
                
                State.EiiClient.Disconnect();
                State.EiiClient = null;
                
                // TrayServer is unregistered last, after every client is gone.
                TrayServer.Unregister();
                TrayServer = null;
            });
        }

        public override Task Terminate()
        {
            return Schedule(() =>
            {
                // State is disposed only here, after Disconnect has released the clients it held.
                State.Dispose();
                State = null;
            });
        }

        /// <summary>
        /// This wraps an action so the caller can await its completion on the active object. If the
        /// action throws, the returned task fails with that exception.
        /// </summary>
        private Task Schedule(Action action)
        {
            // The bool result carries no meaning; awaiting callers rely only on completion or
            // failure.
            var tcs = new TaskCompletionSource<bool>();
            
            // The action runs later on the active object, and its exception reaches the caller
            // through the task instead of surfacing on the active object.
            ActiveObject.Schedule(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(true);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            return tcs.Task;
        }

        #endregion

        #region Members

        /// <summary>
        /// Created by the field initializer at construction, so it already exists when Init builds
        /// State.
        /// </summary>
        private Ixvera.IFace.AO.IActiveObject ActiveObject = IpcFacade.Instance.CreateActiveObject();
        private State State;
        private TrayServer TrayServer;
        #endregion Members
    }
}
