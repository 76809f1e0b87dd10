/*
 * Checks the module's lifecycle as TrayHost drives it. It covers what a completed Start leaves in
 * the engine and at the subscribed Client, that a stopped module starts again from its persisted
 * trays, and that a lifecycle step that throws faults its own task instead of the caller.
 */
using System.Linq;
using Ixvera.Dvcprx.Dmms.Tray;
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.Dmmitray;
using Xunit;

namespace Tests
{
    public class ModuleTests : TrayHost
    {
        [Fact]
        public void StartSynchronizesDefinedTraysIntoTheEngineAndAStoppedModuleStartsAgain()
        {
            Assert.Equal(["/tray1", "/tray2"], Engine.Assignments.Keys.Order());
            // Each assigned tray points at a registered media id, and each registered id is used
            // by some tray.
            Assert.Equal(Engine.Media.Keys.Order(), Engine.Assignments.Values.Order());
            Assert.Equal(AssignState.Ok, TrayClient.Trays[1].AssignState);
            Assert.Equal(AssignState.Undefined, TrayClient.Trays[3].AssignState);
            Assert.Equal([1], Item(3, "undefinedSwitchStatus"));
            // The value 1500 comes from the capacity of tray 2 in printer.json.
            Assert.Equal(1500, State.get.GetTrayInfo(2).MaxCapacity);
            Assert.Empty(DmmiConnector.Waits);

            Stop();
            Assert.Null(ServerConnector.Server);
            Assert.False(Engine.Bound);
            // The engine's assignments are cleared, so the check after Start proves the restarted
            // module assigned the trays again.
            Engine.Assignments.Clear();

            Start();
            Assert.Equal(["/tray1", "/tray2"], Engine.Assignments.Keys.Order());
        }

        [Fact]
        public void LifecycleStepThatThrowsFailsItsTask()
        {
            // Disconnect after Stop has completed throws NullReferenceException inside its task.
            // Task.Wait rethrows that wrapped in an AggregateException.
            Run(Module.Stop, Module.Disconnect);
            var failure = Assert.Throws<System.AggregateException>(() => Module.Disconnect().Wait(5000));
            Assert.IsType<System.NullReferenceException>(failure.InnerException);

            // Terminate is still run, and Module is set to null so that Dispose does not stop the
            // module a second time.
            Run(Module.Terminate);
            Module = null;
        }

        [Fact]
        public void SubscribedClientHearsTraysPaperAmountsAndTheSynchronization()
        {
            var events = TrayClient.Events;
            // Subscribing before Connect means the client hears every tray and its paper amount,
            // in tray order, before the startup synchronization starts. More tray and amount
            // reports may come before "done".
            Assert.Equal(["tray1", "amount1", "tray2", "amount2", "tray3", "amount3", "start"], events.Take(7));
            Assert.Equal("done", events.Last());
            Assert.Contains("tray1", events.Skip(7));
            Assert.Contains("amount2", events.Skip(7));
            Assert.Equal(Engine.Assignments["/tray1"], TrayClient.Trays[1].MediaId);
        }
    }
}
