// The stand-in printer: printer.json (or the file named by TRAY_PRINTER) as read by the stand-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixvera.ctlrsvc.Persist.Types;
using Ixvera.IFace.Mcat;
using Ixvera.IFace.Systemconfig;

namespace StandIns
{
    public class SheetData
    {
        public bool Defined { get; set; }
        public RemSheetFeedEdgeEnum FeedEdge { get; set; }
        public RemSheetMediaTypeEnum MediaType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Color { get; set; }
        public int Width { get; set; }
        public int Length { get; set; }
        public int Weight { get; set; }
        public int CycleLength { get; set; }
        public int PunchCount { get; set; }
        public bool Oriented { get; set; }
    }

    public class TrayData
    {
        public int Number { get; set; }
        public string Mri { get; set; }
        public string Name { get; set; }
        public int Capacity { get; set; }
        /// <summary>Slider positions: min x, max x, min z, max z.</summary>
        public int[] Sliders { get; set; }
        public SheetData Sheet { get; set; }
    }

    public class Printer
    {
        public ImageBearer ImageBearer { get; set; }
        public List<TrayData> Trays { get; set; }
        public List<Media> Media { get; set; }
        public List<MediaFamilyInfo> Families { get; set; }
        public int QaMedia { get; set; }
        public int TestChartsAfterXPrints { get; set; }
        public int MicrTestChartsEnabled { get; set; }

        private static readonly JsonSerializerOptions sOptions = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };

        /// <summary>The printer the stand-ins start from, read once.</summary>
        public static readonly Printer Initial = Load();

        public static Printer Load()
        {
            string path = Environment.GetEnvironmentVariable("TRAY_PRINTER") ??
                          Path.Combine(Path.GetDirectoryName(typeof(Printer).Assembly.Location), "printer.json");
            return JsonSerializer.Deserialize<Printer>(File.ReadAllText(path), sOptions);
        }

        /// <summary>Every stand-in starts again from the printer file.</summary>
        public static void Reset()
        {
            Printer printer = Load();
            Ixvera.IFace.Persisti.PersistConnector.Current = new(printer);
            SystemConfigConnector.Current = new(printer);
            MediaCatalogConnector.Current = new(printer);
            Ixvera.IFace.Eii.EngineInformationInterfaceConnector.Current = new();
            Ixvera.IFace.Ceiadapterimainnode.CeiadapterimainnodeConnector.Current = new();
            Ixvera.IFace.Dmmi.DmmiConnector.Waits.Clear();
        }
    }
}
