using ResourceText;
using SharePodLib;
using SharePodLib.Parsers.Artwork;
using System.IO;
using BaseRecords;

namespace ArtworkRecords {
  internal class ArtworkItemHeader : BaseRecord {
    private IPodImageFormat _imageFormat;

    internal ArtworkItemHeader() : base() {
      _requiredHeaderSize = 16;
      _headerSize = 24;
      _identifier = ResourceStrings.IM3P3PQFHY(2556).ToCharArray();
      ElementKind = 2;
      _imageFormat = new IPodImageFormat(false);
    }

    internal override void Read(IPod iPod, BinaryReader reader) {
      _imageFormat.Read(iPod, reader);
    }

    /// <summary>
    /// Base header bytes are written before the image format.
    /// </summary>
    internal override void Write(BinaryWriter writer) {
      base.Write(writer);
      _imageFormat.Write(writer);
    }

    internal override int ComputeSize() {
      return _headerSize + _imageFormat.ComputeSize();
    }

    internal IPodImageFormat GetImageFormat() {
      return _imageFormat;
    }

    internal void SetImage(IPod iPod, SupportedArtworkFormat format, byte[] imageData, string imagePath, bool isFullResolution) {
      _iPod = iPod;
      // Padding is 24 - 16 = 8 zero bytes, the header part beyond its required size.
      _unusedHeader = new byte[this._headerSize - this._requiredHeaderSize];
      // This replaces the constructor's format object, which was built with false, so
      // isFullResolution sets this argument anew.
      _imageFormat = new IPodImageFormat(isFullResolution);
      _imageFormat.SetImage(_iPod, format, imageData, imagePath);
    }
  }
}
