// Stand-in for the device control interface types (Ixvera.IFace.Devicecontrol): plain data with value equality.
namespace Ixvera.IFace.Devicecontrol
{
    public enum FeedDirection { LongSide, ShortSide }

    public enum InsertType { None, Overlap, NoOverlap }

    public enum IpHalftoningType { kScreened, kErrorDiffusion }

    public record MediaIdentifier
    {
        public int CycleCount { get; set; }
        public string Description { get; set; }
        public InsertType InsertType { get; set; }
        public int Length { get; set; }
        public string MediaColor { get; set; }
        public string Name { get; set; }
        public bool Oriented { get; set; }
        public int Punchcount { get; set; }
        public bool Tab { get; set; }
        public int Weight { get; set; }
        public int Width { get; set; }
    }

    public record OrientedMedia
    {
        public MediaIdentifier Media { get; set; }
        public FeedDirection Direction { get; set; }
    }

    public record PrintMode
    {
        public string Name { get; set; }
        public int? IpSingleColorCoverageLimitation { get; set; }
        public IpHalftoningType? IpHalftoningType { get; set; }
    }
}
