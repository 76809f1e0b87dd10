/*
 * Checks the QA media mapping sent to QA clients. The mapping pairs printed media with ready trays
 * of fitting QA media and carries a feed direction, an interval and sheets per interval. A new
 * mapping is sent only when it changes. One QaClient subscribes through the tray server in the
 * constructor, and others connect through dmmi, whose proxy is the client object itself. Feeding
 * makes a tray ready by reporting its lift up and its paper present; until then, no tray can serve
 * as a QA tray.
 */
using System.Collections.Generic;
using System.Linq;
using Ixvera.ctlrsvc.Persist.Types;
using Ixvera.Dvcprx.Dmms.Tray;
using Ixvera.IFace.Devicecontrol;
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.Persisti;
using FeedDirection = Ixvera.IFace.Devicecontrol.FeedDirection;
using Xunit;

namespace Tests
{
    public class QaMappingTests : TrayHost
    {
        /// <summary>A QA client that connects through remoting with itself as service object.</summary>
        public class QaClient : dmmi.mediaInfoService, IQaMediaInfoClient
        {
            /// <summary>
            /// Every mapping received, oldest first. Last is the newest. Trays picks the single
            /// association for one printed media name and returns its QA trays; Single throws if
            /// there is no such association or more than one.
            /// </summary>
            public readonly List<List<QaMediaAssociation>> Mappings = [];

            public void QaMediaMappingChanged(List<QaMediaAssociation> mapping) => Mappings.Add(mapping);

            public List<QaMediaAssociation> Last => Mappings.Last();

            public List<int> Trays(string printed) => Last.Single(a => a.PrintedMedia.Media.Name == printed).AssociatedQaMedia.InputTrays;
        }

        private readonly QaClient mSubscribed = new();

        private static void Feeding(int tray)
        {
            // Lift status 5 is the value EngineTests expects to arrive as kLT_UP. The 50 is a fill
            // percentage.
            Reading(tray, "liftStatus", 5);
            Reading(tray, "paperAmount", 50, 0, 0);
        }

        /// <summary>
        /// Writes the int value of a persisted resource. Callers then call Idle, so the module has
        /// handled the change before they assert.
        /// </summary>
        private static void Setting(string path, int value) => PersistConnector.Current.Root.Find(path).SetIntAttribute(RemAttributesLib.AI_INT_VALUE, value);

        public QaMappingTests()
        {
            // Idle makes sure the subscription, and any mapping it sends, is handled before a test
            // starts.
            Server.SubscribeQaMediaInfo("qa", mSubscribed);
            Idle();
        }

        [Fact]
        public void QaClientsReceiveTheMappingOfPrintedMediaToFittingQaTrays()
        {
            var connected = new QaClient();
            dmmi.Connect(connected);
            Idle();
            // A client gets a mapping as soon as it connects. The mapping is empty here because no
            // tray has been fed yet.
            Assert.Empty(connected.Last);

            Feeding(1);
            Feeding(2);

            // Only two mappings arrive: one on connect and one more across both Feeding calls. The
            // expected QA tray is tray 2, so feeding tray 1 alone does not change the mapping.
            Assert.Equal(2, connected.Mappings.Count);
            Assert.Equal(connected.Last, mSubscribed.Last);
            QaMediaAssociation plain = mSubscribed.Last.Single(a => a.PrintedMedia.Media.Name == "Plain A4");
            Assert.Equal([2], plain.AssociatedQaMedia.InputTrays);
            Assert.Equal(Engine.Assignments["/tray2"], plain.AssociatedQaMedia.EngineMediaId);
            Assert.Equal(FeedDirection.LongSide, plain.AssociatedQaMedia.QaMediaIdentifier.Direction);
            // This interval and count follow from the values printed from printer.json.
            // MappingFollowsTheQaSettings shows how the persisted settings change them.
            Assert.Equal((500, 1), (plain.QaInterval, plain.SheetsPerInterval));
            // The QA media itself is also printed media, and it maps to its own tray.
            Assert.Equal([2], mSubscribed.Trays("QA A3"));
        }

        [Fact]
        public void QaMediaFedShortEdgeIsUsedWhenNoneIsFedLongEdge()
        {
            // Sliders of z 292..302 and x 415..425 fit QA A3 (297 by 420) fed short edge first.
            // This lets the assignment below, with BOTTOM, succeed.
            Reading(2, "trayInformation", 292, 302, 415, 425, 0, 0);
            Server.AssignMediaToTray(2, QaA3, Ixvera.IFace.Dmmi.FeedDirection.BOTTOM);
            Feeding(1);
            Feeding(2);

            Assert.Equal([2], mSubscribed.Trays("Plain A4"));
            Assert.Equal(FeedDirection.ShortSide, mSubscribed.Last[0].AssociatedQaMedia.QaMediaIdentifier.Direction);
        }

        [Fact]
        public void PrintedMediaWiderThanTheQaMediaGetsNoAssociation()
        {
            // Marking catalogue entry 1 as not suitable for QA leaves QA A3 as the QA media.
            // Coated SRA3 (320 by 450) in tray 3 is larger than QA A3 and must not appear as
            // printed media.
            CatalogueChanged(media => media[1].ProductSpecificParameters.SuitableForQa = false);
            Server.AssignMediaToTray(3, CoatedSra3, Long);
            Feeding(2);

            Assert.Equal(AssignState.Ok, TrayClient.Trays[3].AssignState);
            Assert.Equal(["Plain A4", "QA A3"], mSubscribed.Last.Select(a => a.PrintedMedia.Media.Name));
        }

        [Fact]
        public void MappingFollowsTheQaSettingsAndAssignmentsAndIsSentOnlyWhenItDiffers()
        {
            Feeding(1);
            Feeding(2);
            // An open drawer on tray 3 and a new paper amount on tray 1 leave the mapping the
            // same, so no new mapping may be sent.
            int sent = mSubscribed.Mappings.Count;
            Reading(3, "drawerStatus", 1);
            Reading(1, "paperAmount", 60, 0, 0);
            Assert.Equal(sent, mSubscribed.Mappings.Count);

            // With these two settings at 1000 and 1, every association is expected to have
            // interval 1000 and two sheets per interval.
            Setting(PersistPaths.RES_MODULAR_RESOURCE_MODEL_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_PRINTER_RES_LIST_ENGINE_INFORMATION_ITEMS_RES_ENGINE_INFORMATION_ITEM_ATTR_ID_STRING_INSERT_NFD_TESTCHARTS_AFTER_X_PRINTS_RES_LIST_VALUES_RES_VALUE, 1000);
            Setting(PersistPaths.RES_MODULAR_RESOURCE_MODEL_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_PRINTER_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_EMBEDDEDCONTROL_RES_LIST_ENGINE_INFORMATION_ITEMS_RES_ENGINE_INFORMATION_ITEM_ATTR_ID_STRING_INSERTION_OF_MICRTESTCHARTS_ENABLED_RES_LIST_VALUES_RES_VALUE, 1);
            Idle();
            Assert.All(mSubscribed.Last, a => Assert.Equal((1000, 2), (a.QaInterval, a.SheetsPerInterval)));

            // Changing the second setting to 2 brings the count back to one sheet per interval.
            Setting(PersistPaths.RES_MODULAR_RESOURCE_MODEL_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_PRINTER_RES_LIST_RESOURCES_RES_RESOURCE_ATTR_ID_STRING_EMBEDDEDCONTROL_RES_LIST_ENGINE_INFORMATION_ITEMS_RES_ENGINE_INFORMATION_ITEM_ATTR_ID_STRING_INSERTION_OF_MICRTESTCHARTS_ENABLED_RES_LIST_VALUES_RES_VALUE, 2);
            Idle();
            Assert.Equal(1, mSubscribed.Last[0].SheetsPerInterval);

            // Without media on tray 2, no tray holds QA media, so the mapping becomes empty.
            Server.UnassignMediaToTray(2);
            Idle();
            Assert.Empty(mSubscribed.Last);
        }

        [Fact]
        public void NewQaMediaRemapsAndARemoteClientIsAddedOnce()
        {
            // Connecting the same object twice must register it only once. Otherwise the feeds
            // below would raise the count above two.
            var connected = new QaClient();
            dmmi.Connect(connected);
            dmmi.Connect(connected);
            Feeding(1);
            Feeding(2);
            Assert.Equal(2, connected.Mappings.Count);

            // Changing the special media remaps. QA A3 is left as the only printed media in the
            // mapping, and this is the third mapping sent.
            Mcat.ChangeSpecialMedia(2);
            Idle();
            Assert.Equal(["QA A3"], connected.Last.Select(a => a.PrintedMedia.Media.Name));
            Assert.Equal(3, connected.Mappings.Count);

            // Special media 1 leaves the catalogue with no QA media.
            Mcat.ChangeSpecialMedia(1);
            Idle();
            Assert.Null(State.get.McatClient.QaMedia);
        }
    }
}
