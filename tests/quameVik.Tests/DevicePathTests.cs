using System.Reflection;
using System.Runtime.Serialization;
using quameVik.Device;
using Xunit;

namespace quameVik.Tests
{
    public class DevicePathTests
    {
        // The path helpers need no connection, so the device is made without its constructor.
        private static readonly iPhoneDevice Device = (iPhoneDevice)FormatterServices.GetUninitializedObject(typeof(iPhoneDevice));

        /// <summary>
        /// Firmware 830 uses the /Media paths and 112 uses the /ROOT paths. Jailbreak changes only
        /// the photo folder.
        /// </summary>
        [Theory]
        [InlineData(830, false, "/Media/Books/Books.plist", "/Media/PhotoData.sync", "/Media/")]
        [InlineData(112, false, "/ROOT/Books/Books.plist", "/ROOT/Photos.sync", "/ROOT/")]
        [InlineData(830, true, "/Media/Books/Books.plist", "/Media/PhotoData.sync", "/Media/com.apple.itunes.photos")]
        public void PhonePathsFollowFirmwareAndJailbreak(int firmware, bool jailbroken, string books, string photosSync, string photoFolder)
        {
            iPhonePath path = new iPhonePath(firmware, jailbroken, false);
            Assert.Equal(books, path.BooksPlist);
            Assert.Equal(photosSync, path.PhotosSyncFolder);
            Assert.Equal(photoFolder, path.iTunesPhotoFolder);
        }

        [Fact]
        public void CheckPathMapsEitherFormAndAddsSlashOnlyWhenNotJailbroken()
        {
            // Firmware 100 maps the /Media form to /ROOT, with PhotoData becoming Photos. Firmware
            // 200 maps ROOT back to /Media.
            Assert.Equal("/ROOT/Photos/Thumbs", new iPhonePath(100, false, false).CheckPath("/Media/PhotoData/Thumbs"));
            Assert.Equal("/Media/x", new iPhonePath(200, false, false).CheckPath("ROOT/x"));
            // When jailbroken, the leading slash is not added.
            Assert.Equal("Media/x", new iPhonePath(200, true, false).CheckPath("ROOT/x"));
        }

        /// <summary>
        /// A trailing slash is ignored, and a name without a dot is returned whole. A bare file
        /// name with no folder gives an empty string.
        /// </summary>
        [Theory]
        [InlineData("/var/mobile/Media/song.name.mp3", "song.name")]
        [InlineData("/var/mobile/Media/Books/", "Books")]
        [InlineData(@"C:\Users\me\app.ipa", "app")]
        [InlineData("/Downloads/README", "README")]
        [InlineData("plain.txt", "")]
        public void FileNameWithoutExtension(string path, string expected)
        {
            Assert.Equal(expected, Device.GetFileNameWithoutExtension(path));
        }

        /// <summary>
        /// Only a whole ".." segment counts, with either slash. "a..b" does not count, and null
        /// gives false.
        /// </summary>
        [Theory]
        [InlineData("Payload/../../etc/passwd", true)]
        [InlineData(@"Payload\..\x", true)]
        [InlineData("..", true)]
        [InlineData("Payload/a..b/c", false)]
        [InlineData("Payload/App.app/Info.plist", false)]
        [InlineData(null, false)]
        public void ParentSegmentsAreFound(string entryName, bool expected)
        {
            // HasParentSegment is private static, so it is reached through reflection.
            MethodInfo method = typeof(iPhoneDevice).GetMethod("HasParentSegment", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(expected, (bool)method.Invoke(null, new object[] { entryName }));
        }
    }
}
