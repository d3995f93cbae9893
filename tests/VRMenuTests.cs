/*
 * Drives the VR menu scene over the shared eight-video folder. It covers paging six tiles at a
 * time, toggling favorites and the favorites view, switching between gaze and touch raycasters,
 * generating a thumbnail in the background, and how a single tile formats durations, falls back to
 * the no-thumbnail image and fades when SetData is called repeatedly or interrupted.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Dorvolin;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Dorvolin.Tests {
    public class VRMenuTests {

        /// <summary>
        /// A tile whose CanvasGroup alpha is not exactly 1, whether hidden or still fading, reads
        /// as "-", so callers must let fades settle first.
        /// </summary>
        static string[] Titles() {
            return Enumerable.Range(0, 6).Select(i => World.Get<CanvasGroup>(World.Tile(i)).alpha == 1 ? World.Text(World.Tile(i) + "/Title") : "-").ToArray();
        }

        /// <summary>
        /// Going in through the Menu button also checks that the button really switches the active
        /// scene.
        /// </summary>
        static void OpenFromMenu() {
            World.Open("Menu");
            World.Do("click Canvas/OpenVRMenu");
            Assert.Equal("VRMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void VRMenuShowsTheFirstPageSpatialVideosFirst() {
            OpenFromMenu();
            Assert.Equal("1 / 2", World.Text("Canvas/NavigationPanel/Page"));
            // Eight videos at six per page give two pages; the five names carrying a format code
            // come first, and notes.txt is not listed.
            Assert.Equal(new[] { "arena_180x180_3dv", "beach_180x180_3dh", "city_tb", "dome_3dv", "mono_180x180", "flat_a" }, Titles());
            // beach has 65 seconds, which prints as 1:05.
            Assert.Equal("1:05", World.Text(World.Tile(1) + "/Duration"));
            // Only the tile without a format code in its name lacks a projection icon.
            Assert.Equal(new[] { true, true, true, true, true, false }, Enumerable.Range(0, 6).Select(i => GameObject.Find(World.Tile(i) + "/VideoProjectionIcon") != null));
            Assert.Equal(0.5f, World.Get<RawImage>(World.Tile(1) + "/VideoProjectionIcon").uvRect.x);
            // Width 64 matches the 64x36 frames that World.Folder renders, so this is a generated
            // thumbnail; the fallback image used further down is 16 wide.
            Assert.Equal(64, World.Get<RawImage>(World.Tile(1) + "/Thumbnail").texture.width);
            Assert.False(World.Get<Button>("Canvas/BackButtonsPanel/BackToVideo").interactable);
            Assert.False(World.Get<Button>("Canvas/NavigationPanel/NavLeft").interactable);
        }

        [Fact]
        public void PagesFadeTilesInAndOut() {
            World.Open("VRMenu");
            World.Do("click Canvas/NavigationPanel/NavRight");
            Assert.Equal("2 / 2", World.Text("Canvas/NavigationPanel/Page"));
            // The second page holds the remaining two videos, and its four unused tiles stay
            // hidden.
            Assert.Equal(new[] { "flat_b", "plain", "-", "-", "-", "-" }, Titles());
            Assert.False(World.Get<Button>("Canvas/NavigationPanel/NavRight").interactable);
            World.Do("click Canvas/NavigationPanel/NavLeft");
            Assert.Equal("1 / 2", World.Text("Canvas/NavigationPanel/Page"));
            // Paging back must fade the sixth tile in again.
            Assert.Equal("flat_a", Titles()[5]);
        }

        [Fact]
        public void FavoritesViewListsTheToggledVideo() {
            World.Open("VRMenu");
            World.Do("click " + World.Tile(1) + "/FavIconButton");
            Assert.Equal("favorite", World.Get<Image>(World.Tile(1) + "/FavIconButton").sprite.name);
            World.Do("click Canvas/SwitchViewPanel/Favorites");
            // beach is the only favorite, so it fills the first tile of a single page.
            Assert.Equal(new[] { "beach_180x180_3dh", "-", "-", "-", "-", "-" }, Titles());
            Assert.Equal("1 / 1", World.Text("Canvas/NavigationPanel/Page"));
            // The tab for the current view changes its sprite and becomes non-interactable.
            Assert.Equal("btn_switch_3", World.Get<Image>("Canvas/SwitchViewPanel/Favorites").sprite.name);
            Assert.False(World.Get<Button>("Canvas/SwitchViewPanel/Favorites").interactable);

            // In the favorites view, tile 0 is beach; unfavoriting it leaves the shared app with
            // no favorites for later tests.
            World.Do("click " + World.Tile(0) + "/FavIconButton");
            World.Do("click Canvas/SwitchViewPanel/AllVideos");
            Assert.Equal("beach_180x180_3dh", Titles()[1]);
            Assert.Equal("no_favorite", World.Get<Image>(World.Tile(1) + "/FavIconButton").sprite.name);
        }

        [Fact]
        public void CardboardSwitchFlipsTheRaycastersAndBackOpensTheMenu() {
            // With VR mode on, the gaze pointer raycaster is active instead of the touch one, and
            // the touch-only control panel is absent.
            World.Open("VRMenu", vrMode: true);
            Assert.False(World.Get<GraphicRaycaster>("Canvas").enabled);
            Assert.True(World.Get<GvrPointerGraphicRaycaster>("Canvas").enabled);
            Assert.Null(GameObject.Find("Canvas/ActivateControlPanel"));
            // Switching cardboard off also clears VRModeEnabled in the shared SettingsManager.
            World.Do("click Canvas/CardboardIcon");
            Assert.True(World.Get<GraphicRaycaster>("Canvas").enabled);
            Assert.False(World.Get<GvrPointerGraphicRaycaster>("Canvas").enabled);
            Assert.NotNull(GameObject.Find("Canvas/ActivateControlPanel"));
            Assert.False(World.Holder<SettingsManager>().VRModeEnabled);
            Assert.Equal(0, World.Get<RawImage>("Canvas/CardboardIcon").uvRect.x);

            World.Do("back");
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void TileMakesItsThumbnailInTheBackground() {
            // A new folder holding one 2-second video, so no cached thumbnail exists for it yet.
            var folder = World.Folder("fresh", "fresh:2");
            World.Holder<NativeOSBridge>().videoFolder = folder;
            // OpenVRMenu is called directly because World.Open would settle 30 frames first, and
            // the spinner could be gone before the loop looks for it.
            World.Holder<ApplicationController>().OpenVRMenu();
            Engine.Frame();
            bool spinning = false;
            // Runs up to 2000 frames with 5 ms pauses until tile 0 shows its play button, and
            // records whether the progress indicator appeared at any point.
            for (int i = 0; i < 2000 && GameObject.Find(World.Tile(0) + "/PlayButton") == null; i++) {
                Engine.Frame();
                spinning |= GameObject.Find(World.Tile(0) + "/Circle Progress Indicator") != null;
                Thread.Sleep(5);
            }
            Assert.True(spinning);
            Assert.Null(GameObject.Find(World.Tile(0) + "/Circle Progress Indicator"));
            Assert.Equal(64, World.Get<RawImage>(World.Tile(0) + "/Thumbnail").texture.width);
            // If reopening the same folder leaves the file count unchanged, the cached thumbnail
            // was reused.
            var thumbnails = Directory.GetFiles(Path.Combine(Application.persistentDataPath, "thumbs")).Length;

            World.Open("VRMenu", folder);
            Assert.Equal(thumbnails, Directory.GetFiles(Path.Combine(Application.persistentDataPath, "thumbs")).Length);
        }

        [Fact]
        public void TileShowsDurationsFadesAndFallsBackToNoThumb() {
            World.Open("VRMenu");
            var tile = World.Get<VRThumbnailPrefab>(World.Tile(0));
            // Duration is in milliseconds: 3725000 ms = 3725 s = 1 h 2 min 5 s, which gives
            // 1:02:05; the path does not exist, so the 16-wide fallback thumbnail is shown.
            tile.SetData(new VideoInfo() { FullPath = "/gone/long.mp4", Title = "long", Duration = 3725000 });
            Engine.Settle(30);
            Assert.Equal("1:02:05", World.Text(World.Tile(0) + "/Duration"));
            Assert.Equal(16, World.Get<RawImage>(World.Tile(0) + "/Thumbnail").texture.width);

            // Same FullPath with a new title leaves the title as "long", so SetData with an
            // unchanged path keeps what is shown.
            tile.SetData(new VideoInfo() { FullPath = "/gone/long.mp4", Title = "same path", Duration = 36000000 });
            Engine.Settle(30);
            Assert.Equal("long", World.Text(World.Tile(0) + "/Title"));
            // 36000000 ms is 10 hours, past the 9:59:59 cap, so the duration is shown as >9:59:59.
            tile.SetData(new VideoInfo() { FullPath = "/gone/longer.mp4", Title = "longer", Duration = 36000000 });
            Engine.Settle(30);
            Assert.Equal(">9:59:59", World.Text(World.Tile(0) + "/Duration"));

            tile.SetData(null);
            Engine.Settle(30);
            Assert.Equal(0, tile.GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void TileInterruptedMidwayStillEndsShown() {
            World.Open("VRMenu");
            var tile = World.Get<VRThumbnailPrefab>(World.Tile(0));
            var thumb = World.Get<RawImage>(World.Tile(0) + "/Thumbnail");
            // Hiding the tile first makes the next SetData start a fade-in, and the identical call
            // one frame later lands in the middle of it; the tile must still end fully shown with
            // the fallback image.
            tile.SetData(null);
            Engine.Settle(30);
            tile.SetData(new VideoInfo() { FullPath = "/gone/a.mp4", Title = "a" });
            Engine.Frame();
            tile.SetData(new VideoInfo() { FullPath = "/gone/a.mp4", Title = "a" });
            Engine.Settle(30);
            Assert.Equal(1, tile.GetComponent<CanvasGroup>().alpha);
            Assert.Equal(16, thumb.texture.width);

            tile.SetData(null);
            Engine.Settle(30);
            tile.SetData(new VideoInfo() { FullPath = "/gone/b.mp4", Title = "b" });
            Engine.Frame();
            // Here the data changes to another path with a thumbnail file mid-fade, and the
            // thumbnail must still end fully opaque.
            tile.SetData(new VideoInfo() { FullPath = "/gone/c.mp4", Title = "c", PathToThumbnail = Path.Combine(Application.dataPath, "assets", "no_thumb.png") });
            Engine.Settle(30);
            Assert.Equal(1, thumb.color.a);
        }
    }
}
