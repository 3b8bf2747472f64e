/*
 * Builds a device's details from what the connected device reports: its identifier, version
 * number, serial number and product type. It also builds the lists of artwork format ids the
 * device accepts for album covers, photos and video. The constructor maps the product type to a
 * device family through ArtworkHelper.GetDeviceType, then picks format ids by family and by the
 * integer version number, compared against 400, 410, 430 and 500. The properties hand out the
 * fields and the lists themselves, and CheckPhotoSupportFormat tests an image format against the
 * photo list filled here.
 */
using System;
using System.Collections.Generic;

using quameVik.Device;

using SharePodLib.Parsers;
using SharePodLib.Parsers.Artwork;

namespace SharePodLib.IPodDevice.FileSystems
{
	/// <summary>
	/// Every field is assigned only in the constructor; there are no setters, though the lists stay
	/// open to changes through their references.
	/// </summary>
	public class IDeviceInfo
	{
		IOSDeviceType mDeviceType;
		String mFirewireId;
		String mSerialNumber;
		/// <summary>
		/// Holds the full device identifier, which FirewireId is cut from and
		/// SerialNumberForHashing returns.
		/// </summary>
		String mHashingId;
		
		/// <summary>
		/// All three lists start empty and are filled only by the family switch, so any of them may
		/// stay empty but none is null.
		/// </summary>
		List<SupportedArtworkFormat> mArtworkFormats;
		List<SupportedArtworkFormat> mPhotoFormats;
		/// <summary>
		/// Filled only in the version-500-and-later branches of the later-phone family and of the
		/// first two iPad generations; empty for every other device and version.
		/// </summary>
		List<SupportedArtworkFormat> mVideoFormats;
		
		String mDeviceName;
		/// <summary>
		/// Integer version from iPhoneDevice.VersionNumber; each comparison below treats it as a
		/// threshold, so 421 counts as below 430.
		/// </summary>
		int mDeviceVersion;
		
		/// <summary>
		/// Requires a non-null device whose Identifier has at least 16 characters; a shorter one
		/// makes Substring throw ArgumentOutOfRangeException before any format is added.
		/// </summary>
		public IDeviceInfo(iPhoneDevice device)
		{
			// Defaults are set first, so fields the device never fills, such as mDeviceName, hold
			// empty strings rather than null.
			mFirewireId = string.Empty;
			mSerialNumber = string.Empty;
			mHashingId = string.Empty;
			mArtworkFormats = new List<SupportedArtworkFormat>();
			mPhotoFormats = new List<SupportedArtworkFormat>();
			mVideoFormats = new List<SupportedArtworkFormat>();
			mDeviceName = string.Empty;

			mHashingId = device.Identifier;
			mFirewireId = mHashingId.Substring(0,16);
			mDeviceVersion = device.VersionNumber;
			mSerialNumber = device.SerialNumber;

			string productType = device.ProductType;
			// The mapped family selects the format block; a product type the helper maps to none
			// of the listed cases falls to default, which inspects the raw product type instead.
			mDeviceType = ArtworkHelper.GetDeviceType(productType);
			switch(mDeviceType)
			{
			// The earliest phones and the first three touch generations share one cover set and
			// choose photo ids by version. The thresholds are tested in ascending order, so the
			// first one the version falls below wins. For example, 421 fails <400 and <410 and
			// takes the four-entry <430 block.
			case IOSDeviceType.iPhone_11_GMS:
			case IOSDeviceType.iPhone_12_3G:
			case IOSDeviceType.iPhone_21_3GS:
			case IOSDeviceType.iTouch_Gen1:
			case IOSDeviceType.iTouch_Gen2:
			case IOSDeviceType.iTouch_Gen3:
				// album cover
				mArtworkFormats.Add(new SupportedArtworkFormat(3001u));
				mArtworkFormats.Add(new SupportedArtworkFormat(3002u));
				mArtworkFormats.Add(new SupportedArtworkFormat(3005u, FormatType.Both));
				mArtworkFormats.Add(new SupportedArtworkFormat(3006u));
				mArtworkFormats.Add(new SupportedArtworkFormat(3007u, FormatType.Both));
				// photo
				if(mDeviceVersion<400)
				{
					// supported before 4.0
					mPhotoFormats.Add(new SupportedArtworkFormat(3004u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3009u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3011u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3008u));
				}
				else if(mDeviceVersion<410)
				{
					// support 4.0
					mPhotoFormats.Add(new SupportedArtworkFormat(3004u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3009u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3011u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4010u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4006u));
				}
				else if(mDeviceVersion<430)
				{
					// support 4.1, 4.2
					mPhotoFormats.Add(new SupportedArtworkFormat(3004u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3009u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3011u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4006u));
				}
				else if(mDeviceVersion<500)
				{
					// support 4.3
					mPhotoFormats.Add(new SupportedArtworkFormat(3034u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3039u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3041u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4036u));
				}
				else
				{
					// support 5.0 and later
					mPhotoFormats.Add(new SupportedArtworkFormat(4036u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3041u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4040u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4031u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4032u));
				}
				break;
			// Later phones and touch generations use 31xx cover ids and only three version bands.
			// From 500 on they also fill the video list; for example, version 510 gets four photo
			// formats and six video formats.
			case IOSDeviceType.iPhone_31_IP4:
			case IOSDeviceType.iPhone_41_IP4S:
			case IOSDeviceType.iPhone_51_IP5:
			case IOSDeviceType.iPhone_61_IP5S:
			case IOSDeviceType.iPhone_71_IP6:
			case IOSDeviceType.iPhone_81_IP6S:
			case IOSDeviceType.iPhone_91_IP7:
			case IOSDeviceType.iTouch_Gen4:
			case IOSDeviceType.iTouch_Gen5:
			case IOSDeviceType.iTouch_Gen6:
			case IOSDeviceType.iTouch_Gen7:
			case IOSDeviceType.iTouch_Gen8:
				// album cover
				mArtworkFormats.Add(new SupportedArtworkFormat(3101u));
				mArtworkFormats.Add(new SupportedArtworkFormat(3102u));
				mArtworkFormats.Add(new SupportedArtworkFormat(3105u, FormatType.Both));
				mArtworkFormats.Add(new SupportedArtworkFormat(3106u));
				mArtworkFormats.Add(new SupportedArtworkFormat(3107u, FormatType.Both));
				// photo
				if(mDeviceVersion<430)
				{
					// before 4.3
					mPhotoFormats.Add(new SupportedArtworkFormat(3009u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3111u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3113u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4005u));
				}
				else if(mDeviceVersion<500)
				{
					// 4.3 support
					mPhotoFormats.Add(new SupportedArtworkFormat(3039u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3141u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3143u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4035u));
				}
				else
				{
					// 5.0 and later
					mPhotoFormats.Add(new SupportedArtworkFormat(4035u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3141u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4031u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4131u));
					
					// The video ids overlap the photo ids only in part: 4035, 3141 and 4031 appear
					// in both lists, and CheckPhotoSupportFormat reads only the photo list.
					mVideoFormats.Add(new SupportedArtworkFormat(4035u));
					mVideoFormats.Add(new SupportedArtworkFormat(3041u));
					mVideoFormats.Add(new SupportedArtworkFormat(3141u));
					mVideoFormats.Add(new SupportedArtworkFormat(4040u));
					mVideoFormats.Add(new SupportedArtworkFormat(4031u));
					mVideoFormats.Add(new SupportedArtworkFormat(4032u));
				}
				break;
			// The first two iPad generations get seven cover formats, plus 3021 marked Vedio only
			// for versions 400 through 499; versions below 400 or from 500 on skip it.
			case IOSDeviceType.iPad_Gen1:
			case IOSDeviceType.iPad_Gen2:
				// album cover
				mArtworkFormats.Add(new SupportedArtworkFormat(3005u, FormatType.Both));
				mArtworkFormats.Add(new SupportedArtworkFormat(3006u));
				mArtworkFormats.Add(new SupportedArtworkFormat(3007u, FormatType.Both));
				mArtworkFormats.Add(new SupportedArtworkFormat(3013u, FormatType.Both));
				mArtworkFormats.Add(new SupportedArtworkFormat(3018u, FormatType.Both));
				mArtworkFormats.Add(new SupportedArtworkFormat(3019u, FormatType.Vedio));
				mArtworkFormats.Add(new SupportedArtworkFormat(3020u, FormatType.Both));
				if(mDeviceVersion>=400 && mDeviceVersion<500)
				{
					mArtworkFormats.Add(new SupportedArtworkFormat(3021u, FormatType.Vedio));
				}

				// photo
				if(mDeviceVersion<430)
				{
					// support before 4.3
					mPhotoFormats.Add(new SupportedArtworkFormat(3004u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3009u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3011u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4001u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4002u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4010u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4005u));
				}
				else if(mDeviceVersion<500)
				{
					// support 4.3
					mPhotoFormats.Add(new SupportedArtworkFormat(3034u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3039u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3041u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4031u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4032u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4040u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4035u));
				}
				else
				{
					// support 5.0 and later
					mPhotoFormats.Add(new SupportedArtworkFormat(4035u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3041u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4040u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4031u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4032u));
					
					// These are the same six video ids that the later-phone family gets in its
					// version-500-and-later branch.
					mVideoFormats.Add(new SupportedArtworkFormat(4035u));
					mVideoFormats.Add(new SupportedArtworkFormat(3041u));
					mVideoFormats.Add(new SupportedArtworkFormat(3141u));
					mVideoFormats.Add(new SupportedArtworkFormat(4040u));
					mVideoFormats.Add(new SupportedArtworkFormat(4031u));
					mVideoFormats.Add(new SupportedArtworkFormat(4032u));
				}
				break;
			// Later iPads take one fixed cover and photo set whatever their version and add
			// nothing to the video list.
			case IOSDeviceType.iPad_Gen3:
			case IOSDeviceType.iPad_Gen4:
			case IOSDeviceType.iPad_Gen5:
			case IOSDeviceType.iPad_Gen6:
				// album cover
				mArtworkFormats.Add(new SupportedArtworkFormat(3005u, FormatType.Both));
				mArtworkFormats.Add(new SupportedArtworkFormat(3006u));
				mArtworkFormats.Add(new SupportedArtworkFormat(3007u, FormatType.Both));
				mArtworkFormats.Add(new SupportedArtworkFormat(3013u, FormatType.Both));
				mArtworkFormats.Add(new SupportedArtworkFormat(3018u, FormatType.Both));
				mArtworkFormats.Add(new SupportedArtworkFormat(3019u, FormatType.Vedio));
				mArtworkFormats.Add(new SupportedArtworkFormat(3020u, FormatType.Both));
				// photo
				mPhotoFormats.Add(new SupportedArtworkFormat(4037u));
				mPhotoFormats.Add(new SupportedArtworkFormat(3141u));
				mPhotoFormats.Add(new SupportedArtworkFormat(4140u));
				mPhotoFormats.Add(new SupportedArtworkFormat(4031u));
				mPhotoFormats.Add(new SupportedArtworkFormat(4131u));
				mPhotoFormats.Add(new SupportedArtworkFormat(4132u));
				break;
			// Unmapped product types are split by name without checking the version. One starting
			// with "IPad" in any letter case gets the later-iPad sets; anything else gets the
			// later-phone covers and the same four photo ids as that family's version-500 branch,
			// with no video formats.
			default:
				if(device.ProductType.StartsWith("IPad",StringComparison.OrdinalIgnoreCase))
				{
					// album cover
					mArtworkFormats.Add(new SupportedArtworkFormat(3005u, FormatType.Both));
					mArtworkFormats.Add(new SupportedArtworkFormat(3006u));
					mArtworkFormats.Add(new SupportedArtworkFormat(3007u, FormatType.Both));
					mArtworkFormats.Add(new SupportedArtworkFormat(3013u, FormatType.Both));
					mArtworkFormats.Add(new SupportedArtworkFormat(3018u, FormatType.Both));
					mArtworkFormats.Add(new SupportedArtworkFormat(3019u, FormatType.Vedio));
					mArtworkFormats.Add(new SupportedArtworkFormat(3020u, FormatType.Both));
					// photo
					mPhotoFormats.Add(new SupportedArtworkFormat(4037u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3141u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4140u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4031u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4131u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4132u));
				}
				else
				{
					// album cover
					mArtworkFormats.Add(new SupportedArtworkFormat(3101u));
					mArtworkFormats.Add(new SupportedArtworkFormat(3102u));
					mArtworkFormats.Add(new SupportedArtworkFormat(3105u, FormatType.Both));
					mArtworkFormats.Add(new SupportedArtworkFormat(3106u));
					mArtworkFormats.Add(new SupportedArtworkFormat(3107u, FormatType.Both));
					// photo
					mPhotoFormats.Add(new SupportedArtworkFormat(4035u));
					mPhotoFormats.Add(new SupportedArtworkFormat(3141u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4031u));
					mPhotoFormats.Add(new SupportedArtworkFormat(4131u));
				}
				break;
			}
		}
		
		public IOSDeviceType DeviceType {
			get {
				return mDeviceType;
			}
		}
		
		/// <summary>
		/// Returns the first 16 characters of the identifier, taken once in the constructor.
		/// </summary>
		public String FirewireId {
			get {
				return mFirewireId;
			}
		}
		
		/// <summary>
		/// Returns the full device identifier, not the value read from SerialNumber.
		/// </summary>
		public String SerialNumberForHashing {
			get {
				return mHashingId;
			}
		}
		
		/// <summary>
		/// Returns the stored list itself, so changes a caller makes through it persist in this
		/// object.
		/// </summary>
		public List<SupportedArtworkFormat> ArtworkFormats {
			get {
				return mArtworkFormats;
			}
		}
		
		/// <summary>
		/// This is the same list CheckPhotoSupportFormat scans, so entries added or removed through
		/// it change that check's result.
		/// </summary>
		public List<SupportedArtworkFormat> PhotoFormats {
			get {
				return mPhotoFormats;
			}
		}
		
		public List<SupportedArtworkFormat> VideoFormats {
			get {
				return mVideoFormats;
			}
		}
		
		/// <summary>
		/// Scans the photo list in order and stops at the first entry whose id equals the format's
		/// id or that id plus 30; an empty list gives false. For example, at version 430 a
		/// first-family device lists 3041 but not 3011, so a format with id 3011 is accepted
		/// through the plus-30 match.
		/// </summary>
		public bool CheckPhotoSupportFormat (IPodImageFormat format)
		{
			bool support = false;
			foreach(SupportedArtworkFormat f in mPhotoFormats)
			{
				if(f.FormatId == format.FormatId || f.FormatId == format.FormatId+30)
				{
					support = true;
					break;
				}
			}
			return support;
		}
		
	}
}
