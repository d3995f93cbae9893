/*
 * Checks VideoVRFormat: parsing and printing format codes, guessing a format from a filename or
 * URL, reading a bare parameter, and equality.
 */
using Dorvolin;
using Xunit;

namespace Dorvolin.Tests {
    public class VideoVRFormatTests {

        [Fact]
        public void CodesParseGuessAndPrint() {
            var sbs180 = VideoVRFormat.FromString("180sbs");
            Assert.Equal(VideoVRFormat.ProjectionMode.EQUIRECT_180, sbs180.projectionMode);
            Assert.Equal(VideoVRFormat.StereoMode.SIDE_BY_SIDE, sbs180.stereoMode);
            Assert.Equal("180sbs", sbs180.ToString());
            Assert.Equal("none", VideoVRFormat.FromString("none").ToString());
            // An unknown code and null both give "unknown" instead of throwing.
            Assert.Equal("unknown", VideoVRFormat.FromString("bogus").ToString());
            Assert.Equal("unknown", VideoVRFormat.FromString(null).ToString());

            // Matching ignores case: "_3DV" yields 360 top-bottom, and "_lr" yields 360
            // side-by-side.
            Assert.Equal("360tb", VideoVRFormat.GuessFromFilename("Dome_3DV.mp4").ToString());
            Assert.Equal("360sbs", VideoVRFormat.GuessFromFilename("clip_lr.mp4").ToString());
            Assert.Equal("unknown", VideoVRFormat.GuessFromFilename("holiday.mp4").ToString());

            // Only the file name part counts: the "3dv" directory, the ";x" suffix and the "_tb"
            // in the query do not change the result from "_180x180_3dh".
            Assert.Equal("180sbs", VideoVRFormat.GuessFromURL("https://example.com/3dv/clip_180x180_3dh.mp4;x?q=_tb").ToString());
            // A URL with a non-HTTP scheme gives "unknown".
            Assert.Equal("unknown", VideoVRFormat.GuessFromURL("ftp://example.com/clip_tb.mp4").ToString());

            Assert.Equal("180tb", VideoVRFormat.GetFromParameter("180x180_3dv").ToString());
            // A parameter is matched whole, so a leading underscore makes it unrecognised.
            Assert.Equal("unknown", VideoVRFormat.GetFromParameter("_180x180_3dv").ToString());

            Assert.True(new VideoVRFormat() { projectionMode = VideoVRFormat.ProjectionMode.EQUIRECT_180, stereoMode = VideoVRFormat.StereoMode.SIDE_BY_SIDE }.Equals(sbs180));
            Assert.False(sbs180.Equals(VideoVRFormat.FromString("180tb")));
            // Comparing with a string is false even when the text matches.
            Assert.False(sbs180.Equals("180sbs"));
        }

        [Fact]
        public void TheLongestFilenameCodeWins() {
            // "_180x180_3dv" beats the shorter "_3dv" that it contains, which alone would give
            // 360tb.
            Assert.Equal("180tb", VideoVRFormat.GuessFromFilename("clip_180x180_3dv.mp4").ToString());
            // "_180x180_3dh" is longer than "_tb", so side-by-side wins over the top-bottom code.
            Assert.Equal("180sbs", VideoVRFormat.GuessFromFilename("clip_180x180_3dh_tb.mp4").ToString());
            Assert.Equal("180mono", VideoVRFormat.GuessFromFilename("clip_180x180.mp4").ToString());
        }
    }
}
