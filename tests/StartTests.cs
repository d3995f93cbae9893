/*
 * Checks what starting the app leaves behind: the components on the preload holder, the thumbnail
 * cache folder and the EventSystem drag threshold. It also checks how the drag threshold scales
 * with screen density, and that favorites, VR mode and volume survive between two separate runs of
 * the example program that share one data home.
 */
using System;
using System.IO;
using System.Linq;
using Dorvolin;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Dorvolin.Tests {
    public class StartTests {

        [Fact]
        public void PreloadHolderCarriesTheAppsComponents() {
            // World.Holder starts the app on first use, so this test also sees the thumbs folder
            // that startup creates under persistentDataPath.
            var holder = World.Holder<ApplicationController>().gameObject;
            // Components are looked up by their namespaced type name as a string, so renaming or
            // moving one of these classes makes this lookup return null.
            Assert.All(new[] { "ApplicationController", "NativeOSBridge", "PrefabManager", "SettingsManager", "DatabaseManager", "VideoLibrary", "DontDestroy" },
                name => Assert.NotNull(holder.GetComponent("Dorvolin." + name)));
            Assert.True(Directory.Exists(Path.Combine(Application.persistentDataPath, "thumbs")));
            // The EventSystem is found by object name, and its threshold is expected to be 15; the
            // next test gives the density table that yields these values.
            Assert.Equal(15, GameObject.Find("EventSystem").GetComponent<EventSystem>().pixelDragThreshold);
        }

        [Fact]
        public void DragThresholdRisesWithTheScreensDensity() {
            World.Open("Menu");
            // For each density, a fresh EventSystem with the corrector is created and one frame is
            // run before the threshold is read. The expected mapping is 0 → 5, 320 → 10, 480 → 15
            // and 640 → 20, so an unreported density of 0 still gets a usable threshold.
            var thresholds = new[] { 0f, 320, 480, 640 }.Select(dpi => {
                Screen.dpi = dpi;
                var events = new GameObject("Events", typeof(EventSystem), typeof(DeviceDependentDragCorrector));
                Engine.Frame();
                return events.GetComponent<EventSystem>().pixelDragThreshold;
            }).ToArray();
            Assert.Equal(new[] { 5, 10, 15, 20 }, thresholds);
        }

        [Fact]
        public void FavoriteVRModeAndVolumeLastBetweenRuns() {
            // A single 65-second video whose name carries a 180 side-by-side code; its name later
            // shows up as the tile title.
            var folder = World.Folder("restart", "beach_180x180_3dh:65");
            // Both runs get this as XDG_DATA_HOME, so whatever the first run saves is what the
            // second one loads.
            var home = Path.Combine(World.Root, "home");
            var example = "exec " + Path.Combine(AppContext.BaseDirectory, "Example.dll") + " " + folder;
            var tile = "Canvas/Items/Item0/VRThumbnailPrefabBig(Clone)/";
            // The first run favorites the first tile, plays it, looks around, points the volume
            // bar to 0, goes back, switches the cardboard mode, then quits.
            var first = World.Run("dotnet", example, "click Canvas/OpenVRMenu\nclick " + tile + "FavIconButton\nclick " + tile + "PlayButton\n"
                + "look 5 0\nlook 45 0\nlook 25 0\npoint VRCanvas/VRControlPanel/VolumeBar 0\nback\nclick Canvas/CardboardIcon\nquit\n", home);
            Assert.StartsWith("== Menu ==", first);
            Assert.Contains("Mute [uv (0.5, 0, 0.5, 1)]", first);
            var thumbs = Path.Combine(home, "Dorvolin", "thumbs");
            // Exactly one cached thumbnail exists after the first run.
            Assert.Single(Directory.GetFiles(thumbs));

            var second = World.Run("dotnet", example, "click Canvas/OpenVRMenu\nclick Canvas/SwitchViewPanel/Favorites\nclick " + tile + "PlayButton\n", home);
            // The output begins with the screen marker, so index 0 is empty and screens[2], [3]
            // and [4] are the dumps that follow the three commands in order.
            var screens = second.Split("== ");
            Assert.Contains("CardboardIcon [uv (0, 0, 0.5, 1)]", screens[2]);
            Assert.Contains("Title [\"beach_180x180_3dh\"]", screens[3]);
            Assert.Contains("FavIconButton [sprite favorite]", screens[3]);
            Assert.Contains("VolumeBar [value 0]", screens[4]);
            // The count is still one, so the second run reused the cached thumbnail instead of
            // writing another.
            Assert.Single(Directory.GetFiles(thumbs));
        }
    }
}
