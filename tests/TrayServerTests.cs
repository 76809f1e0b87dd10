/*
 * Checks the requests a client makes on the tray server against what reaches the Engine object,
 * the subscribed Client and the persisted trays. The requests covered are assign and unassign,
 * hold and release, lock and unlock, open tray and enable separation. Requests are queued on the
 * active object, so each test calls Idle before asserting. Each test starts with trays 1 and 2
 * assigned and tray 3 undefined, as ModuleTests checks.
 */
using System.Linq;
using Ixvera.ctlrsvc.Persist.Types;
using Ixvera.Dvcprx.Dmms.Tray;
using Ixvera.IFace.Dmmi;
using Xunit;

namespace Tests
{
    public class TrayServerTests : TrayHost
    {
        [Fact]
        public void AssignedMediaIsRegisteredAssignedReportedAndPersistedForTheNextStart()
        {
            Server.AssignMediaToTray(3, CoatedSra3, Long);
            Idle();

            int id = Engine.Assignments["/tray3"];
            // The engine and the client get the same two print modes, but the second name has a
            // different form on the engine side. The test pins both forms.
            Assert.Equal(["Glossy", "Matt Caf+AOk-"], Engine.Media[id].PrintModeList.Select(p => p.Mode));
            Assert.Equal(AssignState.Ok, TrayClient.Trays[3].AssignState);
            Assert.Equal(id, TrayClient.Trays[3].MediaId);
            Assert.Equal(["Glossy", "Matt Café"], TrayClient.Trays[3].MediaPrintModes.Select(p => p.Name));
            // The sheet is persisted as defined, which lets the restart below restore the media of
            // tray 3 and its engine assignment.
            Assert.Equal("1", PersistedTray(3).Attributes[RemTrayLib.ATTR_SHEET_DEFINED]);

            Stop();
            Start();
            Assert.Equal(CoatedSra3, State.get.GetTrayInfo(3).Tray.Media);
            Assert.Contains("/tray3", Engine.Assignments.Keys);
        }

        [Fact]
        public void MediaNotInTheCatalogueLeavesTheTrayUnassignedAndCleanupUnregistersTheUnusedMedia()
        {
            int plainId = Engine.Assignments["/tray1"];
            // Weight 81 matches no catalogue entry, so tray 1 becomes Undefined and is persisted
            // so. The Plain A4 id is then used by no tray, and it leaves both the engine and the
            // registered media.
            Server.AssignMediaToTray(1, PlainA4 with { Weight = 81 }, Long);
            Idle();

            Assert.Equal(AssignState.Undefined, TrayClient.Trays[1].AssignState);
            Assert.Equal("0", PersistedTray(1).Attributes[RemTrayLib.ATTR_SHEET_DEFINED]);
            Assert.DoesNotContain(plainId, Engine.Media.Keys);
            Assert.DoesNotContain(plainId, State.InnerData.registeredMedia.Keys);
        }

        [Fact]
        public void UnassignedTrayIsUnassignedInTheEngineReportedUndefinedAndPersisted()
        {
            int qaId = Engine.Assignments["/tray2"];
            // Unassigning removes the tray's engine assignment and unregisters the QA media it
            // used. It also turns on the tray's undefined switch LED.
            Server.UnassignMediaToTray(2);
            Idle();

            Assert.DoesNotContain("/tray2", Engine.Assignments.Keys);
            Assert.DoesNotContain(qaId, Engine.Media.Keys);
            Assert.Equal(AssignState.Undefined, TrayClient.Trays[2].AssignState);
            Assert.Equal([1], Item(2, "undefinedSwitchStatus"));
            Assert.Equal("0", PersistedTray(2).Attributes[RemTrayLib.ATTR_SHEET_DEFINED]);
        }

        [Fact]
        public void HeldMediaIsAnsweredWithItsIdAndPrintModesAndReleased()
        {
            // Plain A4 is on tray 1, so the answer carries the engine id of tray 1 and that
            // media's print modes.
            Server.HoldMedia(PlainA4, Long, TrayClient);
            Idle();
            Assert.Equal("held Plain A4", TrayClient.Events.Last());
            Assert.Equal(Engine.Assignments["/tray1"], TrayClient.HeldId);
            Assert.Equal(["Standard", "Draft"], TrayClient.HeldModes.Select(p => p.Name));

            Server.ReleaseMedia(PlainA4, Long);
            Idle();
            Assert.Empty(State.InnerData.heldMedia);
        }

        [Fact]
        public void HoldFailsForUnknownMediaAndWhenNotConnected()
        {
            // A hold for a name not in the catalogue fails at once.
            Server.HoldMedia(PlainA4 with { Name = "Other" }, Long, TrayClient);
            Idle();
            Assert.Equal("failed", TrayClient.Events.Last());

            // Once the engine is lost, even known media fails. Clearing the events shows that
            // "failed" is the only notification.
            Engine.Drop();
            Idle();
            TrayClient.Events.Clear();
            Server.HoldMedia(PlainA4, Long, TrayClient);
            Idle();
            Assert.Equal(["failed"], TrayClient.Events);
        }

        [Fact]
        public void PendingSynchronizationWaitsForHeldMediaWhileAssignsAreDroppedAndHoldsFail()
        {
            // A held media keeps the synchronization started by the catalogue change pending.
            // While it is pending, a MEDIA_SYNC wait is expected under
            // MediaSynchronizationStartTask's key.
            Server.HoldMedia(PlainA4, Long, TrayClient);
            Idle();
            CatalogueChanged();
            Assert.Equal("start", TrayClient.Events.Last());
            Assert.Equal(WaitReason.MEDIA_SYNC, DmmiConnector.Waits[MediaSynchronizationStartTask.sWaitKey].WaitReason);

            // While the synchronization is pending, the assignment is dropped rather than
            // deferred, and the new hold fails.
            Server.AssignMediaToTray(3, CoatedSra3, Long);
            Server.HoldMedia(QaA3, Long, TrayClient);
            Idle();
            Assert.Equal("failed", TrayClient.Events.Last());

            // Releasing the last held media lets the synchronization finish and remove its wait.
            // Tray 3 stays Undefined because its assignment was dropped.
            Server.ReleaseMedia(PlainA4, Long);
            Idle();
            Assert.Equal("done", TrayClient.Events.Last());
            Assert.Empty(DmmiConnector.Waits);
            Assert.Equal(["/tray1", "/tray2"], Engine.Assignments.Keys.Order());
            Assert.Equal(AssignState.Undefined, State.get.GetTrayInfo(3).Tray.AssignState);
        }

        [Fact]
        public void LockedMediaPutsItsDefinedTraysInUseUntilUnlocked()
        {
            // Only trays whose defined media matches are put in use and have their in-use LED
            // turned on, so tray 2 stays free.
            Server.LockTraysWithMedia(PlainA4, Long, TrayClient);
            Idle();
            Assert.Equal("locked Plain A4", TrayClient.Events.Last());
            Assert.True(TrayClient.Trays[1].InUse);
            Assert.Equal([1], Item(1, "inUseLedStatus"));
            Assert.False(State.get.GetTrayInfo(2).Tray.InUse);

            Server.UnlockTraysWithMedia(PlainA4, Long);
            Idle();
            Assert.False(TrayClient.Trays[1].InUse);
            Assert.Equal([0], Item(1, "inUseLedStatus"));
        }

        [Fact]
        public void OpenTrayAndEnableSeparationSetTheTraysEngineItems()
        {
            // OpenTray writes 0 to openInputTray and EnableSeparation writes 1 to
            // enabledInputTrayStatus. The two requests are queued, and a single Idle covers both.
            Server.OpenTray(2);
            Server.EnableSeparation(2);
            Idle();
            Assert.Equal([0], Item(2, "openInputTray"));
            Assert.Equal([1], Item(2, "enabledInputTrayStatus"));
        }
    }
}
