// Stand-in for the host's plug-in interface (Ixvera.IFace.Pri2): the lifecycle calls a host makes on a module.
using System.Threading.Tasks;

namespace Ixvera.IFace.Pri2
{
    public abstract class ModuleRequest
    {
        public abstract Task Init();
        public abstract Task InfraRegister();
        public abstract Task Connect();
        public abstract Task Prepare();
        public abstract Task Start();
        public abstract Task Stop();
        public abstract Task Disconnect();
        public abstract Task Terminate();
    }

    /// <summary>Creates T and forwards each lifecycle call to it.</summary>
    public class ForwardingModule<T> : ModuleRequest where T : ModuleRequest, new()
    {
        private readonly T mModule = new T();

        public override Task Init() => mModule.Init();
        public override Task InfraRegister() => mModule.InfraRegister();
        public override Task Connect() => mModule.Connect();
        public override Task Prepare() => mModule.Prepare();
        public override Task Start() => mModule.Start();
        public override Task Stop() => mModule.Stop();
        public override Task Disconnect() => mModule.Disconnect();
        public override Task Terminate() => mModule.Terminate();
    }
}
