using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseRecords;
using ElementFactories;
namespace SharePodLib.Parsers.iTunesDB
{
/// <summary>
/// A playlist of tracks
/// </summary>
public class Playlist : BaseDatabaseElement
{
#region Instance Variables

private byte _masterFlag;
private byte[] _unknownBytes;
private int _unknown1;
private long _playlistId;
private int _unknown2;
private short _unknown3;
private short _podcastFlag;
private int _unknown4;

private List<BaseRecord> _dataObjects;
protected List<PlaylistItem> _playlistItems;

private bool _hasSortMhod;
private string _totalTime;
private string _totalSize;

protected bool _isDirty;

private bool _isSourceRemote = false;

private SharePodLib.Databinding.DataBoundList<Track> _boundTracks;

#endregion

#region Constructor
/// <summary>
/// Constructor accepting reference to iPod
/// </summary>
internal Playlist(IPod iPod) : this()
{
vC3qha5YTu9Ab9dyKav.ekWYxy5eXUebC424HxW.fT8dVTDziXosj();
mXBHrvc4oCI280jUsby.VmBLB4c3XN8pKUlKIUF.O7EOnOQ57QW();
IHywONWvLNQix5EeWal.WZWrIaWa9wjxQvDnrSw.SA0Y0lZYCy();
_iPod = iPod;
}

/// <summary>
/// Default constructor
/// </summary>
internal Playlist()
{
vC3qha5YTu9Ab9dyKav.ekWYxy5eXUebC424HxW.fT8dVTDziXosj();
mXBHrvc4oCI280jUsby.VmBLB4c3XN8pKUlKIUF.O7EOnOQ57QW();
IHywONWvLNQix5EeWal.WZWrIaWa9wjxQvDnrSw.SA0Y0lZYCy();
_headerSize = 108;
_requiredHeaderSize = 48;
_identifier = cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529(254504).ToCharArray();
_unknownBytes = new byte[3];
_unknown3 = 1;
_dataObjects = new List<BaseRecord>();
_playlistItems = new List<PlaylistItem>();
// With the defaults this is 108 - 48 = 60 bytes. IsHide writes index 28 and Kind writes index 34,
// so both need at least 35 bytes here.
_unusedHeader = new byte[_headerSize - _requiredHeaderSize];
_boundTracks = new SharePodLib.Databinding.DataBoundList<Track>();
_boundTracks.AllowRemove = true;
}
#endregion

#region Parsing functions

/// <exclude />
internal override void Read(IPod iPod, BinaryReader reader)
{
// let base class handle reading the positional data
base.Read(iPod, reader);

// MHYP - Header //
_identifier = reader.ReadChars(4);
_headerSize = reader.ReadInt32();
ValidateHeader(cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529(254504));
_sectionSize = reader.ReadInt32();
int numberOfMhods = reader.ReadInt32();
int numberOfMhips = reader.ReadInt32();
_masterFlag = reader.ReadByte();
_unknownBytes = reader.ReadBytes(3);
_unknown1 = reader.ReadInt32();
_playlistId = reader.ReadInt64();
_unknown2 = reader.ReadInt32();
_unknown3 = reader.ReadInt16();
_podcastFlag = reader.ReadInt16();
_unknown4 = reader.ReadInt32();

// Any nonzero flag triggers this call, while IsMaster and AssertTracksCanChange test for exactly 1. Id is
// already read at this point, so this call must stay after the id field.
if (_masterFlag != 0)
{
_iPod.ITunesDB.PrimaryContainerPid = Id;
}

// Skip to the end of the header
ReadToHeaderEnd(reader);

// Mhods //
for (int i = 0; i < numberOfMhods; i++)
{
BaseRecord element = ElementFactory.Create(iPod, reader);

// Types 50 and 51 mark the list as sorted, and AssertTracksCanChange then refuses to add or remove tracks.
if (element.GetElementKind() == 51 || element.GetElementKind() == 50) // Sort order mhod
{
_hasSortMhod = true;
}

_dataObjects.Add(element);
}

// PlaylistItems //
for (int i = 0; i < numberOfMhips; i++)
{
PlaylistItem playlistItem = new PlaylistItem();
playlistItem.Read(iPod, reader);

_playlistItems.Add(playlistItem);
}
}
#endregion

#region Compose function

/// <exclude />
internal override void Write(BinaryWriter writer)
{
// The size is computed before the header is written, because the header carries it.
_sectionSize = ComputeSize();

// Only items whose track is null or passes ShouldWrite are counted. This count, the items written
// below and the size from ComputeSize must all use the same filter, or the stored sizes and counts
// will not match the bytes.
int realNumberOfMhips = 0;
foreach (PlaylistItem playlistItem in _playlistItems)
{
if (playlistItem.Track == null || playlistItem.Track.ShouldWrite())
{
realNumberOfMhips++;
}
}

// MHYP - Header //
writer.Write(_identifier);
writer.Write(_headerSize);
writer.Write(_sectionSize);
writer.Write(_dataObjects.Count);
writer.Write(realNumberOfMhips);
writer.Write(_masterFlag);
writer.Write(_unknownBytes);
writer.Write(_unknown1);
writer.Write(_playlistId);
writer.Write(_unknown2);
writer.Write(_unknown3);
writer.Write(_podcastFlag);
writer.Write(_unknown4);

// this byte[] contains more playlist properties (stored as BitField64)
// see: http://www.ipodlinux.org/wiki/ITunesDB#mhyp_.28130_bytes.29
// and http://git.gnome.org/browse/libgpod/tree/src/itdb.h (at line 1354)
writer.Write(_unusedHeader);

// Mhods /////////////////////////////////////////////////////////////////
for (int i = 0; i < _dataObjects.Count; i++)
{
_dataObjects[i].Write(writer);
}

// PlaylistItems /////////////////////////////////////////////////////////
for (int i = 0; i < _playlistItems.Count; i++)
{
// don't write playlistitems that are marked for deletion
// (currently that only happens with tracks marked as deleted)
if (_playlistItems[i].Track == null || _playlistItems[i].Track.ShouldWrite()) {
_playlistItems[i].Write(writer);
}
}

// Cleared only after the whole record has been written.
_isDirty = false;
}
#endregion

#region Properties generated from Hashtable
/// <summary>
/// Gets the size of the header, which slightly differs for every playlist
/// </summary>
internal override int ComputeSize()
{
int size = _headerSize;

for (int i = 0; i < _dataObjects.Count; i++)
{
size += _dataObjects[i].ComputeSize();
}

for (int i = 0; i < _playlistItems.Count; i++)
{
// don't sizeof list items that are marked for deletion
// (which currently only happens with tracks marked as deleted)
if (_playlistItems[i].Track == null || _playlistItems[i].Track.ShouldWrite()) {
size += _playlistItems[i].ComputeSize();
}
}

return size;
}

/// <summary>
/// The global property for playlist name, since this is the most used prop.
/// Get or sets the playlist name.
/// </summary>
/// <exception cref="OperationNotAllowedException">Thrown when using setter and renaming a podcast playlist</exception>
/// <exception cref="OperationNotAllowedException">Thrown when using setter and setting the value to an empty value</exception>
public string Name
{
get
{
// The title is the string record of type 1. Without one, master and ordinary lists fall back to
// different default names.
DataElement mhod = FindStringMhod(1);
if (mhod != null)
{
return mhod.Data;
}

if (IsMaster)
{
return cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529(254516);
}
else
{
return cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529(205192);
}
}
set
{
if (IsPodcastPlaylist) {
throw new SharePodLib.Exceptions.OperationNotAllowedException(cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529(254528));
}
else if (String.IsNullOrEmpty(value)) {
throw new SharePodLib.Exceptions.OperationNotAllowedException(cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529(254604));
}

// there is only one playlist title entry (type 1) so we can look it up by
// type rather than by ID
DataElement mhod = FindStringMhod(1);
if (mhod != null)
{
// modify the current string to the new value
mhod.Data = value;
}
else
{
// add the new valued as a new mhod, as no old mhod layout was found
mhod = new DataElement(1);
mhod.Data = value;
mhod.SetStringEncoding(1);
_dataObjects.Add(mhod);
}

// A playlist still pending Add keeps that state, so a rename does not turn it into a modification.
if (Operation != OperationType.Add)
{
Operation = OperationType.Mod;
}

_isDirty = true;
}
}

/// <summary>
/// Playlist is the master playlist
/// </summary>
public bool IsMaster
{
get { return _masterFlag == 1; }
set
{
if (value)
{
_masterFlag = 1;
}
else
{
_masterFlag = 0;
}
}
}

/// <summary>
/// Playlist is from source remote
/// </summary>
public bool Is_Src_Remote
{
set
{
_isSourceRemote = value;
}
}

/// <summary>
/// Wether or not the playlist is hidden in iPod's menu. This value can only be set once
/// </summary>
public bool IsHide
{
set
{
_unusedHeader[28] = value == true ? (byte)1 : (byte)0;
}
}

/// <summary>
/// The playlist Kind, some playlist are special
/// </summary>
public DistinguishedKind Kind
{
set
{
_unusedHeader[34] = (byte)value;
}
}

/// <summary>
/// A podcast playlist
/// </summary>
public bool IsPodcastPlaylist
{
get { return _podcastFlag == 1; }
set
{
if (value)
{
_podcastFlag = 1;
}
else
{
_podcastFlag = 0;
}
}
}
#endregion

#region Other properties

/// <summary>
/// Gets a track at a given position
/// </summary>
/// <param name="index">A number between 0 and TrackCount - 1</param>
public Track this[int index]
{
// Returns null when the item has no resolved track.
get { return _playlistItems[index].Track; }
}

/// <summary>
/// PlaylistItem at the given position
/// </summary>
/// <param name="index">A number between 0 and TrackCount - 1</param>
internal PlaylistItem GetPlaylistItem(int index)
{
return _playlistItems[index];
}

/// <summary>
/// Gets/sets the id of the playlist. Consider this read-only property, as you
/// shouldn't change one, and there's no use for it anyway.
/// </summary>
public long Id
{
get { return _playlistId; }
set { _playlistId = value; }
}
#endregion

#region Tracklist functions

/// <exclude />
internal void ResolveTracks(IPod iPod)
{
_iPod = iPod;

for (int i = 0; i < _playlistItems.Count; i++)
{
this._playlistItems[i].ResolveTrack(iPod);

// Null tracks and tracks already in the bound list are skipped, so the bound list holds each track
// once.
if (_playlistItems[i].Track != null && !_boundTracks.Contains(_playlistItems[i].Track)) {
_boundTracks.Add(_playlistItems[i].Track);
}
}
}

/// <exclude />
internal void UpdateTotals()
{
long byteCount = 0;
long totalLength = 0;

foreach (Track track in Tracks)
{
if (track == null)
{
continue;
}
byteCount += track.FileSize.ByteCount;
totalLength += track.Length.Seconds;
}

this._totalTime = Helpers.GetTimeString(totalLength);
this._totalSize = Helpers.GetFileSizeString(byteCount, 0);
}

/// <exclude />
private DataElement FindStringMhod(int kind)
{
for (int i = 0; i < _dataObjects.Count; i++)
{
if (_dataObjects[i] is DataElement && _dataObjects[i].GetElementKind() == kind)
{
return (DataElement)_dataObjects[i];
}
}

return null;
}

/// <exclude />
internal int GetPlaylistItemCount()
{
return _playlistItems.Count;
}

public IEnumerable<Track> Tracks
{
get
{
foreach (PlaylistItem item in _playlistItems)
{
yield return item.Track;
}
yield break;
}
}

internal IEnumerable<PlaylistItem> GetPlaylistItems()
{
foreach(PlaylistItem item in _playlistItems)
{
yield return item;
}
}

public bool ContainsTrack (Track track) {
foreach (Track _track in Tracks) {
// This compares references, not Equals.
if ((object)_track == (object)track) {
return true;
}
}
return false;
}

internal void AddPlaylistItem(PlaylistItem _playlistItem, int position)
{
if (position < 0)
{
// Same numbering as Add: Count + 1 on append, the raw index on insert.
_playlistItem.PlaylistPosition = _playlistItems.Count + 1;
_playlistItems.Add(_playlistItem);
}
else
{
_playlistItem.PlaylistPosition = position;
_playlistItems.Insert(position, _playlistItem);
}

if (Operation == OperationType.Null)
{
Operation = OperationType.Mod;
}
}

/// <summary>
/// Adds a track to the end of the playlist.
/// </summary>
/// <param name="track">Track to add</param>
/// <exception cref="BrokenException">Thrown when the library is broken</exception>
/// <exception cref="OperationNotAllowedException">Thrown when a track is added to a sorted playlist</exception>
/// <exception cref="OperationNotAllowedException">Thrown when adding the track to the mastercopy playlist</exception>
/// <exception cref="OperationNotAllowedException">Thrown when attempting to modify a mastercopy playlist</exception>
public void AddTrack(Track track)
{
_iPod.AssertIsWritable();
Add(track, -1, false);
}

internal virtual void Add(Track track, int position, bool skipChecks)
{
if (!skipChecks)
{
AssertTracksCanChange();
}

// Checks run before this test, so a protected list throws even for a track it already holds. A
// duplicate is otherwise ignored.
if (ContainsTrack(track))
{
return;
}

PlaylistItem playlistItem = new PlaylistItem();
playlistItem.Track = track;

// Tracks in a podcast list are flagged as podcasts and remember their playback position.
if (IsPodcastPlaylist)
{
track.RememberPlaybackPosition = true;
track.PodcastFlag = true;
}

// Change events are raised only for this one change and are switched off again afterwards.
_boundTracks.RaiseListChangedEvents = true;

if (position < 0)
{
// Appended items get a 1-based position: with 3 items the new one gets 4. An insert stores the
// index itself, and no other item is renumbered.
playlistItem.PlaylistPosition = _playlistItems.Count + 1;
_playlistItems.Add(playlistItem);
_boundTracks.Add(track);
}
else
{
playlistItem.PlaylistPosition = position;
_playlistItems.Insert(position, playlistItem);
_boundTracks.Insert(position, track);
}

_boundTracks.RaiseListChangedEvents = false;

UpdateTotals();
_isDirty = true;

if (Operation == OperationType.Null)
{
Operation = OperationType.Mod;
}
}

internal void RemoveTrack(Track _track, bool skipChecks)
{
if (!skipChecks)
{
AssertTracksCanChange();
}

foreach (PlaylistItem playlistItem in _playlistItems)
{
// Only the first matching item is removed. The break is needed because removing from a List inside
// its foreach throws on the next step.
if ((object)playlistItem.Track == (object)_track)
{
_playlistItems.Remove(playlistItem);
break;
}
}

_boundTracks.RaiseListChangedEvents = true;
_boundTracks.Remove(_track);
_boundTracks.RaiseListChangedEvents = false;

UpdateTotals();
_isDirty = true;

if (Operation == OperationType.Null)
{
Operation = OperationType.Mod;
}
}

internal void RemovePlaylistItem(PlaylistItem _playlistItem)
{
_playlistItems.Remove(_playlistItem);

if (Operation == OperationType.Null)
{
Operation = OperationType.Mod;
}
}

/// <exclude />
internal void AssertTracksCanChange()
{
// The sort check comes first, so a sorted master list reports the sort reason.
if (_hasSortMhod)
{
throw new SharePodLib.Exceptions.OperationNotAllowedException(cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529(254750));
}
else if (_masterFlag == 1)
{
throw new SharePodLib.Exceptions.OperationNotAllowedException(cbpg0kWoWsqTC7ElVkJ.jYWIqoWZxFPvVqRKML6.aQFpr6X529(254840));
}
}

/// <exclude />
internal void PrepareForSave()
{
if (IsMaster)
{
// remove all sortorder mhods (type 52..53)
for (int i = _dataObjects.Count - 1; i >= 0; i--)
{
if (_dataObjects[i].GetElementKind() == 52 || _dataObjects[i].GetElementKind() == 53)
{
_dataObjects.RemoveAt(i);
}
}

// The loop runs over a copy, so changes to the bound track list during the loop cannot break the
// enumeration.
List<Track> allTracks = new List<Track>(_iPod.Tracks.BindingList);
foreach (Track track in allTracks)
{
track.UpdateTrackCache();
}
}
}
#endregion
}
}
