/*
 * Represents one mhii image record in the artwork database. Read parses the 64 known header bytes
 * and then the child records, Write and ComputeSize serialize the record back, and Create builds a
 * new one from an image file for a track. Every child record goes into unknownMhods, which Write
 * and ComputeSize emit and count. Children of kind 2 are also held in rawImages as
 * ArtworkItemHeader, so Formats, IsPhoto and SetFullSizeImage can reach their image formats.
 * Conversion failures in Create and SetFullSizeImage are caught and printed to the console rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharePodLib.Parsers.iTunesDB;
using ArtworkRecords;
using BaseRecords;
using System.Drawing;
using quameVik.CoreFoundation;

namespace SharePodLib.Parsers.Artwork
{
    public class IPodImage : BaseDatabaseElement
    {
        /// <summary>
        /// The children that carry image formats; each entry is also in unknownMhods, so removing
        /// it from here alone does not stop it being written.
        /// </summary>
        private List<ArtworkItemHeader> rawImages;
        /// <summary>
        /// All child records in file order; their count is the child count Write emits, and their
        /// sizes feed ComputeSize.
        /// </summary>
        private List<BaseRecord> unknownMhods = new List<BaseRecord>();

        private uint id; // the mhii->id
        private long dbDomain = 0;

        private DateTime lastModified = DateTime.Now;
        private DateTime lastImported = DateTime.Now;

        private uint unkn1;
        private uint artworkSize;
        private uint unkn3;
        private uint unkn4;
        private uint unkn5;
        private uint albumDbId = 0;
        /// <summary>
        /// Read from the header and written back unchanged; ImageList.GetImageForDbId skips an
        /// image whose count is 0.
        /// </summary>
        private uint references;

        internal IPodImage()
        {
            // 64 is the sum of the fixed fields Read takes: four 4-byte header fields, the 4-byte
            // id, the 8-byte dbDomain and nine 4-byte values.
            _requiredHeaderSize = 64;
            rawImages = new List<ArtworkItemHeader>();
        }

        internal uint GetReferences()
        {
            return references;
        }

        internal void SetReferences(uint value)
        {
            references = value;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);

            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhii");

            _sectionSize = reader.ReadInt32();
            // Number of child records that follow the header; the loop below reads exactly this
            // many.
            int childCount = reader.ReadInt32();
            
            id = reader.ReadUInt32();
            dbDomain = reader.ReadInt64();

            unkn1 = reader.ReadUInt32();
            artworkSize = reader.ReadUInt32();
            unkn3 = reader.ReadUInt32();
            // Dates are stored as 32-bit timestamps and converted through Helpers, and Write
            // converts them back the same way.
            lastModified = Helpers.GetDateTimeFromTimeStamp(reader.ReadUInt32());
            lastImported = Helpers.GetDateTimeFromTimeStamp(reader.ReadUInt32());
            albumDbId = reader.ReadUInt32();
            unkn4 = reader.ReadUInt32();
            SetReferences(reader.ReadUInt32());
            unkn5 = reader.ReadUInt32();

            ReadToHeaderEnd(reader);

            for (int i = 0; i < childCount; i++)
            {
                // Each child is first read as a generic record to learn its kind, then read again
                // into the matching type.
                BaseRecord mhod = new BaseRecord();
                mhod.Read(iPod, reader);

                BaseRecord finalM = null;
                if (mhod.GetElementKind() == 2)
                {
                    finalM = new ArtworkItemHeader();
                    rawImages.Add((ArtworkItemHeader)finalM);
                }
                else if (mhod.GetElementKind() == 6)
                {
                    finalM = new BaseRecords.RawRecord();
                }
                else
                {
                    // Any other type is kept as a raw record and still written back, so the child
                    // count is preserved.
                    finalM = new BaseRecords.RawRecord();
                }

                // The typed record is seeded from the generic one, then reads on from the current
                // stream position.
                finalM.CopyFrom(mhod);
                
                // then read the complete data into.
                finalM.Read(iPod, reader);

                unknownMhods.Add(finalM);
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            // The section size is recomputed from the children before writing, so it stays correct
            // after Create adds children.
            _sectionSize = ComputeSize();

            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(_sectionSize);

            writer.Write(unknownMhods.Count);
            writer.Write(id);
            writer.Write(dbDomain);

            writer.Write(unkn1);
            writer.Write(artworkSize);
            writer.Write(unkn3);
            writer.Write(Helpers.GetTimeStampFromDate(lastModified));
            writer.Write(Helpers.GetTimeStampFromDate(lastImported));
            writer.Write(albumDbId);
            writer.Write(unkn4);
            writer.Write(GetReferences());
            writer.Write(unkn5);

            // Bytes between the fixed fields and _headerSize, so the header is written at its full
            // size.
            writer.Write(_unusedHeader);

            for (int i = 0; i < unknownMhods.Count; i++)
            {
                unknownMhods[i].Write(writer);
            }
        }

        internal override int ComputeSize()
        {
            // Header plus each child's size; for example, a 152-byte header with children of 24
            // and 100 bytes gives 276.
            int size = _headerSize;
            for (int i = 0; i < unknownMhods.Count; i++)
            {
                size += unknownMhods[i].ComputeSize();
            }

            return size;
        }

        public uint Id
        {
            get { return id; }
        }

        /// <summary>
        /// The track database id the image was read with or created for.
        /// </summary>
        internal long GetDbId()
        {
            return dbDomain;
        }

        public IEnumerable<IPodImageFormat> Formats
        {
            get
            {
                foreach (ArtworkItemHeader mhod in rawImages)
                {
                    yield return mhod.GetImageFormat();
                }
            }
        }

        /// <summary>
        /// Setting writes through to each current image format; there is no getter.
        /// </summary>
        internal bool IsPhoto
        {
            set
            {
                foreach (ArtworkItemHeader mhod in rawImages)
                {
                    mhod.GetImageFormat().IsPhoto = value;
                }
            }
        }

        internal void Create(IPod iPod, Track t, string file)
        {
            try
            {
                _iPod = iPod;
                _identifier = "mhii".ToCharArray();
                _headerSize = 152;
            
                // A fresh id comes from the device's UniqueDB; album items and tracks resolve
                // images by this id.
                id = _iPod.UniqueDB.GetNextIrivaId();
                dbDomain = t.DBId;
                // 152 - 64 = 88 bytes fill the header after the fixed fields.
                _unusedHeader = new byte[_headerSize - _requiredHeaderSize];

                // A new image starts with one reference, so GetImageForDbId can find it.
                SetReferences(1);
                unkn5 = 1;
                
                // Image data is only generated when VersionNumber is below 500; otherwise the
                // image is created with no children.
                if (_iPod.FileSystem.VersionNumber < 500)
                {
                    Image fullImage = Common.ImageFromFile(file);

                    // create ever accepted format
                    foreach (SupportedArtworkFormat sf in _iPod.DeviceInfo.ArtworkFormats)
                    {
                        // A format applies when it is marked Both or matches the track kind: video
                        // tracks take Vedio formats, and other tracks take Audio.
                        if (sf.FormatType == FormatType.Both ||
                            (t.IsVideo && sf.FormatType == FormatType.Vedio ||
                            !t.IsVideo && sf.FormatType == FormatType.Audio))
                        {
                            ArtworkItemHeader raw = new ArtworkItemHeader();
                            Bitmap newImg = ArtworkHelper.GenerateImage(fullImage, sf);
                            byte[] rawData = ArtworkHelper.GetByteData(newImg, sf);
                            // Each scaled bitmap is disposed once its bytes are taken; the source
                            // image is disposed after the loop.
                            newImg.Dispose();
                            raw.SetImage(_iPod, sf, rawData, string.Empty, false);
                            rawImages.Add(raw);
                            // Added to both lists, so it is written as a child and also visible
                            // through Formats.
                            unknownMhods.Add(raw);
                        }
                    }
                    fullImage.Dispose();
                }
            }
            catch (Exception e)
            {
                // On failure the image keeps whatever children were built before the exception,
                // and the error is only printed.
                Console.WriteLine("Cannot convert cover: " + e.Message);
            }
        }

        internal void SetFullSizeImage(string file)
        {
            try
            {
                // Same version gate as Create: at 500 or above nothing is regenerated.
                if (_iPod.FileSystem.VersionNumber >= 500)
                {
                    return;
                }

                Image img = Common.ImageFromFile(file);

                foreach (ArtworkItemHeader mhod in rawImages)
                {
                    // Looks up the device format with the same FormatId; images in formats the
                    // device does not list are skipped here and removed below.
                    SupportedArtworkFormat format = 
                        _iPod.DeviceInfo.ArtworkFormats.Find(delegate(SupportedArtworkFormat a)
                            {
                                return a.FormatId == mhod.GetImageFormat().FormatId;
                            });

                    if (format == null)
                        continue;

                    // Full-resolution formats keep their existing data.
                    if (mhod.GetImageFormat().IsFullResolution)
                        continue;

                    Bitmap newImg = ArtworkHelper.GenerateImage(img, format);
                    byte[] rawData = ArtworkHelper.GetByteData(newImg, format);
                    newImg.Dispose();

                    mhod.GetImageFormat().SetImageData(rawData);
                }
                img.Dispose();

                // Removes unsupported formats from rawImages only; they stay in unknownMhods and
                // are still written by Write.
                rawImages.RemoveAll(
                    delegate(ArtworkItemHeader a)
                    {
                        SupportedArtworkFormat format =
                            _iPod.DeviceInfo.ArtworkFormats.Find(delegate(SupportedArtworkFormat b)
                            {
                                return b.FormatId == a.GetImageFormat().FormatId;
                            });

                        return format == null;
                    });

            }
            catch (Exception e)
            {
                Console.WriteLine("No album cover found, skipping: " + e.Message);
            }
        }
    }
}
