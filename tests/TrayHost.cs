/*
 * Test base for every test class. The constructor resets all the objects the module talks to,
 * starts a Pri2Module through the host's lifecycle steps in order, and subscribes one recording
 * Client between InfraRegister and Connect. Dispose stops the module if the test left it running.
 * Parallel tests are turned off for the assembly because every object the module uses is reached
 * through static Current fields. The helpers post engine readings, read engine items and persisted
 * trays, change the catalogue, and wait until the module's active object is idle, so assertions
 * run only after queued work has finished.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixvera.Dvcprx.Dmms.Tray;
using Ixvera.IFace.AO;
using Ixvera.IFace.Ceiadapterimainnode;
using Ixvera.IFace.Devicecontrol;
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.Dmmitray;
using Ixvera.IFace.Eii;
using Ixvera.IFace.Mcat;
using Ixvera.IFace.Persisti;
using StandIns;
using Xunit;
using FeedDirection = Ixvera.IFace.Dmmi.FeedDirection;
using TrayInfo = Ixvera.IFace.Dmmi.TrayInfo;
using PrintMode = Ixvera.IFace.Devicecontrol.PrintMode;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs the module as the host does, on stand-ins reset from printer.json, with one tray client.</summary>
    public abstract class TrayHost : IDisposable
    {
        /// <summary>
        /// These must match catalogue entries field for field. A copy with one field changed, such
        /// as Weight 81, counts as unknown media in the tests.
        /// </summary>
        protected static readonly MediaInfo PlainA4 = new() { Name = "Plain A4", Description = "plain", MediaColor = "white", Width = 210, Length = 297, Weight = 80, CycleCount = 1 };
        protected static readonly MediaInfo QaA3 = new() { Name = "QA A3", Description = "qa", MediaColor = "white", Width = 297, Length = 420, Weight = 100, CycleCount = 1 };
        protected static readonly MediaInfo CoatedSra3 = new() { Name = "Coated SRA3", Description = "coated", MediaColor = "white", Width = 320, Length = 450, Weight = 170, CycleCount = 1 };
        protected const FeedDirection Long = FeedDirection.LongSideEdge;

        protected Pri2Module Module;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with a fresh Client and
        /// empty event lists.
        /// </summary>
        protected Client TrayClient = new();

        protected TrayHost()
        {
            // Reset must come before Start, because the module reads trays, media and settings
            // when it initializes and connects.
            Printer.Reset();
            Start();
        }

        /// <summary>
        /// ServerConnector.Server is null after Stop (ModuleTests checks this), so Server works
        /// only while a module is started.
        /// </summary>
        protected static ITrayServer Server => ServerConnector.Server.Get();
        protected static Engine Engine => CeiadapterimainnodeConnector.Current;
        protected static EngineInformation Eii => EngineInformationInterfaceConnector.Current;
        protected static MediaCatalog Mcat => MediaCatalogConnector.Current;

        protected void Start()
        {
            Module = new Pri2Module();
            Run(Module.Init, Module.InfraRegister);
            // Subscribing before Connect lets the client hear the first tray reports and the
            // startup synchronization.
            Server.Subscribe("test", TrayClient);
            Run(Module.Connect, Module.Prepare, Module.Start);
        }

        protected void Stop()
        {
            Run(Module.Stop, Module.Disconnect, Module.Terminate);
            // The null marks the module as stopped, so Dispose does not run the steps a second
            // time.
            Module = null;
        }

        public void Dispose()
        {
            if (Module != null) Stop();
        }

        protected static void Run(params Func<Task>[] steps)
        {
            foreach (Func<Task> step in steps)
            {
                // Steps run one at a time, each waited for up to five seconds. A timeout fails
                // with the step's method name. A faulted task makes Wait throw an
                // AggregateException.
                Assert.True(step().Wait(5000), step.Method.Name + " did not complete");
            }
            // Idle after the last step lets work the steps queued finish before the caller
            // asserts.
            Idle();
        }

        protected static void Idle() => ActiveObjectFactory.WaitIdle();

        /// <summary>The engine reports an item of a tray and the module has handled it.</summary>
        protected static void Reading(int tray, string item, params int[] values)
        {
            // Item paths have the form "/printer/tray2/liftStatus".
            Eii.Update("/printer/tray" + tray + "/" + item, values);
            Idle();
        }

        /// <summary>
        /// Gives null for an item the module has never written.
        /// </summary>
        protected static List<int> Item(int tray, string item) => Eii.Items.GetValueOrDefault("/printer/tray" + tray + "/" + item);

        protected static Resource PersistedTray(int tray) => PersistConnector.Current.Root.Find("printEngine/inputs/tray" + tray);

        /// <summary>Changes the catalogue, which starts a media synchronization.</summary>
        protected static void CatalogueChanged(Action<List<Media>> change = null)
        {
            // Passing null still calls ChangeCatalog with a change that does nothing. Callers use
            // this to start a synchronization without altering any media.
            Mcat.ChangeCatalog(change ?? (media => { }));
            Idle();
        }

        /// <summary>Blocks the active object until the returned gate is set.</summary>
        protected static System.Threading.ManualResetEventSlim BlockActiveObject()
        {
            var gate = new System.Threading.ManualResetEventSlim();
            // The scheduled wait occupies the active object, so anything scheduled later queues
            // behind it. The caller must set the gate, or any later Idle cannot finish.
            State.get.Activeobject.Schedule(() => gate.Wait());
            return gate;
        }
    }

    /// <summary>A tray client and notification target that records what it hears.</summary>
    public class Client : ITrayClient, IMediaHoldNotification, IMediaLockNotification
    {
        /// <summary>
        /// Short tags in arrival order: "trayN", "amountN", "start", "done", "failed", and "held"
        /// or "locked" followed by the media name.
        /// </summary>
        public readonly List<string> Events = [];
        public readonly Dictionary<int, TrayInfo> Trays = [];
        public readonly Dictionary<int, PaperAmount> Amounts = [];
        /// <summary>
        /// Stays -1 until MediaHeld is called.
        /// </summary>
        public int HeldId = -1;
        public List<PrintMode> HeldModes;

        public void TrayInfoChanged(int trayId, TrayInfo tray)
        {
            Events.Add("tray" + trayId);
            // "with { }" stores a copy of the record, so later changes the module makes to its own
            // record do not change what the test recorded.
            Trays[trayId] = tray with { };
        }

        public void PaperAmountChanged(int trayId, PaperAmount amount)
        {
            Events.Add("amount" + trayId);
            Amounts[trayId] = amount with { };
        }

        public void MediaSynchronizationStart() => Events.Add("start");
        public void MediaSynchronizationDone() => Events.Add("done");
        public void FailedToHoldMedia() => Events.Add("failed");
        public void TraysWithMediaLocked(MediaInfo media, FeedDirection direction) => Events.Add("locked " + media.Name);

        public void MediaHeld(MediaInfo media, FeedDirection direction, int mediaId, List<PrintMode> printModes)
        {
            Events.Add("held " + media.Name);
            HeldId = mediaId;
            HeldModes = printModes;
        }
    }
}
