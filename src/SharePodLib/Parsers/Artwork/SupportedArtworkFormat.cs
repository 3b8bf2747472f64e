/*
 * Describes one artwork format by its numeric id. A fixed switch table maps each known id to a
 * pixel size, a second size, a size used when creating images, a block size and padding, and the
 * instance exposes those values through read-only properties. The constructors pass
 * zero-initialised fields by reference into LookupFormat, so any output that an id's row does not
 * assign stays at zero or at whatever value was preset. GetArtworkDimensions runs the same lookup
 * without building an object. Pixel format is always 16bpp RGB555, and only the two temporary
 * padding values can change after construction.
 */
using System.Drawing.Imaging;

namespace SharePodLib.Parsers.Artwork
{
	public class SupportedArtworkFormat
	{
		private uint formatId;

		/// <summary>
		/// Comes from the table row for the id. For the ids that set only width and height (id 1
		/// and 1009 through 1087), the second size, create size and block size stay zero.
		/// </summary>
		private uint width;

		private uint height;

		/// <summary>
		/// Usually equal to width, but some rows differ: 3307 has 46 against a width of 48, 3111
		/// has 158 against 159, and 3303 has 22 against 24.
		/// </summary>
		private uint createWidth;

		private uint createHeight;

		/// <summary>
		/// Never larger than width in any row of the table. It is zero for unknown ids and for the
		/// rows that set only width and height.
		/// </summary>
		private uint appleWidth;

		private uint appleHeight;

		private uint originalWidth;

		private uint originalHeight;

		/// <summary>
		/// Only ids 3001, 3002, 3101 and 3102 assign padding, always 1. Every other row leaves it
		/// as it was: zero in the id-only constructors, the caller's value in the explicit-size
		/// constructor.
		/// </summary>
		private uint horizontalPadding;

		private uint verticalPadding;

		/// <summary>
		/// No constructor or lookup touches these, so they start at zero and change only through
		/// their public setters.
		/// </summary>
		private uint tempHorizontalPadding;

		private uint tempVerticalPadding;

		/// <summary>
		/// Zero when the row assigns no block size, as with 3003 and the width/height-only ids. Ids
		/// 3013, 3019, 3021 and 4037 set it to zero explicitly.
		/// </summary>
		private uint iThmbBlockSize;

		private PixelFormat pixelFormat;

		/// <summary>
		/// Audio when built from an id alone, the given value in the two-argument constructor, and
		/// Both in the explicit-size constructor.
		/// </summary>
		private FormatType formatType;

		public int FormatId
		{
			get
			{
				return (int)formatId;
			}
		}

		public int RealWidth
		{
			get
			{
				return (int)width;
			}
		}

		public int RealHeight
		{
			get
			{
				return (int)height;
			}
		}

		public int CreateWidth
		{
			get
			{
				return (int)createWidth;
			}
		}

		public int CreateHeight
		{
			get
			{
				return (int)createHeight;
			}
		}

		public int AppleWidth
		{
			get
			{
				return (int)appleWidth;
			}
		}

		public int AppleHeight
		{
			get
			{
				return (int)appleHeight;
			}
		}

		public int VerticalPadding
		{
			get
			{
				return (int)verticalPadding;
			}
		}

		public int HorizontalPadding
		{
			get
			{
				return (int)horizontalPadding;
			}
		}

		public int TempVerticalPadding
		{
			get
			{
				return (int)tempVerticalPadding;
			}
			// The int-to-uint cast is unchecked by default. A negative value such as -1 is stored
			// as 4294967295, and the getter casts it back to -1.
			set
			{
				tempVerticalPadding = (uint)value;
			}
		}

		public int TempHorizontalPadding
		{
			get
			{
				return (int)tempHorizontalPadding;
			}
			set
			{
				tempHorizontalPadding = (uint)value;
			}
		}

		public int IThmbBlockSize
		{
			get
			{
				return (int)iThmbBlockSize;
			}
		}

		public PixelFormat PixelFormat
		{
			get
			{
				return pixelFormat;
			}
		}

		internal FormatType FormatType
		{
			get
			{
				return formatType;
			}
		}

		/// <summary>
		/// Id-only form. It fixes the format type to Audio and otherwise matches the two-argument
		/// constructor.
		/// </summary>
		public SupportedArtworkFormat(uint formatId)
			: this(formatId, FormatType.Audio)
		{
		}

		/// <summary>
		/// FormatType.Both is set only until the argument overwrites it below, and
		/// LookupFormat does not read it.
		/// </summary>
		public SupportedArtworkFormat(uint formatId, FormatType formatType)
		{
			this.formatType = FormatType.Both;
			// The fields are still zero here, so anything the id's row does not assign stays zero.
			// An unknown id leaves the format at 0x0 with no block size and no padding.
			LookupFormat(formatId, ref width, ref height, ref appleWidth, ref appleHeight, ref iThmbBlockSize, ref horizontalPadding, ref verticalPadding, ref createWidth, ref createHeight);
			originalWidth = width;
			originalHeight = height;
			this.formatType = formatType;
			this.formatId = formatId;
			pixelFormat = PixelFormat.Format16bppRgb555;
		}

		/// <summary>
		/// The width, height and padding arguments are written to the fields before the lookup, and
		/// the table then overwrites whichever of them the id's row assigns. For example, id 1013
		/// with width 50, height 60 and padding 2 ends as 220x176 with padding still 2. The format
		/// type stays Both.
		/// </summary>
		public SupportedArtworkFormat(uint formatId, uint width, uint height, uint horizontalPadding, uint verticalPadding, PixelFormat pixelFormat, uint iThmbBlockSize)
		{
			formatType = FormatType.Both;
			this.width = width;
			this.height = height;
			this.horizontalPadding = horizontalPadding;
			this.verticalPadding = verticalPadding;
			LookupFormat(formatId, ref this.width, ref this.height, ref appleWidth, ref appleHeight, ref this.iThmbBlockSize, ref this.horizontalPadding, ref this.verticalPadding, ref createWidth, ref createHeight);
			originalWidth = this.width;
			originalHeight = this.height;
			this.formatId = formatId;
			this.pixelFormat = PixelFormat.Format16bppRgb555;
		}

		public override string ToString()
		{
			// For id 3002 this yields "128x128 Format16bppRgb555", because the enum prints its
			// member name.
			return string.Format("{0}x{1} {2}", width, height, pixelFormat.ToString());
		}

		/// <summary>
		/// Uses the same table but sends the second size, create size and padding into throwaway
		/// locals. Width, height and blockSize are ref parameters, so an unknown id, or a row that
		/// skips blockSize such as 1013, returns the caller's preset values unchanged.
		/// </summary>
		internal static void GetArtworkDimensions(uint formatId, ref uint width, ref uint height, ref uint blockSize)
		{
			uint horizontalPadding = 0u;
			uint verticalPadding = 0u;
			uint appleWidth = 0u;
			uint appleHeight = 0u;
			uint createWidth = 0u;
			uint createHeight = 0u;
			LookupFormat(formatId, ref width, ref height, ref appleWidth, ref appleHeight, ref blockSize, ref horizontalPadding, ref verticalPadding, ref createWidth, ref createHeight);
		}

		internal static void LookupFormat(uint formatId, ref uint width, ref uint height, ref uint appleWidth, ref uint appleHeight, ref uint blockSize, ref uint horizontalPadding, ref uint verticalPadding, ref uint createWidth, ref uint createHeight)
		{
			// There is no default branch, so an unmatched id returns without writing any output.
			// Several ids have identical rows, for example 3001 and 3102, 3011 and 3041, 3111 and
			// 3141, 3113 and 3143, 3009 and 3039, and 1027 and 1028.
			switch (formatId)
			{
			case 3001u:
				width = 256u;
				height = 256u;
				appleWidth = 254u;
				appleHeight = 254u;
				// Equals width*height*2, or 256*256*2 = 131072, the byte count of a 16-bit image
				// of this size. Many rows follow this rule, such as 3008 (640*480*2 = 614400) and
				// 3307 (48*43*2 = 4128). Not all do: 3004 gives 8192 for 55x55.
				blockSize = 131072u;
				// appleWidth plus this padding on both sides gives width: 254 + 1 + 1 = 256. The
				// same holds for heights and for rows 3002, 3101 and 3102.
				horizontalPadding = 1u;
				verticalPadding = 1u;
				createWidth = width;
				createHeight = height;
				break;
			case 3002u:
				width = 128u;
				height = 128u;
				appleWidth = 126u;
				appleHeight = 126u;
				blockSize = 32768u;
				horizontalPadding = 1u;
				verticalPadding = 1u;
				createWidth = width;
				createHeight = height;
				break;
			case 3003u:
				// This row assigns no block size, so the incoming value is kept: zero from the
				// constructors, or the caller's preset in GetArtworkDimensions.
				width = 64u;
				height = 64u;
				appleWidth = width;
				appleHeight = height;
				createWidth = width;
				createHeight = height;
				break;
			case 3004u:
				width = 55u;
				height = 55u;
				appleWidth = 55u;
				appleHeight = 55u;
				blockSize = 8192u;
				createWidth = width;
				createHeight = height;
				break;
			case 3005u:
				width = 320u;
				height = 320u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 204800u;
				createWidth = width;
				createHeight = height;
				break;
			case 3006u:
				width = 56u;
				height = 56u;
				appleWidth = 55u;
				appleHeight = 55u;
				blockSize = 8192u;
				createWidth = width;
				createHeight = height;
				break;
			case 3007u:
				width = 88u;
				height = 88u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 16384u;
				createWidth = width;
				createHeight = height;
				break;
			case 3008u:
				width = 640u;
				height = 480u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 614400u;
				createWidth = width;
				createHeight = height;
				break;
			case 3009u:
				width = 160u;
				height = 120u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 40960u;
				createWidth = width;
				createHeight = height;
				break;
			case 3011u:
				width = 79u;
				height = 79u;
				appleWidth = 75u;
				appleHeight = 75u;
				// This is not 79*79*2 = 12482 but 80*79*2 = 12640, as if the width were rounded up
				// to 80. Row 3041 repeats the same value.
				blockSize = 12640u;
				createWidth = width;
				createHeight = height;
				break;
			case 3013u:
				width = 768u;
				height = 768u;
				appleWidth = width;
				appleHeight = height;
				// Zero block size with a real image size. Rows 3019 and 3021 do the same.
				blockSize = 0u;
				createWidth = width;
				createHeight = height;
				break;
			case 3018u:
				width = 200u;
				height = 300u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 122880u;
				createWidth = width;
				createHeight = height;
				break;
			case 3019u:
				width = 512u;
				height = 768u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 0u;
				createWidth = width;
				createHeight = height;
				break;
			case 3020u:
				width = 128u;
				height = 128u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 32768u;
				createWidth = width;
				createHeight = height;
				break;
			case 3021u:
				width = 200u;
				height = 300u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 0u;
				createWidth = width;
				createHeight = height;
				break;
			// This row and the other width/height-only rows (id 1 and 1009 through 1087) leave the
			// second size, create size, block size and padding at their incoming values.
			case 1013u:
				width = 220u;
				height = 176u;
				break;
			case 1015u:
				width = 130u;
				height = 88u;
				break;
			case 1016u:
				width = 140u;
				height = 140u;
				break;
			case 1017u:
				width = 56u;
				height = 56u;
				break;
			case 1019u:
				width = 720u;
				height = 480u;
				break;
			case 1023u:
				width = 176u;
				height = 132u;
				break;
			case 1024u:
				width = 320u;
				height = 240u;
				break;
			case 1027u:
				width = 100u;
				height = 100u;
				break;
			case 1028u:
				width = 100u;
				height = 100u;
				break;
			case 1029u:
				width = 200u;
				height = 200u;
				break;
			case 1031u:
				width = 42u;
				height = 42u;
				break;
			case 1032u:
				width = 42u;
				height = 37u;
				break;
			case 1036u:
				width = 50u;
				height = 41u;
				break;
			case 3301u:
				width = 16u;
				height = 16u;
				appleWidth = 16u;
				appleHeight = 16u;
				blockSize = 512u;
				createWidth = 16u;
				createHeight = 16u;
				break;
			// Width 24 differs from the 22x22 second and create sizes. The block size follows the
			// full width: 24*22*2 = 1056.
			case 3303u:
				width = 24u;
				height = 22u;
				appleWidth = 22u;
				appleHeight = 22u;
				blockSize = 1056u;
				createWidth = 22u;
				createHeight = 22u;
				break;
			case 3305u:
				width = 32u;
				height = 32u;
				appleWidth = 32u;
				appleHeight = 32u;
				blockSize = 2048u;
				createWidth = 32u;
				createHeight = 32u;
				break;
			case 3307u:
				width = 48u;
				height = 43u;
				appleWidth = 44u;
				appleHeight = 43u;
				blockSize = 4128u;
				// The create width of 46 falls between the second width of 44 and the width of 48.
				// Block size 4128 follows the full 48x43.
				createWidth = 46u;
				createHeight = 43u;
				break;
			case 3308u:
				width = 48u;
				height = 47u;
				appleWidth = 48u;
				appleHeight = 47u;
				blockSize = 4512u;
				createWidth = 48u;
				createHeight = 47u;
				break;
			case 3309u:
				width = 64u;
				height = 64u;
				appleWidth = 64u;
				appleHeight = 64u;
				blockSize = 8192u;
				createWidth = 64u;
				createHeight = 64u;
				break;
			case 3311u:
				width = 80u;
				height = 78u;
				appleWidth = 78u;
				appleHeight = 78u;
				blockSize = 12480u;
				createWidth = 80u;
				createHeight = 78u;
				break;
			case 3313u:
				width = 88u;
				height = 82u;
				appleWidth = 82u;
				appleHeight = 82u;
				blockSize = 14432u;
				createWidth = 82u;
				createHeight = 82u;
				break;
			case 3314u:
				width = 96u;
				height = 96u;
				appleWidth = 96u;
				appleHeight = 96u;
				blockSize = 18432u;
				createWidth = 96u;
				createHeight = 96u;
				break;
			case 3315u:
				width = 128u;
				height = 128u;
				appleWidth = 128u;
				appleHeight = 128u;
				blockSize = 32768u;
				createWidth = 128u;
				createHeight = 128u;
				break;
			case 3319u:
				width = 160u;
				height = 157u;
				appleWidth = 156u;
				appleHeight = 157u;
				blockSize = 50240u;
				createWidth = 157u;
				createHeight = 157u;
				break;
			case 1055u:
				width = 128u;
				height = 128u;
				break;
			case 1056u:
				width = 80u;
				height = 80u;
				break;
			case 1060u:
				width = 320u;
				height = 320u;
				break;
			case 1061u:
				width = 56u;
				height = 55u;
				break;
			case 1062u:
				width = 56u;
				height = 56u;
				break;
			case 1066u:
				width = 64u;
				height = 64u;
				break;
			case 1068u:
				width = 128u;
				height = 128u;
				break;
			case 1071u:
				width = 240u;
				height = 240u;
				break;
			case 1073u:
				width = 50u;
				height = 50u;
				break;
			case 1074u:
				width = 50u;
				height = 50u;
				break;
			case 1078u:
				width = 80u;
				height = 80u;
				break;
			case 1079u:
				width = 80u;
				height = 80u;
				break;
			case 1081u:
				width = 640u;
				height = 480u;
				break;
			case 1084u:
				width = 240u;
				height = 240u;
				break;
			case 3101u:
				width = 512u;
				height = 512u;
				appleWidth = 510u;
				appleHeight = 510u;
				blockSize = 524288u;
				horizontalPadding = 1u;
				verticalPadding = 1u;
				createWidth = width;
				createHeight = height;
				break;
			case 3102u:
				width = 256u;
				height = 256u;
				appleWidth = 254u;
				appleHeight = 254u;
				blockSize = 131072u;
				horizontalPadding = 1u;
				verticalPadding = 1u;
				createWidth = width;
				createHeight = height;
				break;
			case 3105u:
				width = 640u;
				height = 640u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 819200u;
				createWidth = width;
				createHeight = height;
				break;
			case 3106u:
				width = 112u;
				height = 112u;
				appleWidth = 110u;
				appleHeight = 110u;
				blockSize = 28672u;
				createWidth = width;
				createHeight = height;
				break;
			case 3107u:
				width = 176u;
				height = 176u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 65536u;
				createWidth = width;
				createHeight = height;
				break;
			case 3111u:
				width = 159u;
				height = 159u;
				appleWidth = 150u;
				appleHeight = 150u;
				blockSize = 50560u;
				createWidth = 158u;
				createHeight = 158u;
				break;
			case 3113u:
				width = 111u;
				height = 111u;
				appleWidth = 110u;
				appleHeight = 110u;
				blockSize = 28672u;
				createWidth = 110u;
				createHeight = 110u;
				break;
			case 4031u:
				width = 120u;
				height = 120u;
				appleWidth = 120u;
				appleHeight = 120u;
				blockSize = 28800u;
				createWidth = 120u;
				createHeight = 120u;
				break;
			case 4032u:
				width = 32u;
				height = 32u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 2048u;
				createWidth = width;
				createHeight = height;
				break;
			case 4035u:
				// Zero width and height with a non-zero block size. Rows 4036, 4005 and 4006
				// follow the same pattern, so ToString shows 0x0 for them. Row 4037 is zero
				// throughout.
				width = 0u;
				height = 0u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 160298u;
				createWidth = width;
				createHeight = height;
				break;
			case 4036u:
				width = 0u;
				height = 0u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 25779u;
				createWidth = width;
				createHeight = height;
				break;
			case 4037u:
				width = 0u;
				height = 0u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 0u;
				createWidth = width;
				createHeight = height;
				break;
			case 4040u:
				width = 168u;
				height = 166u;
				appleWidth = 168u;
				appleHeight = 166u;
				blockSize = 55776u;
				createWidth = width;
				createHeight = height;
				break;
			case 4001u:
				width = 120u;
				height = 120u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 28800u;
				createWidth = width;
				createHeight = height;
				break;
			case 4002u:
				width = 32u;
				height = 32u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 2048u;
				createWidth = width;
				createHeight = height;
				break;
			case 4005u:
				width = 0u;
				height = 0u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 26096u;
				createWidth = width;
				createHeight = height;
				break;
			case 4006u:
				width = 0u;
				height = 0u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 72466u;
				createWidth = width;
				createHeight = height;
				break;
			case 4010u:
				width = 166u;
				height = 166u;
				appleWidth = 166u;
				appleHeight = 166u;
				blockSize = 55776u;
				createWidth = width;
				createHeight = height;
				break;
			case 3039u:
				width = 160u;
				height = 120u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 40960u;
				createWidth = width;
				createHeight = height;
				break;
			case 3041u:
				width = 79u;
				height = 79u;
				appleWidth = 75u;
				appleHeight = 75u;
				blockSize = 12640u;
				createWidth = width;
				createHeight = height;
				break;
			case 3141u:
				width = 159u;
				height = 159u;
				appleWidth = 150u;
				appleHeight = 150u;
				blockSize = 50560u;
				createWidth = 158u;
				createHeight = 158u;
				break;
			case 3143u:
				width = 111u;
				height = 111u;
				appleWidth = 110u;
				appleHeight = 110u;
				blockSize = 28672u;
				createWidth = 110u;
				createHeight = 110u;
				break;
			case 4131u:
				width = 240u;
				height = 240u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 115200u;
				createWidth = width;
				createHeight = height;
				break;
			case 4132u:
				width = 64u;
				height = 64u;
				appleWidth = width;
				appleHeight = height;
				blockSize = 8192u;
				createWidth = width;
				createHeight = height;
				break;
			// Id 1 sets only width and height, at 1000x1000, like the 1xxx rows.
			case 1u:
				width = 1000u;
				height = 1000u;
				break;
			case 1009u:
				width = 42u;
				height = 30u;
				break;
			case 1087u:
				width = 384u;
				height = 384u;
				break;
			case 901u:
				width = 132u;
				height = 132u;
				appleWidth = 132u;
				appleHeight = 132u;
				blockSize = 35904u;
				createWidth = width;
				createHeight = height;
				break;
			case 3034u:
				width = 55u;
				height = 55u;
				appleWidth = 55u;
				appleHeight = 55u;
				blockSize = 8192u;
				createWidth = width;
				createHeight = height;
				break;
			case 4140u:
				width = 336u;
				height = 332u;
				appleWidth = 336u;
				appleHeight = 332u;
				// 336*332*2 = 223104. Row 4240 below, at 332x332, carries the same block size.
				blockSize = 223104u;
				createWidth = width;
				createHeight = height;
				break;
			case 4240u:
				width = 332u;
				height = 332u;
				appleWidth = 332u;
				appleHeight = 332u;
				blockSize = 223104u;
				createWidth = width;
				createHeight = height;
				break;
			}
		}
	}
}
