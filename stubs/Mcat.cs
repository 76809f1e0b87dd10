// Stand-in for the media catalogue (Ixvera.IFace.Mcat): media, families with print modes and the special QA
// media from printer.json; from outside the catalogue or the special media changes and the client is told.
using System;
using System.Collections.Generic;
using StandIns;

namespace Ixvera.IFace.Mcat
{
    public enum SpecialMediaId { kDmmsQaMedia }

    public enum InsertType { Overlap, NoOverlap }

    public enum Halftoning { SCREENED, ERROR_DIFFUSION }

    public class ProductSpecificParameters
    {
        public string MediaFamily { get; set; }
        public bool? SuitableForQa { get; set; }
        public bool HasSuitableForQa => SuitableForQa.HasValue;
    }

    public class Media
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string ColorName { get; set; }
        public int CycleLength { get; set; }
        public int PunchCount { get; set; }
        public int Length { get; set; }
        public int Width { get; set; }
        public int Weight { get; set; }
        public bool IsTab { get; set; }
        public bool IsInsert { get; set; }
        public InsertType? InsertType { get; set; }
        public int? Thickness { get; set; }
        public ProductSpecificParameters ProductSpecificParameters { get; set; }
        public bool HasProductSpecificParameters => ProductSpecificParameters != null;
        public List<KeyValuePair<string, string>> GenericParameters { get; set; } = [];
        public List<KeyValuePair<string, string>> MediaParameters { get; set; } = [];
        public List<KeyValuePair<string, string>> AdjustmentParameters { get; set; } = [];
    }

    /// <summary>A field left null matches any media; the ranges are inclusive.</summary>
    public class MediaQuery
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string ColorName { get; set; }
        public int? CycleLength { get; set; }
        public int? PunchCount { get; set; }
        public bool? IsInsert { get; set; }
        public bool? IsTab { get; set; }
        public int? MinLength { get; set; }
        public int? MaxLength { get; set; }
        public int? MinWidth { get; set; }
        public int? MaxWidth { get; set; }
        public int? MinWeight { get; set; }
        public int? MaxWeight { get; set; }

        internal bool Matches(Media m) =>
            Is(Name, m.Name) && Is(Type, m.Type) && Is(ColorName, m.ColorName) && Is(CycleLength, m.CycleLength) &&
            Is(PunchCount, m.PunchCount) && Is(IsInsert, m.IsInsert) && Is(IsTab, m.IsTab) &&
            !(m.Length < MinLength || m.Length > MaxLength || m.Width < MinWidth || m.Width > MaxWidth ||
              m.Weight < MinWeight || m.Weight > MaxWeight);

        private static bool Is(object wanted, object value) => wanted == null || wanted.Equals(value);
    }

    public class PrintModeParameters
    {
        public int? IpSingleColorCoverageLimitation { get; set; }
        public Halftoning? IpHalftoningType { get; set; }
    }

    public class MediaPrintModeDescriptor
    {
        public string Name { get; set; }
        public bool Enabled { get; set; }
        public bool DefaultPrintMode { get; set; }
        public List<KeyValuePair<string, string>> Parameters { get; set; } = [];
        public PrintModeParameters ProductSpecificParameters { get; set; } = new();
    }

    public class MediaPrintModeInfo
    {
        public MediaPrintModeDescriptor Descriptor { get; set; }
    }

    public interface IMediaFamily
    {
        MediaFamilyInfo GetMediaFamilyInfo();
    }

    public class MediaFamilyInfo : IMediaFamily
    {
        public string Name { get; set; }
        public List<MediaPrintModeInfo> MediaPrintModes { get; set; } = [];

        public MediaFamilyInfo GetMediaFamilyInfo() => this;
    }

    public class MediaFamilyInterfaceResult
    {
        public IMediaFamily MediaFamilyInterface { get; init; }
    }

    public interface IMediaFamilyManager
    {
        MediaFamilyInterfaceResult GetMediaFamilyInterface(string name);
    }

    public interface IMediaIterator
    {
        void SetMediaQuery(MediaQuery query);
        bool GetNextMedia(ref Media media);
    }

    public interface IClientSession
    {
        void CatalogChanged();
        void SpecialMediaChanged(SpecialMediaId identifier);
    }

    public interface IServerSession
    {
        IMediaIterator OpenCatalog();
        IMediaFamilyManager GetMediaFamilyManager();
        Media GetSpecialMedia(SpecialMediaId identifier);
    }

    public interface IMediaCatalog
    {
        IServerSession RegisterClient(string name, IClientSession client);
    }

    public static class MediaCatalogConnector
    {
        public static MediaCatalog Current = new(Printer.Initial);

        public static IMediaCatalog Connect() => Current;

        public static void Disconnect(IMediaCatalog server) => ((MediaCatalog)server).Client = null;
    }

    public class MediaCatalog(Printer printer) : IMediaCatalog, IServerSession, IMediaFamilyManager
    {
        public readonly List<Media> Media = printer.Media;
        public readonly List<MediaFamilyInfo> Families = printer.Families;
        public int QaMediaId { get; private set; } = printer.QaMedia;
        public IClientSession Client { get; internal set; }

        public IServerSession RegisterClient(string name, IClientSession client)
        {
            Client = client;
            return this;
        }

        public IMediaIterator OpenCatalog() => new Iterator(Media);

        public IMediaFamilyManager GetMediaFamilyManager() => this;

        public MediaFamilyInterfaceResult GetMediaFamilyInterface(string name) => new() { MediaFamilyInterface = Families.Find(f => f.Name == name) };

        public Media GetSpecialMedia(SpecialMediaId identifier) => Media.Find(m => m.Id == QaMediaId);

        /// <summary>Changes the catalogue and tells the client.</summary>
        public void ChangeCatalog(Action<List<Media>> change)
        {
            change(Media);
            Client.CatalogChanged();
        }

        /// <summary>Makes another media the special QA media and tells the client.</summary>
        public void ChangeSpecialMedia(int mediaId)
        {
            QaMediaId = mediaId;
            Client.SpecialMediaChanged(SpecialMediaId.kDmmsQaMedia);
        }

        private class Iterator(List<Media> media) : IMediaIterator
        {
            private MediaQuery mQuery = new();
            private int mNext;

            public void SetMediaQuery(MediaQuery query)
            {
                mQuery = query;
                mNext = 0;
            }

            public bool GetNextMedia(ref Media found)
            {
                while (mNext < media.Count)
                {
                    Media candidate = media[mNext++];
                    if (mQuery.Matches(candidate))
                    {
                        found = candidate;
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
