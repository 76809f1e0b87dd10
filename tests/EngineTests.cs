/*
 * Drives the tray module from the engine side: readings pushed through the EngineInformation
 * object, LED configuration, losing and regaining the engine, and catalogue and QA-media changes.
 * It also checks one rule of TaskQueue directly. Each test gets a module that TrayHost has just
 * started, with the same Client subscribed. Every Reading or Idle waits for the module's active
 * object to drain, so each assertion sees the fully handled result.
 */
using System.Linq;
using Ixvera.Dvcprx.Dmms.Tray;
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.Systemconfig;
using Xunit;

namespace Tests
{
    public class EngineTests : TrayHost
    {
        [Fact]
        public void EngineReadingsUpdateTheTray()
        {
            // Lift status 5 and drawer status 1 are the raw engine values this test expects to
            // arrive as kLT_UP and Open.
            Reading(2, "liftStatus", 5);
            Reading(2, "drawerStatus", 1);
            // The first value is a fill percentage. Tray 2 holds 1500 sheets (see the MaxCapacity
            // check in ModuleTests), so 40 percent is expected to give 600 sheets.
            Reading(2, "paperAmount", 40, 0, 0);
            // A detected tray type of 1 is expected to reach the system configuration as the
            // duo-tray flag of the tray's MRI, "/printer/tray2".
            Reading(2, "detectedTrayType", 1);

            Assert.Equal(TrayLiftState.kLT_UP, TrayClient.Trays[2].LiftState);
            Assert.Equal(TrayDrawerState.Open, TrayClient.Trays[2].DrawerState);
            Assert.Equal(40, TrayClient.Amounts[2].FillPercentage);
            Assert.Equal(600, TrayClient.Amounts[2].NumberOfSheets);
            Assert.True(SystemConfigConnector.Current.DuoTrays["/printer/tray2"]);
        }

        [Fact]
        public void TrayInformationMovesTheSlidersSeparationAndSheetDefinition()
        {
            // Values in the order EiiClient reads them: min z, max z, min x, max x, sheet undefined, separation.
            Reading(1, "trayInformation", 292, 302, 100, 150, 0, 1);
            // Tray 1 carries Plain A4 (210 by 297). Slider ranges of z 292..302 and x 100..150
            // cannot hold it, so the tray goes to Error and its error LED turns on. The final 1
            // turns separation on.
            Assert.Equal(AssignState.Error, TrayClient.Trays[1].AssignState);
            Assert.True(TrayClient.Trays[1].SeparationEnabled);
            Assert.Equal([1], Item(1, "errorLedStatus"));

            // Plain A4 fed long edge first lies 297 across the feed and 210 along it.
            Reading(1, "trayInformation", 205, 215, 292, 302, 0, 1);
            Assert.Equal(AssignState.Ok, TrayClient.Trays[1].AssignState);
            Assert.Equal([0], Item(1, "errorLedStatus"));

            // The same sliders with the undefined flag set to 1 override the fit. The tray becomes
            // Undefined and its undefined switch LED turns on.
            Reading(1, "trayInformation", 205, 215, 292, 302, 1, 1);
            Assert.Equal(AssignState.Undefined, TrayClient.Trays[1].AssignState);
            Assert.Equal([1], Item(1, "undefinedSwitchStatus"));
        }

        [Fact]
        public void ReadingsOfUnknownTraysOrItemsAreIgnored()
        {
            // The events are cleared first, so any notification caused by the two readings below
            // would show. Tray 9 does not exist, and "temperature" is not an item the module
            // reacts to.
            TrayClient.Events.Clear();
            Eii.Update("/printer/tray9/liftStatus", 5);
            Reading(2, "temperature", 5);
            Assert.Empty(TrayClient.Events);
        }

        [Fact]
        public void ConfigureResendsEveryLedAndUnconfigureSignalsDone()
        {
            // Clearing the items makes the count below include only what Configure wrote.
            // Configure is expected to write nine LED status items, and 0 for the undefined switch
            // of tray 1, which is defined.
            Eii.Items.Clear();
            Assert.True(Eii.Configure().Wait(5000));
            Assert.Equal(9, Eii.Items.Count(i => i.Key.EndsWith("Status")));
            Assert.Equal([0], Item(1, "undefinedSwitchStatus"));

            // Configure(false) is the unconfigure call. Its task must complete within the timeout.
            Assert.True(Eii.Configure(false).Wait(5000));
        }

        [Fact]
        public void ReconnectedEngineCatalogueChangeAndNewQaMediaEachSynchronizeAgain()
        {
            // Dropping the engine must clear the connected flag. Restoring it must assign both
            // defined trays again.
            Engine.Drop();
            Idle();
            Assert.False(State.get.ConnectedToEngine);
            Engine.Restore();
            Idle();
            Assert.Equal(["/tray1", "/tray2"], Engine.Assignments.Keys.Order());

            CatalogueChanged();
            Mcat.ChangeSpecialMedia(2);
            Idle();

            // Four synchronizations are expected to end: the one at startup, the one after
            // reconnecting, the one after the catalogue change and the one after the QA-media
            // change.
            Assert.Equal(4, TrayClient.Events.Count(e => e == "done"));
            Assert.Equal(CoatedSra3.Name, State.get.McatClient.QaMedia.Name);
        }

        [Fact]
        public void CatalogueDetailsCompareByContentAndAreEmptyForUnknownMedia()
        {
            // The details are compared by content, so two separate lookups of the same media are
            // equal. Changing only the weight to 81 matches no catalogue entry and gives no print
            // modes.
            Assert.Equal(State.get.McatClient.GetMediaDetails(PlainA4), State.get.McatClient.GetMediaDetails(PlainA4));
            Assert.NotEqual(State.get.McatClient.GetMediaDetails(PlainA4), State.get.McatClient.GetMediaDetails(CoatedSra3));
            Assert.Empty(State.get.McatClient.GetMediaDetails(PlainA4 with { Weight = 81 }).PrintModes);
        }

        [Fact]
        public void LateDoneOfAClearedTaskLeavesTheRunningHeadInPlace()
        {
            // "cleared" is added and then dropped by Clear, so its late Done must not advance the
            // queue. Only Done on "running", the current head, may start "next".
            var queue = new TaskQueue();
            Pending cleared = new(), running = new(), next = new();
            queue.Add(cleared);
            queue.Clear();
            queue.Add(running);
            queue.Add(next);

            cleared.Done();
            Assert.False(next.Started);
            running.Done();
            Assert.True(next.Started);
        }

        /// <summary>
        /// Records that the queue has called Execute, so the test can see when a task was started.
        /// </summary>
        private class Pending : ATask
        {
            public bool Started;
            internal override void Execute() => Started = true;
        }

        [Fact]
        public void LostEngineClearsMediaFailsPendingHoldsAndEndsAPendingSynchronization()
        {
            // The first hold succeeds. The catalogue change that follows then starts a
            // synchronization that waits for the held media.
            Server.HoldMedia(PlainA4, Long, TrayClient);
            Idle();
            CatalogueChanged();

            // While the gate is closed, the second hold and the engine drop queue up behind the
            // blocked active object. Setting the gate lets them run in that order.
            var gate = BlockActiveObject();
            Server.HoldMedia(CoatedSra3, Long, TrayClient);
            Engine.Drop();
            gate.Set();
            Idle();

            // Expected sequence: "start" comes from the catalogue change, "failed" from the second
            // hold, and "done" from the synchronization, which ends when the engine is lost.
            Assert.Equal(["start", "failed", "done"], TrayClient.Events.TakeLast(3));
            Assert.Empty(State.InnerData.registeredMedia);
            Assert.Empty(State.InnerData.heldMedia);
            Assert.Equal(0, State.get.SynchronizeMediaCount);
            Assert.Empty(DmmiConnector.Waits);
        }
    }
}
