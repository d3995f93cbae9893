/*
 * Drives the VRMenu and Videoplayer scenes through World's commands (click, wait, point, look,
 * back). The tests check texts, which eye objects are active, texture crops, icons, panel alpha
 * and interactability, and stored formats. OpenBeach opens the 65-second beach_180x180_3dh video,
 * and in touch mode it clicks ActivateControlPanel so the panel is shown. Layout joins into one
 * string the state that a format change touches, so that the format cycle can be compared step by
 * step.
 */
using System.IO;
using System.Linq;
using Dorvolin;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Dorvolin.Tests {
    public class PlayerTests {
        /// <summary>
        /// Control names are appended to this path, so it ends in a slash; TrimEnd removes the
        /// slash where the panel itself is meant.
        /// </summary>
        const string Panel = "ControlCanvas/BottomPanel/ControlPanel/";

        static void OpenBeach(bool vrMode) {
            World.Holder<NativeOSBridge>().videoFolder = World.Videos;
            var beach = World.Holder<VideoLibrary>().GetVideoFilesFromDevice(-1).First(v => v.Title == "beach_180x180_3dh");
            World.Open("Videoplayer", vrMode: vrMode, video: beach);
            if (!vrMode) {
                World.Do("click ControlCanvas/ActivateControlPanel");
            }
        }

        static Material Eye(string name) {
            return World.Get<Renderer>(name).material;
        }

        // Active eye objects, the right eye's crop, both icons and the stored format.
        static string Layout() {
            // One of the three left-eye objects is expected to be active, and the first one found
            // in this order decides which right eye is read.
            var eyes = new[] { "SphereLeftEye", "HemisphereLeftEye", "MovieCanvas" }.Where(e => GameObject.Find(e) != null).ToArray();
            // For MovieCanvas, Replace changes nothing, so that object's own material is read.
            var right = eyes[0].Replace("Left", "Right");
            var size = new FileInfo(Path.Combine(World.Videos, "beach_180x180_3dh.mp4")).Length;
            return string.Join(" ", eyes) + " " + Eye(right).mainTextureScale + " " + Eye(right).mainTextureOffset + " "
                + World.Get<Image>(Panel + "VideoModePanel/VideoModeIcon").sprite.name + " " + World.Get<Image>(Panel + "VideoModePanel/StereoModeIcon").sprite.name
                + " " + World.Holder<DatabaseManager>().GetVRFormat("beach_180x180_3dh.mp4", size);
        }

        [Fact]
        public void PlaysTheChosenVideoAfterTheLoadingTooltip() {
            World.Open("VRMenu", vrMode: false);
            World.Get<Button>(World.Tile(1) + "/PlayButton").onClick.Invoke();
            // After one frame the chosen video is current and the loading tooltip shows; after
            // Engine.Settle(30) the tooltip is gone.
            Engine.Frame();
            Assert.Equal("beach_180x180_3dh", World.Holder<ApplicationController>().currentVideoInfo.Title);
            Assert.Equal("Loading video...", World.Text("Tooltip/Text"));
            Engine.Settle(30);
            Assert.Null(GameObject.Find("Tooltip"));

            World.Do("wait 3");
            // 1:05 is the 65 seconds the video was made with.
            Assert.Equal("0:03", World.Text(Panel + "CurrentPosition"));
            Assert.Equal("1:05", World.Text(Panel + "VideoDuration"));
            Assert.NotNull(GameObject.Find("HemisphereLeftEye"));
            Assert.Null(GameObject.Find("SphereLeftEye"));
            Assert.Null(GameObject.Find("MovieCanvas"));
            // For 180sbs each eye shows half the width: the left eye at offset 0 and the right eye
            // at 0.5.
            Assert.Equal("(0.5, 1) (0, 0)", Eye("HemisphereLeftEye").mainTextureScale + " " + Eye("HemisphereLeftEye").mainTextureOffset);
            Assert.Equal("(0.5, 1) (0.5, 0)", Eye("HemisphereRightEye").mainTextureScale + " " + Eye("HemisphereRightEye").mainTextureOffset);
        }

        [Fact]
        public void TouchPanelPausesSeeksAndHides() {
            OpenBeach(false);
            World.Do("click " + Panel + "PlayPause");
            // uvRect.x picks one half of the icon: 0 while paused, which the unchanged 0:00 after
            // wait 1 shows, and 0.5 once playing again.
            Assert.Equal(0, World.Get<RawImage>(Panel + "PlayPause").uvRect.x);
            World.Do("wait 1");
            Assert.Equal("0:00", World.Text(Panel + "CurrentPosition"));
            World.Do("click " + Panel + "PlayPause");
            Assert.Equal(0.5f, World.Get<RawImage>(Panel + "PlayPause").uvRect.x);
            World.Do("click " + Panel + "SeekForward");
            // Seeks move 10 seconds, and seeking back from 0:10 gives 0:00.
            Assert.Equal("0:10", World.Text(Panel + "CurrentPosition"));
            World.Do("click " + Panel + "SeekBackward");
            Assert.Equal("0:00", World.Text(Panel + "CurrentPosition"));
            World.Do("point " + Panel + "SeekBar 0.5");
            // Half of 65 seconds is 32.5, which shows as 0:32.
            Assert.Equal("0:32", World.Text(Panel + "CurrentPosition"));

            World.Do("click ControlCanvas/ActivateControlPanel");
            Assert.Equal(0, World.Get<CanvasGroup>(Panel.TrimEnd('/')).alpha);
            // Once the panel is hidden with alpha 0, its buttons can't be clicked, and Do reports
            // this with text starting "no button".
            Assert.StartsWith("no button", World.Do("click " + Panel + "PlayPause"));
        }

        [Fact]
        public void FormatCycleFollowsObjectsCropsIconsAndTheDatabase() {
            OpenBeach(false);
            var layouts = new string[7];
            // From 180sbs, seven clicks run the whole cycle (180tb, none, 360mono, 360sbs, 360tb,
            // 180mono) and come back to 180sbs.
            for (int i = 0; i < 7; i++) {
                World.Do("click " + Panel + "VideoModePanel/VideoModeIcon");
                layouts[i] = Layout();
                if (i == 1) {
                    // The flat format is what the VR menu shows, and BackToVideo returns to it.
                    World.Do("click " + Panel + "BackToVRMenu");
                    // The flat video's tile in the menu shows no projection icon.
                    Assert.Null(GameObject.Find(World.Tile(1) + "/VideoProjectionIcon"));
                    World.Do("click Canvas/BackButtonsPanel/BackToVideo");
                    Assert.Equal("beach_180x180_3dh", World.Text(Panel + "VideoTitle"));
                    // After returning, the touch panel is hidden again, so it is shown before the
                    // next click.
                    World.Do("click ControlCanvas/ActivateControlPanel");
                }
            }
            // Top-bottom halves the height, with scale (1, 0.5) and offset 0 for the right eye;
            // side-by-side halves the width, with the right eye at 0.5.
            Assert.Equal(new[] {
                "HemisphereLeftEye (1, 0.5) (0, 0) ic_projectionmodes_3 ic_stereomodes_1 180tb",
                "MovieCanvas (1, 1) (0, 0) ic_projectionmodes_4 ic_stereomodes_0 none",
                "SphereLeftEye (1, 1) (0, 0) ic_projectionmodes_0 ic_stereomodes_0 360mono",
                "SphereLeftEye (0.5, 1) (0.5, 0) ic_projectionmodes_1 ic_stereomodes_2 360sbs",
                "SphereLeftEye (1, 0.5) (0, 0) ic_projectionmodes_1 ic_stereomodes_1 360tb",
                "HemisphereLeftEye (1, 1) (0, 0) ic_projectionmodes_2 ic_stereomodes_0 180mono",
                "HemisphereLeftEye (0.5, 1) (0.5, 0) ic_projectionmodes_3 ic_stereomodes_2 180sbs" }, layouts);
        }

        [Fact]
        public void VRPanelTurnsToTheHeadWhenLookingDown() {
            OpenBeach(true);
            // The second angle of look is the yaw the canvas turns to (30 here); the first
            // downward look keeps the panel hidden until the view has been back up at 5 degrees.
            World.Do("look 45 30");
            Assert.Equal(0, World.Get<CanvasGroup>("VRCanvas/VRControlPanel").alpha);
            World.Do("look 5 0");
            World.Do("look 45 30");
            Assert.Equal(1, World.Get<CanvasGroup>("VRCanvas/VRControlPanel").alpha);
            Assert.Equal(30, GameObject.Find("VRCanvas").transform.rotation.eulerAngles.y, 3);
            // While the panel shows, the right eye uses offset 0 like the left one; once hidden it
            // goes back to 0.5.
            Assert.Equal("(0, 0)", Eye("HemisphereRightEye").mainTextureOffset.ToString());
            // The panel shows at 45 degrees but can only be used from 25 degrees.
            Assert.False(World.Get<CanvasGroup>("VRCanvas/VRControlPanel").interactable);
            World.Do("look 25 30");
            Assert.True(World.Get<CanvasGroup>("VRCanvas/VRControlPanel").interactable);

            World.Do("point VRCanvas/VRControlPanel/VolumeBar 0");
            // Volume 0 moves the mute icon to its second half and stores a volume of 0; the next
            // line raises it to 1 again.
            Assert.Equal(0.5f, World.Get<RawImage>("VRCanvas/VRControlPanel/Mute").uvRect.x);
            Assert.Equal(0, World.Holder<SettingsManager>().PlaybackVolume);
            World.Do("point VRCanvas/VRControlPanel/VolumeBar 1");
            World.Do("point VRCanvas/VRControlPanel/SeekBar 0.5");
            Assert.Equal("0:32", World.Text("VRCanvas/VRControlPanel/CurrentPosition"));

            World.Do("look 5 0");
            Assert.Equal(0, World.Get<CanvasGroup>("VRCanvas/VRControlPanel").alpha);
            Assert.Equal("(0.5, 0)", Eye("HemisphereRightEye").mainTextureOffset.ToString());
        }

        [Fact]
        public void ErrorsShowTheirTexts() {
            var folder = World.Folder("gone", "gone:2");
            World.Open("VRMenu", folder);
            File.Delete(Path.Combine(folder, "gone.mp4"));
            // The file was deleted after the menu listed it, so playing it shows the read error.
            World.Do("click " + World.Tile(0) + "/PlayButton");
            Assert.Equal("The video can't be read. Is it still there?", World.Text("Tooltip/Text"));

            // notes.txt gets whatever format its name suggests, and the player rejects it with the
            // unsupported-format text.
            var text = new VideoInfo() { FullPath = Path.Combine(World.Videos, "notes.txt"), Title = "notes", VRFormat = VideoVRFormat.GuessFromFilename("notes.txt") };
            World.Open("Videoplayer", video: text);
            Assert.Equal("This video format is not supported.", World.Text("Tooltip/Text"));
        }

        [Fact]
        public void BackButtonsAndRecenterLeaveThePlayer() {
            OpenBeach(false);
            World.Do("look 10 40");
            World.Do("click " + Panel + "Recenter");
            // After a look at yaw 40, Recenter brings the head's yaw back to 0.
            Assert.Equal(0, GvrViewer.Instance.HeadPose.Orientation.eulerAngles.y, 3);

            // back leaves the player for VRMenu, and BackToVideo reopens the same video.
            World.Do("back");
            Assert.Equal("VRMenu", SceneManager.GetActiveScene().name);
            World.Do("click Canvas/BackButtonsPanel/BackToVideo");
            Assert.Equal("beach_180x180_3dh", World.Text(Panel + "VideoTitle"));
            World.Do("click ControlCanvas/ActivateControlPanel");
            World.Do("click " + Panel + "BackToMenu");
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            // Going back to Menu clears the current video.
            Assert.Null(World.Holder<ApplicationController>().currentVideoInfo);
        }

        [Fact]
        public void SliderClickBecomesAFractionAlongItsLongerAxis() {
            World.Open("Menu");
            float clicked = -1;
            // A slider 2 wide and 0.1 tall, so its longer axis is x and the click fraction is
            // measured along it.
            var slider = new GameObject("TestSlider", typeof(RectTransform), typeof(Slider), typeof(VRSliderControl));
            ((RectTransform)slider.transform).sizeDelta = new Vector2(2, 0.1f);
            slider.GetComponent<VRSliderControl>().handler = new SetSliderValueEvent();
            slider.GetComponent<VRSliderControl>().handler.AddListener(value => clicked = value);
            World.Do("point TestSlider 0.25");
            Assert.Equal(0.25f, clicked, 3);
            // After a -90 degree turn about y, local x runs along world z, yet 0.75 still maps
            // back to 0.75.
            slider.transform.rotation = Quaternion.Euler(0, -90, 0);
            World.Do("point TestSlider 0.75");
            Assert.Equal(0.75f, clicked, 3);
            // Half a turn, 2 m away as the VR canvas stands: the slider runs toward negative x.
            slider.transform.position = new Vector3(0, 0, 2);
            slider.transform.rotation = Quaternion.Euler(0, 180, 0);
            World.Do("point TestSlider 0.25");
            Assert.Equal(0.25f, clicked, 3);
        }
    }
}
