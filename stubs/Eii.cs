// Stand-in for the engine information interface (Ixvera.IFace.Eii): keeps its registered clients and the
// latest value of each item set; from outside it sends item updates and runs configure/unconfigure actions.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvera.IFace.Eii
{
    public enum EngineState { }

    public interface IClientDoneNotification
    {
        void SignalDone();
    }

    public interface IEngineInformationClient
    {
        void Connected();
        void Disconnected();
        void EngineInformationUpdate(string item, List<int> values);
        void EngineStateUpdate(EngineState state);
        void ExecuteConfigureActions(IClientDoneNotification onDone);
        void ExecuteUnconfigureActions(IClientDoneNotification onDone);
    }

    public interface IEngineInformationServer
    {
        void RegisterClient(IEngineInformationClient client);
        void SetInformatonItemValue(string item, List<int> values);
    }

    public interface IEngineInformationInterface
    {
        IEngineInformationServer GetEngineInformationServer(string name);
    }

    public static class EngineInformationInterfaceConnector
    {
        public static EngineInformation Current = new();

        public static IEngineInformationInterface Connect() => Current;
    }

    public class EngineInformation : IEngineInformationInterface, IEngineInformationServer
    {
        public readonly List<IEngineInformationClient> Clients = [];

        /// <summary>The latest value set of each item, by item name.</summary>
        public readonly Dictionary<string, List<int>> Items = [];

        public IEngineInformationServer GetEngineInformationServer(string name) => this;

        public void RegisterClient(IEngineInformationClient client) => Clients.Add(client);

        public void SetInformatonItemValue(string item, List<int> values)
        {
            lock (Items) Items[item] = values;
        }

        /// <summary>The engine reports a new reading of an item to every client.</summary>
        public void Update(string item, params int[] values) => Clients.ForEach(c => c.EngineInformationUpdate(item, values.ToList()));

        /// <summary>Runs the configure (or unconfigure) actions of every client; the task ends when all signalled done.</summary>
        public Task Configure(bool configure = true)
        {
            return Task.WhenAll(Clients.Select(c =>
            {
                var done = new Done();
                if (configure) c.ExecuteConfigureActions(done); else c.ExecuteUnconfigureActions(done);
                return done.Signalled.Task;
            }));
        }

        private class Done : IClientDoneNotification
        {
            public readonly TaskCompletionSource Signalled = new();

            public void SignalDone() => Signalled.TrySetResult();
        }
    }
}
