/*
 * Translates tray identifiers and media descriptions between the persisted controller enums, the
 * Dmmi interface types, the main-node IPC types, the device-control types and the media catalog
 * (Mcat) types. Tray ids, MRI strings and tray names go through three mutable static dictionaries
 * that start empty and are filled outside this class. The lookup methods assert that a key is
 * present and then index, so the indexer still throws KeyNotFoundException if execution continues
 * past a failed assert. Several enum tables are many-to-one, so a round trip does not always give
 * back the starting value. Media records are copied field by field by extension methods.
 */
using System;
using System.Collections.Generic;
using Dus = Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.Dmms.Tray
{
    public static class Convert
    {
        #region Data
        /// <summary>
        /// trayIdToCeiadapteri and trayIdFromCeiadapteri rely on MapTrayIdToMri and MapMriToTrayId
        /// staying inverse of each other. String keys use the default comparer, which is ordinal
        /// and case-sensitive.
        /// </summary>
        public static Dictionary<int, string> MapTrayIdToMri = new Dictionary<int, string>();
        public static Dictionary<string, int> MapMriToTrayId = new Dictionary<string, int>();
        /// <summary>
        /// Keyed by tray name; read only by NameToTrayId here.
        /// </summary>
        public static Dictionary<string, int> MapNameToTrayId = new Dictionary<string, int>();

        /// <summary>
        /// Many-to-one: BOTTOM and CALIBRATION both give Error, and INTERMEDIATE and DEPLETED both
        /// give Down. Indexing with a position that is not listed throws KeyNotFoundException.
        /// </summary>
        public static Dictionary<Ixvera.ctlrsvc.Persist.Types.RemTrayPositionEnum, Ixvera.IFace.Dmmi.TrayLiftState> remLiftState = new Dictionary<Ixvera.ctlrsvc.Persist.Types.RemTrayPositionEnum, Ixvera.IFace.Dmmi.TrayLiftState>()
        {
            { Ixvera.ctlrsvc.Persist.Types.RemTrayPositionEnum.TRAY_POSITION_BOTTOM,       Ixvera.IFace.Dmmi.TrayLiftState.Error },
            { Ixvera.ctlrsvc.Persist.Types.RemTrayPositionEnum.TRAY_POSITION_TOP,          Ixvera.IFace.Dmmi.TrayLiftState.Up },
            { Ixvera.ctlrsvc.Persist.Types.RemTrayPositionEnum.TRAY_POSITION_INTERMEDIATE, Ixvera.IFace.Dmmi.TrayLiftState.Down },
            { Ixvera.ctlrsvc.Persist.Types.RemTrayPositionEnum.TRAY_POSITION_UNDEFINED,    Ixvera.IFace.Dmmi.TrayLiftState.Somewhere },
            { Ixvera.ctlrsvc.Persist.Types.RemTrayPositionEnum.TRAY_POSITION_NPT_ON,       Ixvera.IFace.Dmmi.TrayLiftState.Moving },
            { Ixvera.ctlrsvc.Persist.Types.RemTrayPositionEnum.TRAY_POSITION_CALIBRATION,  Ixvera.IFace.Dmmi.TrayLiftState.Error },
            { Ixvera.ctlrsvc.Persist.Types.RemTrayPositionEnum.TRAY_POSITION_DEPLETED,     Ixvera.IFace.Dmmi.TrayLiftState.Down },
        };
        /// <summary>
        /// PULLOUT and EXISTING both read as Open, INITIAL as Closing and READY as Closed. No
        /// listed status maps to any other drawer state.
        /// </summary>
        public static Dictionary<Ixvera.ctlrsvc.Persist.Types.RemTrayStatusEnum, Ixvera.IFace.Dmmi.TrayDrawerState> remDrawerState = new Dictionary<Ixvera.ctlrsvc.Persist.Types.RemTrayStatusEnum, Ixvera.IFace.Dmmi.TrayDrawerState>()
        {
            { Ixvera.ctlrsvc.Persist.Types.RemTrayStatusEnum.TRAY_STATUS_READY,     Ixvera.IFace.Dmmi.TrayDrawerState.Closed },
            { Ixvera.ctlrsvc.Persist.Types.RemTrayStatusEnum.TRAY_STATUS_PULLOUT,   Ixvera.IFace.Dmmi.TrayDrawerState.Open },
            { Ixvera.ctlrsvc.Persist.Types.RemTrayStatusEnum.TRAY_STATUS_INITIAL,   Ixvera.IFace.Dmmi.TrayDrawerState.Closing },
            { Ixvera.ctlrsvc.Persist.Types.RemTrayStatusEnum.TRAY_STATUS_EXISTING,  Ixvera.IFace.Dmmi.TrayDrawerState.Open },
        };
        /// <summary>
        /// Only SHEET_TAB_INSERT and SHEET_TAB_TOP_INSERT_CC_TAB_BMC give Overlap, and only
        /// SHEET_INSERT_CC_INSERT_SHO gives NoOverlap; every other listed type gives None. Read it
        /// together with remMediaTypeToTab to get both the insert and the tab flag of a persisted
        /// sheet type.
        /// </summary>
        public static Dictionary<Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum, Ixvera.IFace.Dmmi.InsertType> remMediaTypeToInsertType = new Dictionary<Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum, Ixvera.IFace.Dmmi.InsertType>()
        {
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_UNKNOWN,         Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL,          Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_INSERT,      Ixvera.IFace.Dmmi.InsertType.Overlap },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_INSERT_CC_INSERT_SHO,           Ixvera.IFace.Dmmi.InsertType.NoOverlap },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_TOP_INSERT_CC_TAB_EOC,       Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_TOP_INSERT_CC_TAB_BMC,      Ixvera.IFace.Dmmi.InsertType.Overlap },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_INSERT_CC_TAB_BMC,          Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_INSERT_CC_TAB_EOC,          Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_INSERT_CC_INSERT_MID,           Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB,             Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_COP,           Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_CLE,           Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_EOC,           Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_BOC,           Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_ITS,           Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_MID,           Ixvera.IFace.Dmmi.InsertType.None },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_COS,           Ixvera.IFace.Dmmi.InsertType.None },
        };
        /// <summary>
        /// Tab is true for SHEET_TAB, SHEET_INSERT_CC_INSERT_MID and the four types ending in
        /// CC_TAB_EOC or CC_TAB_BMC, and false for the rest. For example,
        /// SHEET_TAB_TOP_INSERT_CC_TAB_BMC gives Tab true here and Overlap through
        /// remMediaTypeToInsertType.
        /// </summary>
        public static Dictionary<Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum, bool> remMediaTypeToTab = new Dictionary<Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum, bool>()
        {
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_UNKNOWN,                false },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL,                 false },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_INSERT,             false },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_INSERT_CC_INSERT_SHO,                   false },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_TOP_INSERT_CC_TAB_EOC,              true },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_TOP_INSERT_CC_TAB_BMC,              true },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_INSERT_CC_TAB_BMC,                  true },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_INSERT_CC_TAB_EOC,                  true },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_INSERT_CC_INSERT_MID,                   true },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB,                    true },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_COP,                   false },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_CLE,                   false },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_EOC,                   false },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_BOC,                   false },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_ITS,                   false },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_MID,                   false },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL_CC_INSERT_COS,                   false },
        };
        /// <summary>
        /// Three of the four feed edges collapse to LongSideEdge; only
        /// SHEET_FEED_LEADING_EDGE_FIRST gives ShortSideEdge. Sent back through
        /// feedDirectionToRemSheetFeedEdge, SHEET_FEED_DONT_CARE therefore returns as
        /// SHEET_FEED_SIDE_EDGE_FIRST.
        /// </summary>
        public static Dictionary<Ixvera.ctlrsvc.Persist.Types.RemSheetFeedEdgeEnum, Ixvera.IFace.Dmmi.FeedDirection> remSheetFeedEdgeToFeedDirection = new Dictionary<Ixvera.ctlrsvc.Persist.Types.RemSheetFeedEdgeEnum, Ixvera.IFace.Dmmi.FeedDirection>()
        {
            { Ixvera.ctlrsvc.Persist.Types.RemSheetFeedEdgeEnum.SHEET_FEED_LEADING_EDGE_SIDE,  Ixvera.IFace.Dmmi.FeedDirection.LongSideEdge },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetFeedEdgeEnum.SHEET_FEED_SIDE_EDGE_FIRST,    Ixvera.IFace.Dmmi.FeedDirection.LongSideEdge },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetFeedEdgeEnum.SHEET_FEED_LEADING_EDGE_FIRST, Ixvera.IFace.Dmmi.FeedDirection.ShortSideEdge },
            { Ixvera.ctlrsvc.Persist.Types.RemSheetFeedEdgeEnum.SHEET_FEED_DONT_CARE,          Ixvera.IFace.Dmmi.FeedDirection.LongSideEdge },
        };
        /// <summary>
        /// Covers only LongSideEdge and ShortSideEdge; any other FeedDirection value would throw
        /// KeyNotFoundException when indexed.
        /// </summary>
        public static Dictionary<Ixvera.IFace.Dmmi.FeedDirection, Ixvera.ctlrsvc.Persist.Types.RemSheetFeedEdgeEnum> feedDirectionToRemSheetFeedEdge = new Dictionary<Ixvera.IFace.Dmmi.FeedDirection, Ixvera.ctlrsvc.Persist.Types.RemSheetFeedEdgeEnum>()
        {
            { Ixvera.IFace.Dmmi.FeedDirection.LongSideEdge,    Ixvera.ctlrsvc.Persist.Types.RemSheetFeedEdgeEnum.SHEET_FEED_SIDE_EDGE_FIRST },
            { Ixvera.IFace.Dmmi.FeedDirection.ShortSideEdge,   Ixvera.ctlrsvc.Persist.Types.RemSheetFeedEdgeEnum.SHEET_FEED_LEADING_EDGE_FIRST },
        };
        public static Dictionary<Ixvera.IFace.Dmmi.FeedDirection, Ixvera.IFace.Ceiadapterimainnode.MediaOrientation> feedDirectionToIpc = new Dictionary<Ixvera.IFace.Dmmi.FeedDirection, Ixvera.IFace.Ceiadapterimainnode.MediaOrientation>()
        {
            { Ixvera.IFace.Dmmi.FeedDirection.LongSideEdge,    Ixvera.IFace.Ceiadapterimainnode.MediaOrientation.LongSideEdge },
            { Ixvera.IFace.Dmmi.FeedDirection.ShortSideEdge,   Ixvera.IFace.Ceiadapterimainnode.MediaOrientation.ShortSideEdge },
        };
        /// <summary>
        /// Used by ConvertToDeviceControlType(MediaInfo); an InsertType outside these three keys
        /// would throw KeyNotFoundException there.
        /// </summary>
        public static Dictionary<Ixvera.IFace.Dmmi.InsertType, Ixvera.IFace.Devicecontrol.InsertType> dmmiInsertToDeviceControlInsert = new Dictionary<Ixvera.IFace.Dmmi.InsertType, Ixvera.IFace.Devicecontrol.InsertType>()
        {
            { Ixvera.IFace.Dmmi.InsertType.Overlap,    Ixvera.IFace.Devicecontrol.InsertType.Overlap },
            { Ixvera.IFace.Dmmi.InsertType.NoOverlap,  Ixvera.IFace.Devicecontrol.InsertType.NoOverlap },
            { Ixvera.IFace.Dmmi.InsertType.None,       Ixvera.IFace.Devicecontrol.InsertType.None },
        };
        /// <summary>
        /// Gives the same results for its two keys as ConvertToDeviceControlType(FeedDirection). A
        /// value outside these keys throws here, while that method turns any such value into
        /// ShortSide.
        /// </summary>
        public static Dictionary<Ixvera.IFace.Dmmi.FeedDirection, Ixvera.IFace.Devicecontrol.FeedDirection> dmmiFeedDirectionDeviceControlDirection = new Dictionary<Ixvera.IFace.Dmmi.FeedDirection, Ixvera.IFace.Devicecontrol.FeedDirection>()
        {
            { Ixvera.IFace.Dmmi.FeedDirection.LongSideEdge,    Ixvera.IFace.Devicecontrol.FeedDirection.LongSide },
            { Ixvera.IFace.Dmmi.FeedDirection.ShortSideEdge,   Ixvera.IFace.Devicecontrol.FeedDirection.ShortSide },
        };
        #endregion

        #region Methods
        /// <summary>
        /// Asserts first so an unknown id is reported with a readable message before the dictionary
        /// indexer runs.
        /// </summary>
        public static string TrayIdToMri(int id)
        {
            Dus.Dus.Assert(MapTrayIdToMri.ContainsKey(id), "Tray id " + id + " unknown (check system capabilities file).");

            return MapTrayIdToMri[id];
        }
        public static int MriToTrayId(string trayMri)
        {
            Dus.Dus.Assert(MapMriToTrayId.ContainsKey(trayMri), "Tray mri " + trayMri + " unknown (check system capabilities file).");

            return MapMriToTrayId[trayMri];
        }
        public static int NameToTrayId(string name)
        {
            Dus.Dus.Assert(MapNameToTrayId.ContainsKey(name), "Tray name " + name + " unknown (check system capabilities file).");

            return MapNameToTrayId[name];
        }
        /// <summary>
        /// A non-asserting check for callers that must handle MRIs absent from MapMriToTrayId
        /// without tripping the assert in MriToTrayId.
        /// </summary>
        public static bool IsKnownTray(string trayMri)
        {
            return MapMriToTrayId.ContainsKey(trayMri);
        }
        #endregion

        #region Unit specific conversions
        /// <summary>
        /// Wraps the integer as it is, with no lookup or range check.
        /// </summary>
        public static Ixvera.IFace.Ceiadapterimainnode.MediaId mediaIdToIpc(int mediaId)
        {
            Ixvera.IFace.Ceiadapterimainnode.MediaId ipc = new Ixvera.IFace.Ceiadapterimainnode.MediaId
            {
                Id = mediaId
            };

            return ipc;
        }
        /// <summary>
        /// Strips "/printer" from the tray's MRI to form the IPC id; for example, an MRI
        /// "/printer/tray2" becomes "/tray2". string.Replace removes every occurrence, while
        /// trayIdFromCeiadapteri prepends "/printer" once. The round trip therefore restores only
        /// MRIs that contain it once, as a prefix.
        /// </summary>
        public static Ixvera.IFace.Ceiadapterimainnode.TrayId trayIdToCeiadapteri(int id)
        {
            Ixvera.IFace.Ceiadapterimainnode.TrayId ipc = new IFace.Ceiadapterimainnode.TrayId
            {
                Id = TrayIdToMri(id).Replace("/printer", "")
            };

            return ipc;
        }
        /// <summary>
        /// Ids that come back without a known MRI fail in the assert in MriToTrayId.
        /// </summary>
        public static int trayIdFromCeiadapteri(Ixvera.IFace.Ceiadapterimainnode.TrayId trayId)
        {
            return MriToTrayId("/printer" + trayId.Id);
        }
        /// <summary>
        /// Reduces the media to two flags and picks one of four persisted types. Tab with any
        /// insert gives SHEET_TAB_INSERT_CC_TAB_EOC, Tab alone gives SHEET_TAB, an insert alone
        /// gives SHEET_TAB_INSERT, and neither gives SHEET_NORMAL. Overlap and NoOverlap are
        /// treated alike, so the kind of overlap is not kept in the result. For example, Tab=false
        /// with NoOverlap yields SHEET_TAB_INSERT.
        /// </summary>
        public static Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum mediaToRemSheetMediaType(Ixvera.IFace.Dmmi.MediaInfo media)
        {
            bool tab = media.Tab;
            bool insert = media.InsertType != Ixvera.IFace.Dmmi.InsertType.None;

            if (tab && insert)
            {
                return Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_INSERT_CC_TAB_EOC;
            }
            else if (tab)
            {
                return Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB;
            }
            else if(insert)
            {
                return Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_TAB_INSERT;
            }
            else
            {
                return Ixvera.ctlrsvc.Persist.Types.RemSheetMediaTypeEnum.SHEET_NORMAL;
            }
        }
        #endregion

        #region Conversion extensions
        /// <summary>
        /// Any value other than LongSideEdge, not only ShortSideEdge, becomes ShortSide.
        /// </summary>
        public static Ixvera.IFace.Devicecontrol.FeedDirection ConvertToDeviceControlType(this Ixvera.IFace.Dmmi.FeedDirection direction)
        {
            return direction == Ixvera.IFace.Dmmi.FeedDirection.LongSideEdge ? Ixvera.IFace.Devicecontrol.FeedDirection.LongSide : Ixvera.IFace.Devicecontrol.FeedDirection.ShortSide;
        }
        /// <summary>
        /// Copies each field directly except InsertType, which goes through
        /// dmmiInsertToDeviceControlInsert. Oriented is carried over as given.
        /// </summary>
        public static Ixvera.IFace.Devicecontrol.MediaIdentifier ConvertToDeviceControlType(this Ixvera.IFace.Dmmi.MediaInfo dmmi)
        {
            return new Ixvera.IFace.Devicecontrol.MediaIdentifier
            {
                CycleCount  = dmmi.CycleCount,
                Description = dmmi.Description,
                InsertType  = dmmiInsertToDeviceControlInsert[dmmi.InsertType],
                Length      = dmmi.Length,
                MediaColor  = dmmi.MediaColor,
                Name        = dmmi.Name,
                Oriented    = dmmi.Oriented,
                Punchcount  = dmmi.Punchcount,
                Tab         = dmmi.Tab,
                Weight      = dmmi.Weight,
                Width       = dmmi.Width,
            };
        }
        /// <summary>
        /// SuitableForQa is set to true for every converted media. The Mcat InsertType takes null
        /// when the Dmmi value is None, and IsInsert carries the same information as a flag.
        /// Description becomes Type and CycleCount becomes CycleLength.
        /// </summary>
        public static Ixvera.IFace.Mcat.Media ConvertToMcat(this Ixvera.IFace.Dmmi.MediaInfo media)
        {
            return new Ixvera.IFace.Mcat.Media
            {
                ProductSpecificParameters = new IFace.Mcat.ProductSpecificParameters
                {
                    SuitableForQa = true
                },
                ColorName       = media.MediaColor,
                CycleLength     = media.CycleCount,
                InsertType      = (media.InsertType == Ixvera.IFace.Dmmi.InsertType.Overlap        ? IFace.Mcat.InsertType.Overlap :
                                  (media.InsertType == Ixvera.IFace.Dmmi.InsertType.NoOverlap      ? IFace.Mcat.InsertType.NoOverlap : null)),
                IsInsert        = media.InsertType != Ixvera.IFace.Dmmi.InsertType.None,
                IsTab           = media.Tab,
                Length          = media.Length,
                Name            = media.Name,
                PunchCount      = media.Punchcount,
                Type            = media.Description,
                Weight          = media.Weight,
                Width           = media.Width,
            };
        }
        /// <summary>
        /// The min and max bounds are both set from the single length, weight and width, so each
        /// range collapses to one value. For example, Width 210 gives MinWidth 210 and MaxWidth
        /// 210. Only IsInsert is set here; the overlap kind is not.
        /// </summary>
        public static Ixvera.IFace.Mcat.MediaQuery ConvertToMcatQuery(this Ixvera.IFace.Dmmi.MediaInfo media)
        {
            return new Ixvera.IFace.Mcat.MediaQuery
            {
                ColorName = media.MediaColor,
                CycleLength = media.CycleCount,
                IsInsert = media.InsertType != Ixvera.IFace.Dmmi.InsertType.None,
                IsTab = media.Tab,
                MaxLength = media.Length,
                MaxWeight = media.Weight,
                MaxWidth = media.Width,
                MinLength = media.Length,
                MinWeight = media.Weight,
                MinWidth = media.Width,
                Name = media.Name,
                PunchCount = media.Punchcount,
                Type = media.Description
            };
        }
        /// <summary>
        /// Reverses ConvertToMcat for the shared fields. A null InsertType gives None, Overlap
        /// gives Overlap and any other non-null value gives NoOverlap. Oriented is always false,
        /// and ProductSpecificParameters and IsInsert are not read.
        /// </summary>
        public static Ixvera.IFace.Dmmi.MediaInfo ConvertToDmmi(this Ixvera.IFace.Mcat.Media m)
        {
            return new Ixvera.IFace.Dmmi.MediaInfo
            {
                CycleCount  = m.CycleLength,
                Description = m.Type,
                InsertType  = m.InsertType == null ? Ixvera.IFace.Dmmi.InsertType.None : (m.InsertType == Ixvera.IFace.Mcat.InsertType.Overlap ? Ixvera.IFace.Dmmi.InsertType.Overlap : Ixvera.IFace.Dmmi.InsertType.NoOverlap),
                Length      = m.Length,
                MediaColor  = m.ColorName,
                Name        = m.Name,
                Oriented    = false,
                Punchcount  = m.PunchCount,
                Tab         = m.IsTab,
                Weight      = m.Weight,
                Width       = m.Width,
            };
        }
        /// <summary>
        /// Pairs the converted media with the converted direction. Both come from the overloads
        /// above, so the InsertType lookup can throw just as it does there.
        /// </summary>
        public static Ixvera.IFace.Devicecontrol.OrientedMedia ConvertToDeviceControlType(this Ixvera.IFace.Dmmi.MediaInfo dmmi, Ixvera.IFace.Dmmi.FeedDirection direction)
        {
            return new Ixvera.IFace.Devicecontrol.OrientedMedia
            {
                Media       = dmmi.ConvertToDeviceControlType(),
                Direction   = direction.ConvertToDeviceControlType(),
            };
        }
        /// <summary>
        /// Picks Length when the direction is LongSide and Width otherwise. For example, Length 297
        /// and Width 210 give 297 for LongSide and 210 for ShortSide.
        /// </summary>
        public static int XFeedSize(this Ixvera.IFace.Devicecontrol.OrientedMedia om)
        {
            return om.Direction == Ixvera.IFace.Devicecontrol.FeedDirection.LongSide ? om.Media.Length : om.Media.Width;
        }
        /// <summary>
        /// Encodes to UTF-7, whose bytes are all 7-bit, then reads them back as ASCII so each byte
        /// becomes one char. For example, "é" becomes "+AOk-", while plain letters and digits pass
        /// through unchanged.
        /// </summary>
        public static string ToUTF7(this string data)
        {
            return System.Text.Encoding.ASCII.GetString(System.Text.Encoding.UTF7.GetBytes(data));
        }
        #endregion
    }
}
