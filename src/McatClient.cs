/*
 * Reads the media catalog for the tray module. The constructor connects through IpcFacade, opens a
 * session registered as "MediaLibrary" and caches the QA special media. Every lookup goes through
 * GetMedia, which runs a catalog query and takes only the first match. The other queries turn that
 * match into an id, print modes, parameter maps or sheet thickness, each with a fallback when no
 * media is found. Catalog callbacks are rescheduled onto State's active object and only request a
 * media synchronization.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixvera.IFace.Mcat;
using Ixvera.IFace.Devicecontrol;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Dmmi;


namespace Ixvera.Dvcprx.Dmms.Tray
{
  /// <summary>
  /// Compared by value, by its print modes and QA flag; McatClient returns a fresh instance for
  /// each lookup.
  /// </summary>
  public class MediaDetails
  {
    public List<PrintMode> PrintModes = new List<PrintMode>();
    public bool SuitedForQA = true;
    public override bool Equals(object obj)
    {
      // The argument is asserted non-null and then cast without a type check, so an object of
      // another type throws InvalidCastException.
      Dus.Assert(obj != null);
      MediaDetails m = (MediaDetails)obj;
      // The print modes are compared element by element, in order.
      return m.PrintModes.SequenceEqual(PrintModes) && m.SuitedForQA.Equals(SuitedForQA);
    }
    public override int GetHashCode()
    {
      // Hash matches Equals because it uses only the number of print modes, not the list's reference.
      return PrintModes.Count + SuitedForQA.GetHashCode();
    }
  }

  public class McatClient : IClientSession
  {
    private IMediaCatalog mServer;
    private IServerSession mServerSession;
    /// <summary>
    /// The one special media id this client follows; SpecialMediaChanged ignores every other id.
    /// </summary>
    public const SpecialMediaId SpecialMediaId = IFace.Mcat.SpecialMediaId.kDmmsQaMedia;
    /// <summary>
    /// Null when the QA special media is not in the catalog or is not marked suitable for QA; only
    /// UpdateQaMedia sets it.
    /// </summary>
    internal MediaInfo QaMedia;

    public McatClient()
    {
      mServer = IpcFacade.Instance.Connect_Mcat();
      mServerSession = mServer.RegisterClient("MediaLibrary", this);
      // The session must exist before this call, because UpdateQaMedia queries through it.
      UpdateQaMedia();
    }

    internal void Disconnect()
    {
      // Any lookup after this throws, because mServerSession is null.
      IpcFacade.Instance.Disconnect_Mcat(mServer);
      mServerSession = null;
      mServer = null;
    }

    public void CatalogChanged()
    {
      // Any catalog change requests a synchronization; no detail of the change is used.
      State.get.Activeobject.Schedule(() =>
      {
        Dus.Trace2("Requesting media synchronization due to mcat update.");
        State.get.RequestMediaSynchronization();
      });
    }

    public void SpecialMediaChanged(SpecialMediaId identifier)
    {
      State.get.Activeobject.Schedule(() =>
      {
        // Only the QA special media triggers a synchronization; this callback does not itself
        // refresh QaMedia.
        if (SpecialMediaId.Equals(identifier))
        {
          Dus.Trace2("Qa media changed.");
          State.get.RequestMediaSynchronization();
        }
      });
    }

    internal Media GetMedia(MediaInfo media)
    {
      IMediaIterator it = mServerSession.OpenCatalog();
      it.SetMediaQuery(Convert.ConvertToMcatQuery(media));
      Media m = null;
      // Only the first matching media is taken; when the iterator yields none, null is returned
      // and callers fall back to their defaults.
      if (!it.GetNextMedia(ref m))
      {
        return null;
      }
      return m;
    }

    internal MediaFamilyInfo GetMediaFamily(string name)
    {
      // Chains through the family manager with no null checks, so the family name must come from a
      // media that was found.
      return mServerSession.GetMediaFamilyManager().GetMediaFamilyInterface(name).MediaFamilyInterface.GetMediaFamilyInfo();
    }

    internal int GetMediaId(MediaInfo info)
    {
      // -1 marks a media that is not in the catalog.
      int id = -1;
      Media m = GetMedia(info);
      if (null != m)
      {
        id = m.Id;
      }
      return id;
    }
    internal MediaDetails GetMediaDetails(MediaInfo media)
    {
      MediaDetails details = new MediaDetails();
      Media m = GetMedia(media);
      // Like the other lookups, an unknown media gives the defaults: no print modes.
      if (null == m)
      {
        return details;
      }
      string family = m.ProductSpecificParameters.MediaFamily;
      // Keeps only enabled print modes, in catalog order, which matters because Equals compares
      // them in order.
      details.PrintModes = GetMediaFamily(family).MediaPrintModes.
        Where((d) => { return d.Descriptor.Enabled; }).Select((e) => { return ConvertPrintMode(e.Descriptor); }).ToList();
      // A found media must carry the QA flag; the default of true is kept only when no media is
      // found.
      Dus.Assert(m.ProductSpecificParameters.SuitableForQa.HasValue);
      details.SuitedForQA = m.ProductSpecificParameters.SuitableForQa.Value;
      return details;
    }

    private PrintMode ConvertPrintMode(MediaPrintModeDescriptor descriptor)
    {
      return new PrintMode {
        Name = descriptor.Name,
        IpSingleColorCoverageLimitation = descriptor.ProductSpecificParameters.IpSingleColorCoverageLimitation,
        IpHalftoningType = ConvertIPHalftoningType(descriptor.ProductSpecificParameters.IpHalftoningType)
      };
    }

    /// <summary>
    /// Only screened and error diffusion map to a value; null and any other halftoning give null.
    /// </summary>
    private IpHalftoningType? ConvertIPHalftoningType(Halftoning? value)
    {
      switch (value)
      {
        case IFace.Mcat.Halftoning.SCREENED: return IpHalftoningType.kScreened;
        case IFace.Mcat.Halftoning.ERROR_DIFFUSION: return IpHalftoningType.kErrorDiffusion;
      }
      return null;
    }

    /// <summary>
    /// Builds one parameter map per print mode name, plus an empty-string entry for the defaults.
    /// Each map starts from the media's generic, media and adjustment parameters, and print mode
    /// parameters then overwrite matching keys. Example: the media has speed=1, the default mode
    /// sets speed=2 and another mode sets speed=3; the default mode's map and the "" map hold 2,
    /// the other holds 3. A key repeated across the three media lists makes Add throw
    /// ArgumentException.
    /// </summary>
    internal Dictionary<string, Dictionary<string, string>> GetMediaCharacteristics(MediaInfo media)
    {
      Dictionary<string, Dictionary<string, string>> characteristics = new Dictionary<string, Dictionary<string, string>>();
      Media m = GetMedia(media);
      if (null != m)
      {
        string family = m.ProductSpecificParameters.MediaFamily;
        List<MediaPrintModeInfo> printmodes = GetMediaFamily(family).MediaPrintModes;
        Dictionary<string, string> defaults_kvl = new Dictionary<string, string>();

        m.GenericParameters.ForEach(p => { defaults_kvl.Add(p.Key, p.Value); });
        m.MediaParameters.ForEach(p => { defaults_kvl.Add(p.Key, p.Value); });
        m.AdjustmentParameters.ForEach(p => { defaults_kvl.Add(p.Key, p.Value); });

        foreach (MediaPrintModeInfo info in printmodes)
        {
          Dictionary<string, string> printmode_kvl = new Dictionary<string, string>();
          m.GenericParameters.ForEach(p => { printmode_kvl.Add(p.Key, p.Value); });
          m.MediaParameters.ForEach(p => { printmode_kvl.Add(p.Key, p.Value); });
          m.AdjustmentParameters.ForEach(p => { printmode_kvl.Add(p.Key, p.Value); });

          info.Descriptor.Parameters.ForEach(p => { ReplaceOrAddEntry(p.Key, p.Value, ref printmode_kvl); });
          characteristics.Add(info.Descriptor.Name, printmode_kvl);

          // The defaults take the parameters of each mode flagged default; if several are flagged,
          // the later one wins per key, and if none is, the "" map holds only media parameters.
          if (info.Descriptor.DefaultPrintMode)
          {
            info.Descriptor.Parameters.ForEach(p => { ReplaceOrAddEntry(p.Key, p.Value, ref defaults_kvl); });
          }
        }
        // The empty name is reserved for the defaults map; two print modes with the same name
        // already throw in the Add above.
        Dus.Assert(!characteristics.ContainsKey(""), "A media print mode with empty name was used!");
        characteristics.Add("", defaults_kvl);
      }

      return characteristics;
    }

    /// <summary>
    /// Remove then Add leaves exactly one entry holding the new value, whether or not the key
    /// existed.
    /// </summary>
    internal void ReplaceOrAddEntry(string key, string value, ref Dictionary<string, string> dictionary)
    {
      if (dictionary.ContainsKey(key))
        dictionary.Remove(key);
      dictionary.Add(key, value);
    }

    internal int GetSheetThickness(MediaInfo media)
    {
      // Returned when the media or its thickness is missing; both cases are traced.
      int ret = 102;
      Media m = GetMedia(media);
      if (null != m)
      {
        if (m.Thickness.HasValue)
          ret = m.Thickness.Value;
        else
          Dus.Trace1("Mcat media does not specify sheet thickness: " + media);
      }
      else
      {
        Dus.Trace1("Could not find media in mcat: " + media);
      }
      return ret;
    }

    internal void UpdateQaMedia()
    {
      // Resolves the special media id to a media description, then queries the catalog for it the
      // same way GetMedia does.
      MediaInfo info = Convert.ConvertToDmmi(mServerSession.GetSpecialMedia(SpecialMediaId));
      IMediaIterator iterator = mServerSession.OpenCatalog();
      iterator.SetMediaQuery(Convert.ConvertToMcatQuery(info));
      Media qa = null;
      // The && chain stops at the first false, so qa is dereferenced only after a match, and each
      // optional part is checked before the next one is read; on any failure QaMedia is cleared,
      // so callers must check it for null.
      if (iterator.GetNextMedia(ref qa) && 
        qa.HasProductSpecificParameters && 
        qa.ProductSpecificParameters.HasSuitableForQa && 
        qa.ProductSpecificParameters.SuitableForQa == true)
      {
        QaMedia = Convert.ConvertToDmmi(qa);
      }
      else
      {
        QaMedia = null;
      }
    }
  }//endClass

} //endNamespace
