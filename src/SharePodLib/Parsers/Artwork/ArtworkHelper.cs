/*
 * Turns pictures into the thumbnail bytes an iOS device's artwork and photo databases use, and
 * turns such bytes back into images for display. On the write side, GenerateImage has
 * CreateiPhoneThumbnail straighten and fit a source image to a format's Apple size, and
 * ChangeImageSize then places it on the format's create size; GetByteData turns the result into
 * JPEG or packed 16-bit pixels. CreateImageMthmb appends QuickLook renders, made on the main
 * thread through GetByteDataNew, to a per-photo file on the device and ends it with a big-endian
 * header written by WriteInt and WriteString. CreateNSImage reads raw 16-bit data back into an
 * NSImage. It uses the padding values that CreateiPhoneThumbnail last stored on the same
 * SupportedArtworkFormat object, so the two share state through that object.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Linq;

using System.Drawing.Imaging;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using System.Runtime.InteropServices;
using quameVik.Device;
using System.IO;
using SharePodLib.Parsers.iTunesDB;

using Microsoft.Win32.SafeHandles;
using iPodDB.Properties;
using SharePodLib.Parsers;
using quameVik.CoreFoundation;

using MonoMac;
using MonoMac.ObjCRuntime;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.CoreGraphics;
using MonoMac.QuickLook;

namespace SharePodLib.Parsers.Artwork
{
    /// <summary>
    /// Static helpers with no instance state. The shared pieces are the main-thread invoker, the
    /// drawing lock and the Temp padding fields written on the SupportedArtworkFormat objects
    /// passed in.
    /// </summary>
    public class ArtworkHelper
    {
		/// <summary>
		/// Any NSObject will do here. GetByteDataNew uses it to reach InvokeOnMainThread when it is
		/// called from a worker thread.
		/// </summary>
		public static NSObject _invoker = new NSObject ();
		/// <summary>
		/// Serialises CreateImageFromBuffer, so that only one thread swaps a buffer and draws it
		/// through CoreGraphics at a time.
		/// </summary>
		private static object _imageLock = new object ();
		public static System.Drawing.Bitmap GenerateImage(System.Drawing.Image originalImage, SupportedArtworkFormat format)
        {
            // Passing -1 as the duration means CreateiPhoneThumbnail draws no video banner, since
            // that needs a positive duration.
            return GenerateImage(originalImage, format, -1);
        }

		public static System.Drawing.Bitmap GenerateImage(System.Drawing.Image originalImage, SupportedArtworkFormat format, double duration)
        {
            try
            {
                // Produces an image at the format's Apple size, cropped square or letterboxed. It
                // also sets the format's TempHorizontalPadding and TempVerticalPadding as a side
                // effect.
                System.Drawing.Image thumbnail = CreateiPhoneThumbnail(originalImage, format, duration);
                // Only formats whose stored size differs from the visible size get the second
                // pass, which places the picture at the format's fixed padding on a white canvas.
                if (format.AppleWidth != format.CreateWidth || format.AppleHeight != format.CreateHeight)
                {
                    System.Drawing.Image fixedImage = ChangeImageSize(thumbnail, format);
                    // The intermediate bitmap is released here because the padded copy replaces
                    // it.
                    thumbnail.Dispose();
                    thumbnail = fixedImage;
                }
				// Both producers build a Bitmap, so the cast holds. A null from either step yields
				// null, either directly or through the exception path below.
				return (System.Drawing.Bitmap)thumbnail;
            }
            catch (Exception exc)
            {
                Console.WriteLine("generateThemb error" + exc.Message);
                return null;
            }
        }

		/// <summary>
		/// Callers pass the Bitmap from GenerateImage. The format id selects the encoding: JPEG
		/// bytes for three ids, and raw 16-bit rows for every other id.
		/// </summary>
		public static byte[] GetByteData(System.Drawing.Bitmap bmp, SupportedArtworkFormat format)
        {
            byte[] buffer = null;
            if (format.FormatId == 3013 || format.FormatId== 3019 || format.FormatId == 3021)
            {
                MemoryStream ms = new MemoryStream();
                // The JPEG case has no fixed length. The buffer is whatever the encoder writes for
                // this bitmap.
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                buffer = ms.ToArray();
                ms.Close();
            }
            else
            {
                // libgdiplus neither draws into nor locks a 16-bit bitmap: the thumbnail is drawn in
                // 32 bits and its pixels packed here into the format's 16-bit RGB 5-5-5 (little-endian).
                BitmapData bmd =  bmp.LockBits(
                new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                // Copies row by row using bmd.Stride, so any padding GDI+ adds to the 32-bit rows
                // is skipped and argb holds exactly Width*Height pixels.
                int[] argb = new int[bmp.Width * bmp.Height];
                for (int y = 0; y < bmp.Height; y++)
                    Marshal.Copy(bmd.Scan0 + y * bmd.Stride, argb, y * bmp.Width, bmp.Width);
                bmp.UnlockBits(bmd);
                // Rows are padded to 4 bytes, as GDI+ pads them. The buffer keeps that padding.
                // Example: 75 pixels at 16 bpp is 150 bytes, padded to 152.
                int stride = (bmp.Width * 2 + 3) & ~3;
                byte[] buf = new byte[stride * bmp.Height];
                for (int i = 0; i < argb.Length; i++)
                {
                    int c = argb[i];
                    // Keeps the top five bits of each 8-bit channel and drops alpha. Red bits
                    // 19-23 move to 10-14, green bits 11-15 to 5-9, and blue bits 3-7 to 0-4.
                    // Example: opaque pure red 0xFFFF0000 becomes 0x7C00. The masks discard the
                    // sign bits that the arithmetic shift brings in.
                    int rgb555 = ((c >> 9) & 0x7C00) | ((c >> 6) & 0x03E0) | ((c >> 3) & 0x001F);
                    // Row is i / Width and column is i % Width. Example: with Width 75 and stride
                    // 152, pixel 80 sits in row 1, column 5, at byte 152 + 10 = 162.
                    int at = (i / bmp.Width) * stride + (i % bmp.Width) * 2;
                    // Stored low byte first, so 0x7C00 is written as 00 7C. The padding bytes at
                    // the end of each row stay zero.
                    buf[at] = (byte)rgb555;
                    buf[at + 1] = (byte)(rgb555 >> 8);
                }
                buffer = buf;
                if (format.FormatId == 3001 || format.FormatId == 3002 || format.FormatId == 3003 || format.FormatId == 3101 || format.FormatId == 3102 || format.FormatId == 3103 )
                {
					// For these six ids the packed buffer goes through iThmbDB.derange_pixels with
					// the format's real width and height, and its result replaces the buffer.
					buffer=iThmbDB.derange_pixels(buffer, format.RealWidth, format.RealHeight);
                }
            }
            return buffer;

        }

        /// <summary>
        /// Returns false only when a copy attempt fails or the alternate path is missing. A path
        /// that does not exist on a device that is not jailbroken returns true without copying
        /// anything.
        /// </summary>
        public static bool DownloadFile(IPod _iPod, string strPathOnPhone, string strPathOnPC)
        {
            bool result = true;
            // The first attempt goes through the device's AFC connection, using the path exactly
            // as given.
            if (_iPod.FileSystem.Exists(_iPod.MobileAfcHandle, strPathOnPhone))
            {
                if (!_iPod.FileSystem.DownFromPhone(_iPod.MobileAfcHandle, strPathOnPhone, strPathOnPC))
                {
				   quameVik.CoreFoundation.Common.Log(strPathOnPhone + " to " + strPathOnPC);
                    // On failure, the same path is retried under /var/mobile/Media/ through the
                    // DownFromPhone overload that takes no AFC handle.
                    string strNewOne = "/var/mobile/Media/" + strPathOnPhone;
                    if (!_iPod.FileSystem.DownFromPhone(strNewOne, strPathOnPC))
                    {
					quameVik.CoreFoundation.Common.Log(strNewOne+" to " + strPathOnPC);
                        result = false;
                    }
                }
            }
            else if (_iPod.FileSystem.Jailbreaked)
            {
               // Only jailbroken devices get the media-root fallback when the given path does not
               // exist.
               quameVik.CoreFoundation.Common.Log (strPathOnPhone + "not Exists,try 2nd copy");
                string strNewOne = "/var/mobile/Media/" + strPathOnPhone;
                if (_iPod.FileSystem.Exists(strNewOne))
                {
                    if (!_iPod.FileSystem.DownFromPhone(strNewOne, strPathOnPC))
                    {
					quameVik.CoreFoundation.Common.Log(strNewOne+" to " + strPathOnPC);
                        result = false;
                    }
                }
                else
                {
				   quameVik.CoreFoundation.Common.Log(strNewOne + " not Exists");
                    result = false;
                }
            }
            return result;
        }

		/// <summary>
		/// Builds a displayable image from a 16-bit RGB 5-5-5 pixel buffer. The buffer is modified
		/// in place (its byte pairs are swapped), so the caller's array is changed and must not be
		/// reused as stored data.
		/// </summary>
		private static MonoMac.AppKit.NSImage CreateImageFromBuffer(byte[] buffer, int width, int height,SupportedArtworkFormat format)
        {
		
		MonoMac.AppKit.NSImage image=null;
			lock(_imageLock)
			{
				// Swaps each pair of bytes, turning the little-endian pixels written by
				// GetByteData into the opposite byte order for the CGImage below. The loop assumes
				// the buffer has an even length.
				for (int i = 0; i < buffer.Length; i += 2)
				{
					byte tmp = buffer[i];
					buffer[i] = buffer[i + 1];
					buffer[i + 1] = tmp;
				}

				// The row length in bytes comes from the block size divided by the stored height.
				// Example: a block of 11250 bytes at height 75 gives 150 bytes per row, that is 75
				// pixels of 2 bytes.
				int thumbWidth = format.IThmbBlockSize / format.CreateHeight;
				MonoMac.CoreGraphics.CGDataProvider provide = new MonoMac.CoreGraphics.CGDataProvider (buffer, 0, buffer.Length);
				
				// The image is 5 bits per component and 16 bits per pixel, with the unused high
				// bit skipped (NoneSkipFirst). It is read at the Apple size, so any extra width in
				// a stored row is ignored.
				MonoMac.CoreGraphics.CGImage imgref = new MonoMac.CoreGraphics.CGImage(format.AppleWidth, format.AppleHeight, 5, 16,  thumbWidth, CGColorSpace.CreateDeviceRGB() ,MonoMac.CoreGraphics.CGImageAlphaInfo.NoneSkipFirst, provide, null, true, MonoMac.CoreGraphics.CGColorRenderingIntent.Default);
				if (imgref != null) {
				MonoMac.CoreGraphics.CGBitmapContext context =null;
				    // Redraws into a bitmap context of the same 16-bit layout, with tightly packed
				    // rows of AppleWidth * 2 bytes, to get an image detached from the provider
				    // that is disposed below.
				    context = new MonoMac.CoreGraphics.CGBitmapContext (null, format.AppleWidth, format.AppleHeight, 5, format.AppleWidth * 2, CGColorSpace.CreateDeviceRGB(), MonoMac.CoreGraphics.CGImageAlphaInfo.NoneSkipFirst);
					if (context != null) {
						context.DrawImage (new RectangleF (0, 0, format.AppleWidth, format.AppleHeight), imgref);

						MonoMac.CoreGraphics.CGImage img= context.ToImage ();
						// The NSImage is sized in points equal to the Apple pixel size. If either
						// CoreGraphics object cannot be made, the method returns null.
						image=new MonoMac.AppKit.NSImage(img,new SizeF(format.AppleWidth, format.AppleHeight));
						
                     
                     context.Dispose ();
					}
				 
				  
				  	imgref.Dispose ();
				}
				
            
			provide.Dispose ();
			}
            return image;
        }
		
		
  
	 
		/// <summary>
		/// Errors are logged and the image built so far, or null, is returned, so callers must
		/// handle null.
		/// </summary>
		public static MonoMac.AppKit.NSImage CreateNSImage(byte[] buffer,SupportedArtworkFormat format,quameVik.Device.iPhoneDevice iphoneDevice)
		{
		MonoMac.AppKit.NSImage image=null;
			try
			{
				// The width and height passed here are not used by the callee, which reads every
				// size it needs from the format.
				image= CreateImageFromBuffer (buffer, format.CreateWidth, format.CreateHeight, format);
				
				 // The letterbox is cropped away only when the stored and visible sizes match and
				 // the format has no fixed padding. Otherwise the image keeps its full Apple size.
				 if (format.RealWidth == format.AppleWidth 
                        && format.RealHeight == format.AppleHeight
                        && format.HorizontalPadding== 0
						&& format.VerticalPadding==0)
                {
                    // These values come from the most recent CreateiPhoneThumbnail call on this
                    // same format object. They are zero for square thumbnails and for pictures
                    // that filled the frame.
                    if (format.TempHorizontalPadding != 0 || format.TempVerticalPadding != 0)
                    {
                        // The picture area is what is left after removing the padding on both
                        // sides. Example: a 120x160 frame with a vertical padding of 35 leaves a
                        // 120x90 picture.
                        SizeF size = new SizeF(format.AppleWidth - format.TempHorizontalPadding * 2, format.AppleHeight - format.TempVerticalPadding * 2);
                       
						MonoMac.AppKit.NSImage temp = new MonoMac.AppKit.NSImage(size);
                        temp.LockFocus ();
						// Copies the source rectangle offset by the padding onto the whole of the
						// smaller canvas. Drawing goes to temp because its focus is locked.
						image.Draw (new RectangleF(0, 0, size.Width, size.Height), new RectangleF( format.TempHorizontalPadding,format.TempVerticalPadding, size.Width, size.Height), MonoMac.AppKit.NSCompositingOperation.SourceOver,1.0f);
                        temp.UnlockFocus ();
						// The padded image is released and replaced by the cropped one.
						image.Dispose ();
					   image = temp;
                    }
                }
			
			}
			catch (Exception exception)
			{
			quameVik.CoreFoundation.Common.Log(exception, "CreateNSImage error");
			}
			
			return image;
		}
        /// <summary>
        /// A null input returns null.
        /// </summary>
        private static System.Drawing.Image ChangeImageSize(System.Drawing.Image aImage, SupportedArtworkFormat aType)
        {
            System.Drawing.Bitmap thumbnail = null;

            try
            {
                if (aImage != null)
                {
                    int horizontalPadding = aType.HorizontalPadding;
                    int verticalPadding = aType.VerticalPadding;
                    // The image is not scaled; it is copied 1:1 at the padding offset onto a white
                    // canvas (32 bits: GetByteData packs it into 555). A null input returns null.
                    thumbnail = new System.Drawing.Bitmap(aType.CreateWidth, aType.CreateHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    Graphics graphics = Graphics.FromImage(thumbnail);
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.Clear(Color.White);
                    // The source rectangle and destination rectangle have the same size, so
                    // nothing is resampled. Any part that reaches beyond CreateWidth or
                    // CreateHeight is clipped, and uncovered areas stay white.
                    graphics.DrawImage(aImage, new Rectangle(aType.HorizontalPadding, aType.VerticalPadding, aImage.Width, aImage.Height), new Rectangle(0, 0, aImage.Width, aImage.Height), GraphicsUnit.Pixel);
                 
                    graphics.Dispose();
                }
            }
            catch (Exception exception)
            {
                // Any drawing failure is reported as a null result, which GenerateImage then
                // passes on as null.
                thumbnail = null;
                Console.WriteLine("fix iphone image isize error" + exception.Message);
            }
            return thumbnail;
        }

		/// <summary>
		/// Returns a new bitmap at AppleWidth x AppleHeight, or null on any exception. Because it
		/// calls AdjustImage first, it may rotate the caller's source image in place.
		/// </summary>
		public static System.Drawing.Image CreateiPhoneThumbnail(System.Drawing.Image sourceImage, SupportedArtworkFormat format, double duration)
        {

            try
            {
                System.Drawing.Size size = new System.Drawing.Size(format.AppleWidth, format.AppleHeight);

                PixelFormat pixelFormat = format.PixelFormat;
                // Square formats at these four sizes are center-cropped on a white background. All
                // other formats are letterboxed on black.
                bool isSqureThumb = format.AppleWidth == format.AppleHeight && (format.AppleHeight == 55 || format.AppleHeight == 75 || format.AppleHeight == 110 || format.AppleHeight == 150);
                Color backgroundColor = isSqureThumb ? Color.White : Color.Black;

                //  Adjust the SourceImage if needed
                sourceImage = AdjustImage(sourceImage);

                // These are reset on every call, so a square thumbnail leaves zero padding for
                // CreateNSImage to crop.
                format.TempHorizontalPadding = 0;
                format.TempVerticalPadding = 0;

                Rectangle destRect = new Rectangle(0, 0, size.Width, size.Height);
                Rectangle srcRect = new Rectangle(0, 0, sourceImage.Width, sourceImage.Height);

                int newWidth = 0;
                int newHeight = 0;

                // Takes the largest centered square from the source and stretches it over the
                // whole frame. Example: a 400x300 source gives srcRect (50, 0, 300, 300).
                if (isSqureThumb)
                {
                    if (sourceImage.Width > sourceImage.Height)
                    {
                        newWidth = sourceImage.Height;
                        newHeight = sourceImage.Height;
                    }
                    else
                    {
                        newWidth = sourceImage.Width;
                        newHeight = sourceImage.Width;
                    }
                    srcRect = new Rectangle((sourceImage.Width - newWidth) / 2, (sourceImage.Height - newHeight) / 2, newWidth, newHeight);

                }
                else
                {
                    // Fits the whole source inside the frame. A source that is wider than the
                    // frame in proportion is fitted to the frame's width, otherwise to its height.
                    if ((float)sourceImage.Width / (float)sourceImage.Height > (float)size.Width / (float)size.Height)
                    {
                        newWidth = size.Width;
                        // Example: a 400x300 source in a 120x160 frame gives a ratio of 1.33,
                        // which is above 0.75, so newWidth is 120 and newHeight is 0.75 * 120 =
                        // 90.
                        newHeight = (int)(((float)sourceImage.Height / (float)sourceImage.Width) * newWidth);
                    }
                    else
                    {
                        newHeight = size.Height;
                        newWidth = (int)(((float)sourceImage.Width / (float)sourceImage.Height) * newHeight);

                    }

                    // Centers the scaled picture. In the example above this gives (0, 35, 120,
                    // 90), so the vertical padding becomes 35. Odd leftovers are rounded down by
                    // integer division.
                    destRect = new Rectangle((size.Width - newWidth) / 2, (size.Height - newHeight) / 2, newWidth, newHeight);

                    format.TempHorizontalPadding = destRect.Left;
                    format.TempVerticalPadding = destRect.Top;
                }

                System.Drawing.Bitmap newThumb = null;
                // Either branch yields a bitmap that GDI+ can draw into. The 16-bit packing for
                // the device is done later by GetByteData.
                if (pixelFormat != PixelFormat.DontCare)
                {
                    newThumb = new System.Drawing.Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
                }
                else
                {
                    newThumb = new System.Drawing.Bitmap(size.Width, size.Height);
                }

                Graphics graphics = Graphics.FromImage(newThumb);
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.Clear(backgroundColor);
                graphics.DrawImage(sourceImage, destRect, srcRect, GraphicsUnit.Pixel);

                // The video banner is drawn only for a positive duration and frames at least 75
                // pixels wide.
                if (duration != -1 && duration > 0
                    && newThumb.Width >= 75)
                {
                    System.Drawing.Image imageVideo = null;
					System.Drawing.Image imageVideoPlay = null;
                    int newWidthVideoPlay = 0;
                    int newHeightVideoPlay = 0;
                    Rectangle destRectVideoPlay = Rectangle.Empty;
                    Rectangle srcRectVideoPlay = Rectangle.Empty;
                    Rectangle textRectangle = Rectangle.Empty;

                    imageVideo = iPodDB.Properties.Resources.iVideo;
                    // The banner is scaled to the thumbnail's full width, and its height scales by
                    // the same factor.
                    newHeightVideoPlay = (int)((float)(imageVideo.Height * newThumb.Width) / (float)imageVideo.Width);

                    // Sits on the bottom edge of the picture area, above any vertical letterbox
                    // padding, and starts at the horizontal padding offset.
                    destRectVideoPlay = new Rectangle(format.TempHorizontalPadding, newThumb.Height - format.TempVerticalPadding - newHeightVideoPlay, newThumb.Width, newHeightVideoPlay);
                    srcRectVideoPlay = new Rectangle(0, 0, imageVideo.Width, imageVideo.Height);
                    graphics.DrawImage(imageVideo, destRectVideoPlay, srcRectVideoPlay, GraphicsUnit.Pixel);
                    textRectangle = destRectVideoPlay;

                    imageVideoPlay = iPodDB.Properties.Resources.iVideoPlay;
                    // The play icon is scaled by the same width factor as the banner, thumb width
                    // over banner width, so the two stay in proportion.
                    newWidthVideoPlay = (int)((float)(imageVideoPlay.Width * newThumb.Width) / (float)imageVideo.Width);
                    newHeightVideoPlay = (int)((float)(imageVideoPlay.Height * newThumb.Width) / (float)imageVideo.Width);
                    // Indented from the banner's left edge by half the icon's height and
                    // vertically centered within the banner.
                    destRectVideoPlay = new Rectangle(destRectVideoPlay.Left + newHeightVideoPlay / 2, destRectVideoPlay.Top + (destRectVideoPlay.Height - newHeightVideoPlay) / 2, newWidthVideoPlay, newHeightVideoPlay);

                    srcRectVideoPlay = new Rectangle(0, 0, imageVideoPlay.Width, imageVideoPlay.Height);
                    graphics.DrawImage(imageVideoPlay, destRectVideoPlay, srcRectVideoPlay, GraphicsUnit.Pixel);

                    Font font = null;
                    try
                    {
                        // The font size also scales with the thumbnail width. If that font cannot
                        // be created, a smaller fallback size is used.
                        font = new Font("Tahoma", (float)(16 * newThumb.Width) / (float)imageVideo.Width, FontStyle.Bold);
                    }
                    catch
                    {
                        font = new Font("Microsoft San Serif", (float)(8 * newThumb.Width) / (float)imageVideo.Width, FontStyle.Bold);
                    }
                    // The duration is truncated to an int and drawn in white, right-aligned and
                    // vertically centered over the whole banner rectangle.
                    TextRenderer.DrawText(graphics, quameVik.CoreFoundation.Utility.FormatDuration((int)duration), font, textRectangle, Color.White, Color.Transparent, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                }

                // Only square frames of width 75 or 150 get a faint one-pixel border.
                if (format.AppleWidth == 75 || format.AppleWidth == 150)
                {
                    if (format.AppleWidth == format.AppleHeight)
                    {
                        Pen pen = new Pen(Color.FromArgb(45, 0, 0, 0));
                        // Width - 1 and Height - 1 keep the outline inside the bitmap, because
                        // DrawRectangle also paints the right and bottom edges.
                        graphics.DrawRectangle(pen, new Rectangle(0, 0, newThumb.Width - 1, newThumb.Height - 1));
                        pen.Dispose();
                    }
                }

                graphics.Dispose();

                return newThumb;
            }
            catch (Exception exception)
            {
                Console.WriteLine("generateThemb error" + exception.Message);
            }
            return null;
        }

        /// <summary>
        /// Rotates or flips the image in place to match its stored orientation code and returns the
        /// same object. It returns a null input unchanged and returns null if an exception occurs.
        /// </summary>
        public static System.Drawing.Image AdjustImage(System.Drawing.Image img)
        {
            try
            {
                PropertyItem propItem = null;
                if (img != null)
                {
                    foreach (PropertyItem prop in img.PropertyItems)
                    {
                        // Looks for the property whose id is 0x112; the switch below reads its
                        // value as an orientation code from 1 to 8.
                        if (prop.Id == 0x112)
                        {
                            propItem = prop;
                            break;
                        }
                    }
                }
                if (propItem != null)
                {
                    // The first two bytes are read as a little-endian 16-bit value. Any code
                    // outside 1 to 8 falls through the switch and leaves the image unchanged.
                    int itorientation = BitConverter.ToInt16(propItem.Value, 0);

                    switch (itorientation)
                    {
                        case 1: // landscape,do nothing 

                            break;

                        case 2: // flipped landscape

                            img.RotateFlip(RotateFlipType.RotateNoneFlipX);
                            // Only the low byte is rewritten. For codes 1 to 8 the high byte is
                            // zero, so the stored value becomes 1, and a second call does nothing.
                            propItem.Value[0] = 1;
                            img.SetPropertyItem(propItem);
                            break;

                        case 3: // upside down

                            img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                            propItem.Value[0] = 1;
                            img.SetPropertyItem(propItem);
                            break;

                        case 4: // flipped upside down

                            img.RotateFlip(RotateFlipType.Rotate180FlipX);
                            propItem.Value[0] = 1;
                            img.SetPropertyItem(propItem);
                            break;

                        case 5: // rotated 90 left flipped

                            img.RotateFlip(RotateFlipType.Rotate270FlipX);
                            propItem.Value[0] = 1;
                            img.SetPropertyItem(propItem);
                            break;

                        case 6: // rotated 90 left

                            img.RotateFlip(RotateFlipType.Rotate90FlipNone);
                            propItem.Value[0] = 1;
                            img.SetPropertyItem(propItem);
                            break;

                        case 7: // rotated 90 right flipped 

                            img.RotateFlip(RotateFlipType.Rotate90FlipX);
                            propItem.Value[0] = 1;
                            img.SetPropertyItem(propItem);
                            break;

                        case 8: // rotated 90 right

                            img.RotateFlip(RotateFlipType.Rotate270FlipNone);
                            propItem.Value[0] = 1;
                            img.SetPropertyItem(propItem);
                            break;
                    }
                }

                return img;
            }
            catch (Exception exception)
            {
                Console.WriteLine("Adjust Image exception:" + exception.Message);
            }

            return null;
        }

        /// <summary>
        /// Builds a random 64-bit id from the first 16 hex digits of a new GUID. Digit strings that
        /// start with 8 to f parse as negative numbers, because Convert.ToInt64 with base 16 reads
        /// the value as two's complement.
        /// </summary>
        public static Int64 CreatePid()
        {
            return Convert.ToInt64(Guid.NewGuid().ToString("N").Substring(0, 16), 16);
        }

        /// <summary>
        /// Podcasts and video podcasts map to 3, TV shows to 4 and iTunesU to 6. Every other media
        /// type maps to 2.
        /// </summary>
        public static int GetAlbumKind(MediaType type)
        {
            int albumKind = 2;
            switch (type)
            {
                case MediaType.Podcast:
                case MediaType.VideoPodcast:
                    albumKind = 3;
                    break;
                case MediaType.TVShow:
                    albumKind = 4;
                    break;

                case MediaType.iTunesU:
                    albumKind = 6;
                    break;

                default:
                    albumKind = 2;
                    break;
            }
            return albumKind;
        }

        /// <summary>
        /// Matching is done on lowercased prefixes, so "iPhone7,2" maps to iPhone_71_IP6. Any
        /// string that matches no prefix gives Unknown, and a null string throws at ToLower.
        /// </summary>
        public static IOSDeviceType GetDeviceType(string strDeviceType)
        {
            IOSDeviceType nType = IOSDeviceType.Unknown;
            strDeviceType = strDeviceType.ToLower();

            if (strDeviceType.StartsWith("iphone1,1"))  // iphone 2g
            {
                nType = IOSDeviceType.iPhone_11_GMS;
            }
            else if (strDeviceType.StartsWith("iphone1,2")) // iphone 3g
            {
                nType = IOSDeviceType.iPhone_12_3G;
            }
            else if (strDeviceType.StartsWith("iphone2,1"))  // iphone 3gs
            {
                nType = IOSDeviceType.iPhone_21_3GS;
            }
            else if (strDeviceType.StartsWith("iphone3,1"))  // iphone 4
            {
                nType = IOSDeviceType.iPhone_31_IP4;
            }
            else if (strDeviceType.StartsWith("iphone4,1"))  // iphone 4S
            {
                nType = IOSDeviceType.iPhone_41_IP4S;
            }
            else if (strDeviceType.StartsWith("iphone5,1"))
            {
                nType = IOSDeviceType.iPhone_51_IP5;
            }
            else if (strDeviceType.StartsWith("iphone6,1"))
            {
                nType = IOSDeviceType.iPhone_61_IP5S;
            }
            else if (strDeviceType.StartsWith("iphone7,2"))
            {
                nType = IOSDeviceType.iPhone_71_IP6;
            }
            else if (strDeviceType.StartsWith("iphone8,1"))
            {
                nType = IOSDeviceType.iPhone_81_IP6S;
            }
            else if (strDeviceType.StartsWith("iphone9,1"))
            {
                nType = IOSDeviceType.iPhone_91_IP7;
            }
            else if (strDeviceType.StartsWith("ipod1,1"))
            {
                nType = IOSDeviceType.iTouch_Gen1;
            }
            else if (strDeviceType.StartsWith("ipod2,1"))
            {
                nType = IOSDeviceType.iTouch_Gen2;
            }
            else if (strDeviceType.StartsWith("ipod3,1"))
            {
                nType = IOSDeviceType.iTouch_Gen3;
            }
            else if (strDeviceType.StartsWith("ipod4,1"))
            {
                nType = IOSDeviceType.iTouch_Gen4;
            }
            else if (strDeviceType.StartsWith("ipod5,1"))
            {
                nType = IOSDeviceType.iTouch_Gen5;
            }
            else if (strDeviceType.StartsWith("ipod7,1"))
            {
                nType = IOSDeviceType.iTouch_Gen6;
            }
            else if (strDeviceType.StartsWith("ipod8,1"))
            {
                nType = IOSDeviceType.iTouch_Gen7;
            }
            else if (strDeviceType.StartsWith("ipod9,1"))
            {
                nType = IOSDeviceType.iTouch_Gen8;
            }
            else if (strDeviceType.StartsWith("ipad1,1"))
            {
                nType = IOSDeviceType.iPad_Gen1;
            }
            else if (strDeviceType.StartsWith("ipad2,1"))
            {
                nType = IOSDeviceType.iPad_Gen2;
            }
            else if (strDeviceType.StartsWith("ipad3,1"))
            {
                nType = IOSDeviceType.iPad_Gen3;
            }
            else if (strDeviceType.StartsWith("ipad4,1"))
            {
                nType = IOSDeviceType.iPad_Gen4;
            }
            else if (strDeviceType.StartsWith("ipad5,1"))
            {
                nType = IOSDeviceType.iPad_Gen5;
            }
            else if (strDeviceType.StartsWith("ipad6,1"))
            {
                nType = IOSDeviceType.iPad_Gen6;
            }
            else if (strDeviceType.StartsWith("ipad7,1"))
            {
                nType = IOSDeviceType.iPad_Gen7;
            }

            return nType;
        }
		/// <summary>
		/// Renders a file to width x height pixels of 16-bit RGB through QuickLook. Errors are
		/// logged and return null. Callers should run it on the main thread, which GetByteDataNew
		/// arranges.
		/// </summary>
		private static byte[] CreateThumbnailData(int width, int height, string file)
        {
            byte[] buffer = null;

            try
            {
                MonoMac.Foundation.NSUrl url = NSUrl.FromFilename(file);

                MonoMac.AppKit.NSImage image = new MonoMac.AppKit.NSImage(url);


                System.Drawing.SizeF sz = System.Drawing.SizeF.Empty;
                // Sizes the request so that its shorter side matches the target. Example: a
                // 640x480 image with a 150x150 target becomes 200x150 here.
                if (image.Size.Width >= image.Size.Height)
                {
                    sz.Height = height;
                    sz.Width = image.Size.Width / (image.Size.Height / sz.Height);
                }
                else
                {
                    sz.Width = width;
                    sz.Height = image.Size.Height / (image.Size.Width / sz.Width);
                }
                // Adds 3 to each side, so the QuickLook result slightly overfills the target and
                // leaves no blank edge after cropping.
                sz.Width += 3;
                sz.Height += 3;
               
                MonoMac.CoreGraphics.CGImage original =null;
                MonoMac.CoreGraphics.CGImage newThumb = MonoMac.QuickLook.QLThumbnailImage.Create(url, sz, 1.0f, false);
				MonoMac.CoreGraphics.CGBitmapContext context =null;
                
                context = new MonoMac.CoreGraphics.CGBitmapContext (null, width, height, 5, width * 2, CGColorSpace.CreateDeviceRGB(), MonoMac.CoreGraphics.CGImageAlphaInfo.NoneSkipFirst);
				if (context != null) {
				   
				    // The negative origin centers the oversized thumbnail, so equal margins are
				    // cropped from each side. Example: 203 wide into 150 puts the origin at -26.
				    context.DrawImage (new RectangleF (-(newThumb.Width-width)/2, -(newThumb.Height-height)/2, newThumb.Width, newThumb.Height), newThumb);
				    original= context.ToImage ();
				}
				
				// The context rows are width * 2 bytes, so the copied data is exactly width *
				// height * 2 bytes.
				buffer = original.DataProvider.CopyData ().ToArray ();
#region Change RGB->BGR
                for (int i = 0; i < buffer.Length; i += 2)
                {
                    byte tmp = buffer[i];
                    buffer[i] = buffer[i + 1];
                    buffer[i + 1] = tmp;
                }
#endregion
            }
            catch (Exception exception)
            {
                quameVik.CoreFoundation.Common.Log(exception, "GetByteData error");
            }
            return buffer;
        }
/// <summary>
/// Returns the bytes from CreateThumbnailData, or null if it fails. The drawing must run on the
/// main thread.
/// </summary>
public static byte[] GetByteDataNew(int width, int height, string file)
        {
            byte[] arrData = null;
            try
            {
                if (!MonoMac.Foundation.NSThread.Current.IsMainThread)
                { // off the UI thread => invoke
                    // InvokeOnMainThread waits for the delegate to finish, so arrData has been
                    // assigned before it is returned below.
                    _invoker.InvokeOnMainThread(delegate
                    {
                    arrData= CreateThumbnailData(width, height, file);
					});
                }
                else
                {
                    // on the UI thread
                    arrData=CreateThumbnailData(width, height, file);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("GetByteData_invoke error" + ex.Message);
            }
            return arrData;
        }
        /// <summary>
        /// Appends the data for each format to the photo's thumbnail file on the device, then
        /// appends a header describing where each part sits. It returns true only when every step
        /// succeeds; a missing local file or any exception gives false.
        /// </summary>
        public static bool CreateImageMthmb(PhotoItem item, System.Collections.Generic.List<SupportedArtworkFormat> listFormats, quameVik.Device.iPhoneDevice device, quameVik.Device.DataTransferEventHandler callback)
        {
            bool result = false;
            try
            {
                if (System.IO.File.Exists(item.FilePathOnPC))
                {
                    System.Drawing.Image orgImage = null;
                    if (item.Type == pItemType.JPG || item.Type == pItemType.PNG || item.Type == pItemType.GIF)
                    {
                        orgImage = quameVik.CoreFoundation.Common.ImageFromFile(item.FilePathOnPC);
                    }
                    else
                    {
                        orgImage = quameVik.CoreFoundation.Common.ImageFromFile(item.ThumbPathOnPC);
                    }
                    if (orgImage == null)
                    {
                        orgImage = new System.Drawing.Bitmap(75, 75);
                    }
                    long nFileDataLen = 0;
                    // The file is opened by AFC for writing, and the seek to its current end makes
                    // every write below append.
                    quameVik.Device.iPhoneFile mthmbFile = quameVik.Device.iPhoneFile.OpenByAFC(device, item.FilePathOnThumbs, System.IO.FileAccess.Write);
                    mthmbFile.Seek(mthmbFile.Length, System.IO.SeekOrigin.Begin);

                    List<ArtworkFormatInfo> listFormatInfo = new List<ArtworkFormatInfo>();
                    foreach (SupportedArtworkFormat format in listFormats)
                    {
                        ArtworkFormatInfo info = new ArtworkFormatInfo();
                        info.FormatID = format.FormatId;

                        if (format.RealWidth > 0 && format.RealHeight > 0)
                        {
                            byte[] buffer = null;
                            // Each row holds IThmbBlockSize / CreateHeight bytes at 2 bytes per
                            // pixel, so this is the width in pixels. Example: 11250 / 75 / 2 gives
                            // 75.
                            int width = format.IThmbBlockSize / format.CreateHeight / 2;
                            int height = format.CreateHeight;

                            buffer = GetByteDataNew(width, height, item.FilePathOnPC);
							
                            // The offset is taken before the write, so each entry points at the
                            // start of its own block.
                            info.Offset = (int)mthmbFile.Position;
                            info.Length = buffer.Length;

                            mthmbFile.Write(buffer, 0, buffer.Length);
                            nFileDataLen += buffer.Length;
                            if (callback != null)
                            {
                                // Reports one finished block: the block size, then the bytes
                                // actually written.
                                callback(new DataTransferEventArgs(format.IThmbBlockSize, info.Length, 0, string.Empty, string.Empty, info.Length));
                            }
                        }
                        else
                        {

                            // A format without real dimensions gets a copy of the original file,
                            // streamed in 2 MB chunks.
                            int lastTransfered = 0;
                            quameVik.Device.DataTransferEventArgs arg = new quameVik.Device.DataTransferEventArgs(item.FilePathOnPhone, item.FilePathOnPC);

                            using (FileStream sourceStream = new FileStream(item.FilePathOnPC, FileMode.Open, FileAccess.Read))
                            {
                                nFileDataLen += sourceStream.Length;
                                arg.FileSize = sourceStream.Length;
                                byte[] buffer = new byte[2 * 1024 * 1024];
                                int bytesRead = 0;
                                if (callback != null)
                                {
                                    callback(arg);
                                }
                                DateTime pre = DateTime.Now;
                                do
                                {
                                    bytesRead = sourceStream.Read(buffer, 0, buffer.Length);
                                    if (bytesRead > 0)
                                    {
                                        mthmbFile.Write(buffer, 0, bytesRead);
                                    }
                                    arg.TransSize += bytesRead;
                                    lastTransfered += bytesRead;

                                    DateTime now = DateTime.Now;
                                    TimeSpan span = now.Subtract(pre);
                                    // Progress is reported at most about once per second, with
                                    // LastTransSize holding the bytes sent since the previous
                                    // report.
                                    if (span.TotalSeconds > 1)
                                    {
                                        arg.LastTransSize = lastTransfered;
                                        lastTransfered = 0;
                                        pre = DateTime.Now;
                                        if (callback != null)
                                        {
                                            callback(arg);
                                        }
                                    }
                                } while (bytesRead > 0);

                            }
                            // A final report covers the bytes sent after the last timed report.
                            arg.LastTransSize = lastTransfered;
                            if (callback != null)
                            {
                                callback(arg);
                            }

                            info.Offset = 0;
                            // For the copied file the entry starts at offset 0 and spans the file
                            // up to the current position, including anything written before it.
                            info.Length = (int)mthmbFile.Position;
                        }
                        listFormatInfo.Add(info);
                    }
                    MemoryStream headerStream = new MemoryStream();
                    // Writes one 12-byte entry per format: id, offset and length.
                    foreach (ArtworkFormatInfo info in listFormatInfo)
                    {
                        WriteInt(headerStream, info.FormatID);
                        WriteInt(headerStream, info.Offset);
                        WriteInt(headerStream, info.Length);
                    }
                    WriteInt(headerStream, 0);//Extener Offset 0
                    WriteInt(headerStream, 32);//filename Offset;
                    WriteInt(headerStream, 0);//Extener Offset 0
                    WriteInt(headerStream, listFormatInfo.Count);
                    WriteInt(headerStream, 12);
                    WriteInt(headerStream, (int)nFileDataLen);
                    WriteInt(headerStream, 0);
                    WriteInt(headerStream, 0);
                    WriteInt(headerStream, 0);
                    WriteInt(headerStream, item.UUID);
                    // Example with two formats: the header is 24 + 40 = 64 bytes long at this
                    // point, so the value written is nFileDataLen + 76.
                    WriteInt(headerStream,(int)(nFileDataLen+ headerStream.Length+12));
                    WriteInt(headerStream, 2);
                    WriteString(headerStream, "F3001.ithmb");
                    byte[] buffer1 = headerStream.ToArray();
                    // The header comes after all the image data, so the file's length grows by the
                    // header's size.
                    mthmbFile.Write(buffer1, 0, buffer1.Length);
                    buffer1 = null;
                    headerStream.Close();
                    // Counts the 12-byte entries, plus the file's length minus the image bytes
                    // counted in nFileDataLen, for the final progress report.
                    int nAllLen = listFormatInfo.Count * 3 * 4 + (int)(mthmbFile.Length - nFileDataLen);
                    mthmbFile.Close();

                    if (callback != null)
                    {

                        callback(new quameVik.Device.DataTransferEventArgs(nAllLen, nAllLen, 0, string.Empty, string.Empty, nAllLen));
                    }

                    result = true;
                }
            }
            catch
            {
            }
            return result;
        }
        /// <summary>
        /// Writes the int high byte first on a little-endian host by reversing BitConverter's
        /// bytes. Example: 12 is written as 00 00 00 0C.
        /// </summary>
        static void WriteInt(Stream iFile, int nValue)
        {
            byte[] buffer = BitConverter.GetBytes(nValue);
            for (int i = 0; i < buffer.Length; i++)
            {
                iFile.WriteByte(buffer[buffer.Length - 1 - i]);
            }
        }
        /// <summary>
        /// Writes the UTF-8 bytes with no length prefix and no terminator, so a reader must know
        /// where the string ends.
        /// </summary>
        public static void WriteString(Stream iFile, string strValue)
        {
            byte[] buffer = System.Text.Encoding.UTF8.GetBytes(strValue);
            iFile.Write(buffer, 0, buffer.Length);
        }
    }
}
