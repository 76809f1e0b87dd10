/*
 * Wraps one persisted input-tray resource. The constructor reads the tray's sheet child resource
 * and the tray's own attributes, converts media type and feed edge through Convert's mappings,
 * registers itself in the client's Trays and builds the TrayInfo kept in mTrayState.
 * PersistAssignedState works the other way, writing the tray's media, feed direction and
 * sheet-defined flag back in one multi-attribute write. Dispose only drops the two references, and
 * PersistAssignedState cannot be used after that.
 */
using System;
using System.Collections.Generic;
using Ixvera.Proglibs.Dus;
using Convert = Ixvera.Dvcprx.Dmms.Tray.Convert;
using Ixvera.IFace.Persisti;
using Ixvera.ctlrsvc.Persist.Types;
using Ixvera.IFace.Dmmi;

namespace Ixvera.Dvcprx.Dmms.Tray
{
  /// <summary>
  /// Persistence of a tray's data.
  /// </summary>
  internal class PersistTray
  {
    // tray-position attributes
    private const int ATTR_HORIZONTAL_POSITIONX_OF_TOP_LEFT_CORNER = 374;
    private const int ATTR_HORIZONTAL_POSITIONY_OF_TOP_LEFT_CORNER = 375;
    private const int ATTR_VERTICAL_POSITION_OF_TOP_LEFT_CORNER = 376;
    private const int ATTR_VERTICAL_POSITION_OF_LOWER_RIGHT_CORNER = 377;

    // reference to the resource in the persist-database, for read/writing.
    private IResource mResTray;
    /// <summary>
    /// PersistAssignedState reads this again on each call, so it writes the values held in
    /// mTrayState.Tray at that moment, not those read in the constructor.
    /// </summary>
    private TrayInfo mTrayState; // reference to the state kept in the tray

    /// <summary>
    /// capacity comes from the system configuration and goes straight into TrayInfo; id is both the
    /// key in Trays and the TrayInfo id.
    /// </summary>
    internal PersistTray(PersistClient client, IResource tray, int id, int capacity)
    {
      mResTray = tray;
      IResource resSheet = mResTray.GetChildResource(RemTrayLib.RES_SHEET);
      bool sheetDefined = mResTray.GetBooleanAttribute(RemTrayLib.ATTR_SHEET_DEFINED);
      // This one media-type value gives two derived fields, InsertType and Tab, each looked up in
      // its own Convert mapping.
      RemSheetMediaTypeEnum remMediaType = (RemSheetMediaTypeEnum)resSheet.GetIntAttribute(RemInputLib.ATTR_MEDIA_TYPE_ID);

      MediaInfo mediaInfo = new MediaInfo();
      mediaInfo.CycleCount = resSheet.GetIntAttribute(RemInputLib.ATTR_CYCLELENGTH);
      mediaInfo.Description = resSheet.GetStringAttribute(RemInputLib.ATTR_MEDIA_DESCRIPTION);
      mediaInfo.InsertType = Convert.remMediaTypeToInsertType[remMediaType];
      mediaInfo.Length = resSheet.GetIntAttribute(RemInputLib.ATTR_LENGTH);
      mediaInfo.Width = resSheet.GetIntAttribute(RemInputLib.ATTR_WIDTH);
      mediaInfo.MediaColor = resSheet.GetStringAttribute(RemInputLib.ATTR_MEDIA_COLOR);
      mediaInfo.Oriented = resSheet.GetBooleanAttribute(RemInputLib.ATTR_ORIENTED);
      mediaInfo.Tab = Convert.remMediaTypeToTab[remMediaType];
      mediaInfo.Weight = resSheet.GetIntAttribute(RemInputLib.ATTR_WEIGHT);
      mediaInfo.Name = resSheet.GetStringAttribute(RemTrayLib.ATTR_SHEET_NAME);
      mediaInfo.Punchcount = resSheet.GetIntAttribute(RemInputLib.ATTR_PUNCHCOUNT);

      // The feed direction is read from the tray resource itself, not from its sheet child.
      RemSheetFeedEdgeEnum remFeedEdge = (RemSheetFeedEdgeEnum)(mResTray.GetIntAttribute(RemInputLib.ATTR_FEED_DIRECTION));
      FeedDirection feedDirection = Convert.remSheetFeedEdgeToFeedDirection[remFeedEdge];

      Dus.Trace2("Added tray " + System.Convert.ToString(id));
      // The tray is registered before its TrayInfo is built; a second tray with the same id makes
      // Dictionary.Add throw.
      client.Trays.Add(id, this);

      // Make the TrayInfo
      mTrayState = new TrayInfo(id, sheetDefined, mediaInfo, feedDirection, capacity,
                                mResTray.GetIntAttribute(ATTR_HORIZONTAL_POSITIONX_OF_TOP_LEFT_CORNER),
                                mResTray.GetIntAttribute(ATTR_HORIZONTAL_POSITIONY_OF_TOP_LEFT_CORNER),
                                mResTray.GetIntAttribute(ATTR_VERTICAL_POSITION_OF_TOP_LEFT_CORNER),
                                mResTray.GetIntAttribute(ATTR_VERTICAL_POSITION_OF_LOWER_RIGHT_CORNER));
    }

    /// <summary>
    /// Releases the references to the resource and the tray-state.
    /// </summary>
    public void Dispose()
    {
      // With both fields null, a later PersistAssignedState call throws a NullReferenceException;
      // PersistClient.Disconnect calls this for each tray before clearing Trays.
      mResTray = null;
      mTrayState = null;
    }

    /// <summary>
    /// Helper to create AttributeItemByPath instances.
    /// </summary>
    /// <param name="path">Path to attribute</param>
    /// <param name="value">new value</param>
    /// <returns>AttributeItemByPath to be added to the set of attributes to SetMultipleAttribute()</returns>
    private AttributeItemByPath addAttribute<T>(string path, T value)
    {
      // Whatever T is, the value is stored as a string produced by System.Convert.ToString, so
      // numbers use that method's default formatting.
      return new AttributeItemByPath() {Path = path, Value = System.Convert.ToString(value)};
    }

    /// <summary>
    /// Write all the attributes of the Assigned media-set, so that it is persisted.
    /// </summary>
    internal void PersistAssignedState()
    {
      // create the attribute-list (of values to persist).
      MediaInfo mediaInfo = mTrayState.Tray.Media;
      // Collects twelve path/value pairs, which are then written together in the single
      // SetMultipleAttributeByPath call at the end.
      List<AttributeItemByPath> values = new List<AttributeItemByPath>();

      // Passed as "1"/"0" because System.Convert.ToString on a bool would give "True" or "False".
      values.Add(addAttribute(PersistPaths.RES_SHEET_ATTR_ORIENTED, (mediaInfo.Oriented) ? "1" : "0"));
      values.Add(addAttribute(PersistPaths.RES_SHEET_ATTR_WEIGHT, mediaInfo.Weight));
      values.Add(addAttribute(PersistPaths.RES_SHEET_ATTR_PUNCHCOUNT, mediaInfo.Punchcount));
      values.Add(addAttribute(PersistPaths.RES_SHEET_ATTR_CYCLELENGTH, mediaInfo.CycleCount));
      values.Add(addAttribute(PersistPaths.RES_SHEET_ATTR_MEDIA_DESCRIPTION, mediaInfo.Description));
      // The media type is not a field of MediaInfo; Convert.mediaToRemSheetMediaType works it out
      // from the whole MediaInfo before it is written as an int.
      values.Add(addAttribute(PersistPaths.RES_SHEET_ATTR_MEDIA_TYPE_ID, (int)Convert.mediaToRemSheetMediaType(mediaInfo)));
      values.Add(addAttribute(PersistPaths.RES_SHEET_ATTR_MEDIA_COLOR, mediaInfo.MediaColor));
      values.Add(addAttribute(PersistPaths.RES_SHEET_ATTR_NAME, mediaInfo.Name));
      values.Add(addAttribute(PersistPaths.RES_SHEET_ATTR_WIDTH, mediaInfo.Width));
      values.Add(addAttribute(PersistPaths.RES_SHEET_ATTR_LENGTH, mediaInfo.Length));
      // Maps the tray's Direction back to the persisted feed-edge enum, then writes it as an int.
      values.Add(addAttribute(PersistPaths.ATTR_FEED_DIRECTION, (int)Convert.feedDirectionToRemSheetFeedEdge[mTrayState.Tray.Direction]));
      values.Add(addAttribute(PersistPaths.ATTR_SHEET_DEFINED, mTrayState.SheetDefined ? "1" : "0"));

      // Write the attributes
      mResTray.SetMultipleAttributeByPath(values);
    }
  }
}
