using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

namespace Dorvolin {
    /// <summary>
    /// Opens the app's screens and holds the video that the player shows.
    /// </summary>
    public class ApplicationController : MonoBehaviour {
        public VideoInfo currentVideoInfo;
        public I18n i18n;

        void Awake() {
            this.i18n = new I18n(Resources.Load<TextAsset>("strings").text);
        }

        void Start() {
            this.OpenMenu();
        }

        public void OpenMenu() {
            // Without a current video the VR menu offers no way back to one.
            this.currentVideoInfo = null;
            SceneManager.LoadScene("Menu");
        }

        public void OpenVRMenu() {
            SceneManager.LoadScene("VRMenu");
        }

        public void OpenVideoPlayer(VideoInfo videoInfo) {
            this.currentVideoInfo = videoInfo;
            SceneManager.LoadScene("Videoplayer");
        }

        // One screen back: from the player to the VR menu, from the VR menu to the menu.
        public void BackButtonPressed() {
            var scene = SceneManager.GetActiveScene().name;
            if (scene == "Videoplayer") {
                this.OpenVRMenu();
            } else if (scene == "VRMenu") {
                this.OpenMenu();
            }
        }
    }

    /// <summary>
    /// The app's texts by key, read from "key=text" lines.
    /// </summary>
    public class I18n {
        private Dictionary<string, string> texts = new Dictionary<string, string>();

        public I18n(string lines) {
            foreach (var line in lines.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
                var parts = line.Split(new[] { '=' }, 2);
                this.texts[parts[0].Trim()] = parts[1].Trim();
            }
        }

        // An unknown key is shown as it is.
        public string __(string key) {
            string text;
            return this.texts.TryGetValue(key, out text) ? text : key;
        }
    }
}
