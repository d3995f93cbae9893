/*
 * A shared fixture that starts the app once per test process, renders video folders with ffmpeg,
 * runs child processes and finds UI elements by scene path. Each Holder call goes through Start,
 * so the first lookup triggers startup. Parallel test runs are turned off for the assembly because
 * every test shares this one started app and its static settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Dorvolin;
using Dorvolin.Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorvolin.Tests {
    /// <summary>
    /// The app started once in this process from the example's preload scene, as Grid allows, with
    /// a folder of eight videos made by ffmpeg and a text file.
    /// </summary>
    public static class World {
        /// <summary>
        /// A unique temp directory per process; every folder and the data path are created under
        /// it.
        /// </summary>
        public static readonly string Root = Directory.CreateTempSubdirectory("vrplayer").FullName;
        /// <summary>
        /// Built during static initialization, so ffmpeg renders these eight videos the first time
        /// World is touched.
        /// </summary>
        public static readonly string Videos = Folder("videos", "arena_180x180_3dv:3", "beach_180x180_3dh:65", "city_tb:3", "dome_3dv:4",
            "mono_180x180:2", "flat_a:3", "flat_b:3", "plain:5");
        static bool started;

        public static void Start() {
            if (!started) {
                started = true;
                // A non-video file; the menu tests expect only the eight videos to be listed.
                File.WriteAllText(Path.Combine(Videos, "notes.txt"), "not a video");
                // Both paths must be set before Program.Start so that startup creates its thumbs
                // folder under Root/data.
                Application.dataPath = AppContext.BaseDirectory;
                Application.persistentDataPath = Directory.CreateDirectory(Path.Combine(Root, "data")).FullName;
                Program.Start(Videos, 500);
            }
        }

        // A new folder with videos given as "name:seconds".
        public static string Folder(string name, params string[] videos) {
            var folder = Directory.CreateDirectory(Path.Combine(Root, name)).FullName;
            foreach (var video in videos.Select(v => v.Split(':'))) {
                // Each entry is split at ':' into name and seconds, so an entry without a colon
                // throws; the 64x36 size is the width the thumbnail tests check.
                Run("ffmpeg", "-v error -f lavfi -i testsrc=duration=" + video[1] + ":size=64x36:rate=2 -pix_fmt yuv420p " + Path.Combine(folder, video[0] + ".mp4"));
            }
            return folder;
        }

        public static string Run(string program, string arguments, string input = "", string dataHome = null) {
            // Input is closed after writing so the child sees end of input, and output is read to
            // the end before WaitForExit so a full pipe cannot block the child.
            var start = new ProcessStartInfo(program, arguments) { RedirectStandardInput = true, RedirectStandardOutput = true };
            if (dataHome != null) {
                // Redirects where the child keeps its data; StartTests expects the cache at
                // dataHome/Dorvolin/thumbs.
                start.Environment["XDG_DATA_HOME"] = dataHome;
            }
            using (var process = Process.Start(start)) {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A non-zero exit code fails the calling test.
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        public static T Holder<T>() where T : Component {
            Start();
            return Scenes.Holder<T>();
        }

        // Opens a screen with the device's videos in folder and the VR mode given.
        public static void Open(string scene, string folder = null, bool vrMode = true, VideoInfo video = null) {
            // Folder and VR mode are set before the scene opens so the scene picks them up; a null
            // folder means the shared Videos folder.
            Holder<NativeOSBridge>().videoFolder = folder ?? Videos;
            Holder<SettingsManager>().VRModeEnabled = vrMode;
            var app = Holder<ApplicationController>();
            if (scene == "Videoplayer") {
                app.OpenVideoPlayer(video);
            } else if (scene == "VRMenu") {
                app.OpenVRMenu();
            } else {
                app.OpenMenu();
            }
            // Thirty frames let loading and fades finish before the active scene is checked.
            Engine.Settle(30);
            Assert.Equal(scene, SceneManager.GetActiveScene().name);
        }

        public static string Do(string command) {
            return Program.Command(command);
        }

        public static T Get<T>(string path) where T : Component {
            // GameObject.Find returns null for a missing or inactive object, so a wrong path ends
            // in a NullReferenceException here.
            return GameObject.Find(path).GetComponent<T>();
        }

        public static string Text(string path) {
            return Get<Text>(path).text;
        }

        public static string Tile(int i) {
            // Items 0 and 1 use the big tile prefab, and the rest use the small one.
            return "Canvas/Items/Item" + i + "/VRThumbnailPrefab" + (i < 2 ? "Big" : "Small") + "(Clone)";
        }
    }
}
