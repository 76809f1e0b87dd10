using System;
using Ixvera.Proglibs.Dus;
using Convert = Ixvera.Dvcprx.Dmms.Tray.Convert;
using Ixvera.IFace.Dmmi;

namespace Ixvera.Dvcprx.Dmms.Tray
{
  /// <summary>
  /// A [id, media, feed-direction] tuple. The id refers to the matching mcat-media.
  /// </summary>
  public class RegisteredMedia
  {
    public MediaInfo Media;
    public FeedDirection Direction;
    public int McatId;
    public MediaDetails Details;

    public RegisteredMedia(MediaInfo media, FeedDirection feedDirection, int mcatId, MediaDetails details)
    {
      Media = media;
      Direction = feedDirection;
      McatId = mcatId;
      Details = details;
    }

    /// <summary>
    /// Equality ignores McatId and Details: two entries with the same media and direction are equal
    /// even when their ids differ, e.g. a LockedMedia (-1) and a registered one.
    /// </summary>
    public override bool Equals(object obj)
    {
      Dus.Assert(obj != null);
      // A cast to a non-RegisteredMedia type throws InvalidCastException instead of returning
      // false.
      var value = (RegisteredMedia)obj;
      return value.Media.Equals(Media) && value.Direction.Equals(Direction);
    }

    public override int GetHashCode()
    {
      // Uses the same two fields as Equals, so equal objects always have equal hash codes.
      return Media.GetHashCode() + Direction.GetHashCode();
    }
  }

  /// <summary>
  /// A locked [media, feed-direction] pair; it has no matching mcat-media (id -1).
  /// </summary>
  public class LockedMedia : RegisteredMedia
  {
    /// <summary>
    /// Simple constructor for LockedMedia, which stores the basic media-info with empty details.
    /// </summary>
    public LockedMedia(MediaInfo media, FeedDirection feedDirection)
      : base(media, feedDirection, -1, new MediaDetails())
    {
    }
  }
}
