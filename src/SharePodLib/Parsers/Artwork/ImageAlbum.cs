/*
 * Parses and writes one mhba album record. It has a 31-byte fixed header, then mhodCount string
 * records built by ElementFactory, then albumItemCount mhia items. Write emits them in the same
 * order, with counts taken from the lists. After all images are read, ConvertIdToImage resolves
 * each item's image id against an ImageList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SharePodLib.Parsers.iTunesDB;
using BaseRecords;

namespace SharePodLib.Parsers.Artwork
{
    public class ImageAlbum : BaseDatabaseElement
    {
        private int unkn1 = 0;
        private int unkn2 = 0;
        private short unkn3 = 0;
        private bool isCompilation = false;

        private List<BaseRecord> stringMhods = new List<BaseRecord>();
        private List<ImageAlbumItem> albumItems = new List<ImageAlbumItem>();

        internal ImageAlbum()
        {
            // 31 is seven 4-byte fields, one 2-byte field and the 1-byte compilation flag.
            _requiredHeaderSize = 31;
        }

        internal override void Read(IPod iPod, BinaryReader reader)
        {
            base.Read(iPod, reader);

            int posStart = (int)reader.BaseStream.Position;

            _identifier = reader.ReadChars(4);
            _headerSize = reader.ReadInt32();
            ValidateHeader("mhba");
            _sectionSize = reader.ReadInt32();

            int mhodCount = reader.ReadInt32();
            int albumItemCount = reader.ReadInt32();
            unkn1 = reader.ReadInt32();
            unkn2 = reader.ReadInt32();
            unkn3 = reader.ReadInt16();
            // Only a byte value of 1 counts as a compilation; any other value reads as false.
            isCompilation = reader.ReadByte() == 1;

            ReadToHeaderEnd(reader);

            for (int i = 0; i < mhodCount; i++)
            {
                stringMhods.Add(ElementFactories.ElementFactory.Create(iPod, reader));
            }

            for (int i = 0; i < albumItemCount; i++)
            {
                ImageAlbumItem item = new ImageAlbumItem();
                item.Read(iPod, reader);
                albumItems.Add(item);
            }
        }

        internal override void Write(BinaryWriter writer)
        {
            _sectionSize = ComputeSize();

            writer.Write(_identifier);
            writer.Write(_headerSize);
            writer.Write(_sectionSize);

            writer.Write(stringMhods.Count);
            writer.Write(albumItems.Count);

            writer.Write(unkn1);
            writer.Write(unkn2);
            writer.Write(unkn3);

            // Writes 1 for a compilation and 6 otherwise, so a non-compilation album read with any
            // other byte value is written back as 6.
            writer.Write(isCompilation ? (byte)0x01 : (byte)0x06);

            writer.Write(_unusedHeader);

            for (int i = 0; i < stringMhods.Count; i++)
            {
                stringMhods[i].Write(writer);
            }

            for (int i = 0; i < albumItems.Count; i++)
            {
                albumItems[i].Write(writer);
            }
        }

        internal override int ComputeSize()
        {
            // Header plus every string record and item, matching what Write emits.
            int size = _headerSize;

            foreach (BaseRecord mhod in stringMhods)
            {
                size += mhod.ComputeSize();
            }
            foreach (ImageAlbumItem item in albumItems)
            {
                size += item.ComputeSize();
            }

            return size;
        }

        internal void ConvertIdToImage(ImageList imageList)
        {
            foreach (ImageAlbumItem item in albumItems)
            {
                // Find returns null when no image has the id, so the item's image then becomes
                // null.
                IPodImage img = imageList.GetImageForIrivaId(item.GetIrivaId());
                item.SetImage(img);
            }
        }
    }
}
