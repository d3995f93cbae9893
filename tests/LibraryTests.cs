/*
 * Tests how VideoLibrary lists videos from the device folder and from a given directory, how it
 * makes thumbnails and stores their paths, and how formats and favorites reach DatabaseManager.
 * The number after each colon in a World.Folder entry shows up as the video's Duration times 1000,
 * for example "beach_180x180_3dh:65" becomes 65000. A format is first guessed from the file name,
 * and a stored one takes its place.
 */
using System.IO;
using System.Linq;
using Dorvolin;
using UnityEngine;
using Xunit;

namespace Dorvolin.Tests {
    public class LibraryTests {
        /// <summary>
        /// This folder is shared by every test in the class, so a test that changes a stored format
        /// sets it back at its end.
        /// </summary>
        static readonly string Device = World.Folder("device", "beach_180x180_3dh:65", "plain:5");

        static long Size(string folder, string name) {
            return new FileInfo(Path.Combine(folder, name)).Length;
        }

        static string[] Listing(int limit) {
            var bridge = World.Holder<NativeOSBridge>();
            // The bridge is pointed at Device only for this call; the finally returns it to
            // World.Videos for other tests.
            bridge.videoFolder = Device;
            try {
                // Each video becomes "Title Duration Format", for example "plain 5000 unknown"; a
                // limit of -1 lists them all.
                return World.Holder<VideoLibrary>().GetVideoFilesFromDevice(limit).Select(v => v.Title + " " + v.Duration + " " + v.VRFormat).ToArray();
            } finally {
                bridge.videoFolder = World.Videos;
            }
        }

        // Width and height of a PNG file.
        static string PngSize(string path) {
            var texture = new Texture2D(0, 0);
            // The PNG is loaded into a texture only to read its width and height.
            new WWW("file://" + path).LoadImageIntoTexture(texture);
            return texture.width + "x" + texture.height;
        }

        [Fact]
        public void DeviceListingPutsSpatialVideosFirstAndWritesFormatsBack() {
            File.WriteAllText(Path.Combine(Device, "notes.txt"), "not a video");
            var db = World.Holder<DatabaseManager>();
            // notes.txt is left out, and each format shown is also written to the database, as the
            // next two lines check.
            Assert.Equal(new[] { "beach_180x180_3dh 65000 180sbs", "plain 5000 unknown" }, Listing(-1));
            Assert.Equal("180sbs", db.GetVRFormat("beach_180x180_3dh.mp4", Size(Device, "beach_180x180_3dh.mp4")));
            Assert.Equal("unknown", db.GetVRFormat("plain.mp4", Size(Device, "plain.mp4")));

            // The database's format comes before the name's, and the limit cuts the list.
            db.UpdateVRFormat("plain.mp4", Size(Device, "plain.mp4"), "360mono");
            // With plain stored as 360mono and beach as unknown, plain is now the spatial video,
            // so it heads the list and a limit of 1 keeps only it.
            db.UpdateVRFormat("beach_180x180_3dh.mp4", Size(Device, "beach_180x180_3dh.mp4"), "unknown");
            Assert.Equal(new[] { "plain 5000 360mono" }, Listing(1));
            // These lines restore the name-based formats so that later listings of Device match
            // the first assertion.
            db.UpdateVRFormat("plain.mp4", Size(Device, "plain.mp4"), "unknown");
            db.UpdateVRFormat("beach_180x180_3dh.mp4", Size(Device, "beach_180x180_3dh.mp4"), "180sbs");
        }

        [Fact]
        public void DirectoryListingIsNewestFirstWithStoredThumbnails() {
            var folder = World.Folder("directory", "older_3dh:2", "newer:3");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a video");
            var library = World.Holder<VideoLibrary>();
            var videos = library.GetVideoFilesFromDirectory(folder);
            // A _3dh name without 180x180 comes out as 360sbs, while a name with no marker gives
            // unknown.
            Assert.Equal(new[] { "newer 3000 unknown", "older_3dh 2000 360sbs" }, videos.Select(v => v.Title + " " + v.Duration + " " + v.VRFormat));
            var thumbnail = videos[0].PathToThumbnail;
            Assert.Equal(Path.Combine(Application.persistentDataPath, "thumbs"), Path.GetDirectoryName(thumbnail));
            // The thumbnail is a 64x36 frame saved as PNG in the thumbs folder, and its path is
            // also stored under name and size.
            Assert.Equal("64x36", PngSize(thumbnail));
            Assert.Equal(thumbnail, World.Holder<DatabaseManager>().GetThumbnailPath("newer.mp4", Size(folder, "newer.mp4")));

            // A stored thumbnail is reused; a deleted one is made again.
            Assert.Equal(thumbnail, library.GetVideoFilesFromDirectory(folder)[0].PathToThumbnail);
            File.Delete(thumbnail);
            // After the file is deleted, the stored path no longer points to a file, and listing
            // again writes a new thumbnail that exists.
            Assert.True(File.Exists(library.GetVideoFilesFromDirectory(folder)[0].PathToThumbnail));
        }

        [Fact]
        public void ThumbnailIsAFrameOrTheBuiltInImage() {
            var library = World.Holder<VideoLibrary>();
            var video = new VideoInfo() { FullPath = Path.Combine(Device, "plain.mp4") };
            library.CreateThumbnail(video);
            Assert.Equal("64x36", PngSize(video.PathToThumbnail));
            Assert.Equal(video.PathToThumbnail, World.Holder<DatabaseManager>().GetThumbnailPath("plain.mp4", Size(Device, "plain.mp4")));

            var text = new VideoInfo() { FullPath = Path.Combine(World.Videos, "notes.txt") };
            library.CreateThumbnail(text);
            // A text file yields no frame, so it gets the 1x1 built-in image.
            Assert.Equal("1x1", PngSize(text.PathToThumbnail));
        }

        [Fact]
        public void RemoteAndLocalVideosKeepTheirFormatAndFavorite() {
            var library = World.Holder<VideoLibrary>();
            // A _180x180_3dv name gives 180tb, even with a query string after the file name.
            var url = "http://example.com/videos/clip_180x180_3dv.mp4?session=1";
            var remote = library.GetVideoFromURL(url);
            Assert.Equal("180tb", remote.VRFormat.ToString());
            library.UpdateVRFormat(remote, VideoVRFormat.ProjectionMode.EQUIRECT_360, VideoVRFormat.StereoMode.SIDE_BY_SIDE);
            // A remote video is keyed by its URL alone, so a fresh lookup of the same URL returns
            // the updated format.
            Assert.Equal("360sbs", library.GetVideoFromURL(url).VRFormat.ToString());

            var local = new VideoInfo() { FullPath = Path.Combine(World.Videos, "flat_b.mp4"), Favorite = true };
            // NONE for both projection and stereo is stored as "none".
            library.UpdateVRFormat(local, VideoVRFormat.ProjectionMode.NONE, VideoVRFormat.StereoMode.NONE);
            library.UpdateFavorite(local);
            var db = World.Holder<DatabaseManager>();
            Assert.Equal("none", db.GetVRFormat("flat_b.mp4", Size(World.Videos, "flat_b.mp4")));
            Assert.True(db.IsFavorite("flat_b.mp4", Size(World.Videos, "flat_b.mp4")));
            // The favorite and the unknown format are set back so that other tests see flat_b.mp4
            // as it was.
            local.Favorite = false;
            library.UpdateFavorite(local);
            library.UpdateVRFormat(local, VideoVRFormat.ProjectionMode.UNKNOWN, VideoVRFormat.StereoMode.UNKNOWN);
        }
    }
}
