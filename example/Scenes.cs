// The host's part that Unity's scene and prefab files play: how each scene and prefab of the app
// is built, with just the objects the scripts look up and buttons wired to their callbacks.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Dorvolin.Example {
    /// <summary>
    /// Each scene is a builder method registered by name. The objects get exactly the names and
    /// nesting that the scripts and the text commands look up by path.
    /// </summary>
    public static class Scenes {

        public static void Register(string videoFolder, float dpi) {
            // The DPI is set before any scene is built. Its default from Program is 0.
            Screen.dpi = dpi;
            // The lambda captures the folder, so the preload scene gets it without a shared field.
            SceneManager.AddScene("Preload", () => Preload(videoFolder));
            SceneManager.AddScene("Menu", Menu);
            SceneManager.AddScene("VRMenu", VRMenu);
            SceneManager.AddScene("Videoplayer", Videoplayer);
            // Both thumbnail sizes are close to 16:9, for example 400 by 225.
            Resources.AddPrefab("Prefabs/VRThumbnailPrefabBig", () => Thumbnail("VRThumbnailPrefabBig", new Vector2(400, 225)));
            Resources.AddPrefab("Prefabs/VRThumbnailPrefabSmall", () => Thumbnail("VRThumbnailPrefabSmall", new Vector2(260, 146)));
        }

        // The app's components, which Grid finds on "__holder".
        public static T Holder<T>() where T : Component {
            // The holder is looked up again on each call. If "__holder" is not found, GetComponent
            // is called on null and throws.
            return GameObject.Find("__holder").GetComponent<T>();
        }

        static void Preload(string videoFolder) {
            var holder = new GameObject("__holder", typeof(ApplicationController), typeof(NativeOSBridge), typeof(PrefabManager),
                typeof(SettingsManager), typeof(DatabaseManager), typeof(VideoLibrary), typeof(DontDestroy));
            // The folder is only stored on the bridge here. If it is empty or not a directory, the
            // bridge returns an empty video list.
            holder.GetComponent<NativeOSBridge>().videoFolder = videoFolder;
            new GameObject("EventSystem", typeof(EventSystem), typeof(DeviceDependentDragCorrector), typeof(DontDestroy));
        }

        static void Menu() {
            var canvas = Child(null, "Canvas", typeof(Canvas), typeof(GraphicRaycaster));
            Child(canvas, "Title", typeof(Text)).GetComponent<Text>().text = "VR video player";
            // The lambda finds the controller only when clicked, not while the scene is built.
            Button(canvas, "OpenVRMenu", () => Holder<ApplicationController>().OpenVRMenu());
        }

        static void VRMenu() {
            var menu = new GameObject("VRMenu").AddComponent<VRMenu>();
            // Method groups bind each button to this scene's VRMenu instance. Only this canvas
            // carries the Gvr pointer raycaster as well as the plain one.
            var canvas = Child(null, "Canvas", typeof(Canvas), typeof(GraphicRaycaster), typeof(GvrPointerGraphicRaycaster));
            Button(canvas, "CardboardIcon", menu.ChangeCardboardMode, typeof(RawImage));
            Child(canvas, "ActivateControlPanel", typeof(Image));
            var items = Child(canvas, "Items");
            // Six item slots are made, Item0 to Item5.
            for (int i = 0; i < 6; i++) {
                Child(items, "Item" + i, typeof(Image));
            }
            var navigation = Child(canvas, "NavigationPanel");
            Button(navigation, "NavLeft", menu.PreviousPage);
            Child(navigation, "Page", typeof(Text));
            Button(navigation, "NavRight", menu.NextPage);
            var switchView = Child(canvas, "SwitchViewPanel");
            // Button returns its object, so the Label is nested under it, for example
            // "Canvas/SwitchViewPanel/AllVideos/Label".
            Child(Button(switchView, "AllVideos", menu.ShowAllVideos, typeof(Image)), "Label", typeof(Text)).GetComponent<Text>().text = "All videos";
            Child(Button(switchView, "Favorites", menu.ShowFavorites, typeof(Image)), "Label", typeof(Text)).GetComponent<Text>().text = "Favorites";
            var back = Child(canvas, "BackButtonsPanel");
            Button(back, "BackToVideo", menu.BackToVideo);
            Button(back, "BackToMenu", menu.BackToMenu);
        }

        /// <summary>
        /// The root is returned without a parent, ready for the prefab manager to clone under one.
        /// </summary>
        static GameObject Thumbnail(string name, Vector2 size) {
            var root = Child(null, name, typeof(CanvasGroup), typeof(VRThumbnailPrefab));
            ((RectTransform)root.transform).sizeDelta = size;
            var tile = root.GetComponent<VRThumbnailPrefab>();
            // The two sprites differ only in their texture names, "favorite" and "no_favorite".
            tile.favoriteSprite = Sprite.Create(new Texture2D(1, 1) { name = "favorite" }, new Rect(), new Vector2());
            tile.noFavoriteSprite = Sprite.Create(new Texture2D(1, 1) { name = "no_favorite" }, new Rect(), new Vector2());
            Child(root, "Title", typeof(Text));
            Child(root, "Thumbnail", typeof(RawImage));
            Button(root, "FavIconButton", tile.OnFavoriteClick, typeof(Image));
            Child(root, "Duration", typeof(Text));
            // One cell of the four-cell projection icon atlas.
            Child(root, "VideoProjectionIcon", typeof(RawImage)).GetComponent<RawImage>().uvRect = new Rect(0, 0, 0.25f, 1);
            Child(root, "Circle Progress Indicator", typeof(Image));
            Button(root, "PlayButton", tile.OnPlayClick, typeof(Image));
            return root;
        }

        static void Videoplayer() {
            // The media player and the five renderer objects are made first, so they already exist
            // when the Videoplayer component is added.
            new GameObject("MediaPlayer", typeof(MediaPlayerCtrl));
            foreach (var eye in new[] { "SphereLeftEye", "SphereRightEye", "HemisphereLeftEye", "HemisphereRightEye", "MovieCanvas" }) {
                new GameObject(eye, typeof(Renderer));
            }
            var player = new GameObject("Videoplayer").AddComponent<Videoplayer>();

            // The world canvas stands 2 m in front of the viewer, growing up from its bottom line.
            var vrCanvas = Child(null, "VRCanvas", typeof(Canvas));
            var rect = (RectTransform)vrCanvas.transform;
            rect.pivot = new Vector2(0.5f, 0);
            // With the pivot at the bottom centre and the position at z 2, the 2 by 1 canvas spans
            // x from -1 to 1 and y from 0 to 1.
            rect.sizeDelta = new Vector2(2, 1);
            rect.position = new Vector3(0, 0, 2);
            var vrPanel = Child(vrCanvas, "VRControlPanel", typeof(CanvasGroup));
            Controls(vrPanel, player);
            // The volume bar and mute icon exist only on the VR panel.
            Slider(vrPanel, "VolumeBar", player.SetVolume);
            Child(vrPanel, "Mute", typeof(RawImage));

            // The touch canvas has only the plain raycaster.
            var controlCanvas = Child(null, "ControlCanvas", typeof(Canvas), typeof(GraphicRaycaster));
            Button(controlCanvas, "ActivateControlPanel", player.ToggleControlPanel);
            Button(controlCanvas, "CardboardIcon", player.ChangeCardboardMode, typeof(RawImage));
            var panel = Child(Child(controlCanvas, "BottomPanel"), "ControlPanel", typeof(CanvasGroup));
            Child(panel, "VideoTitle", typeof(Text));
            // Both panels get children with the same names, so a lookup by name alone cannot tell
            // them apart. A full path such as "VRCanvas/VRControlPanel/PlayPause" picks one.
            Controls(panel, player);

            var tooltip = Child(null, "Tooltip", typeof(CanvasGroup));
            // The tooltip starts fully transparent.
            tooltip.GetComponent<CanvasGroup>().alpha = 0;
            Child(tooltip, "Text", typeof(Text));
        }

        // The player's controls, the same on the VR panel and on the touch panel.
        static void Controls(GameObject panel, Videoplayer player) {
            Button(panel, "PlayPause", player.PlayOrPause, typeof(RawImage));
            // Both seek buttons pass the same step of 10 to the player.
            Button(panel, "SeekBackward", () => player.SeekBackward(10));
            Button(panel, "SeekForward", () => player.SeekForward(10));
            Child(panel, "CurrentPosition", typeof(Text));
            Child(panel, "VideoDuration", typeof(Text));
            Slider(panel, "SeekBar", player.SetSeekBarValue);
            var modes = Child(panel, "VideoModePanel");
            Child(modes, "StereoModeIcon", typeof(Image));
            Button(modes, "VideoModeIcon", player.NextProjectionAndStereoMode, typeof(Image));
            Button(panel, "Recenter", player.Recenter);
            Button(panel, "BackToVRMenu", player.BackToVRMenu);
            Button(panel, "BackToMenu", player.BackToMenu);
        }

        static GameObject Child(GameObject parent, string name, params Type[] components) {
            // RectTransform always comes first in the component list, which is what makes the
            // RectTransform casts on new objects in this class valid.
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            // Passing false keeps the new object's local values. A null parent leaves it at the
            // scene root.
            go.transform.SetParent(parent == null ? null : parent.transform, false);
            return go;
        }

        // A slider that hands the clicked fraction to the given handler.
        static void Slider(GameObject parent, string name, UnityAction<float> handler) {
            var slider = Child(parent, name, typeof(Slider), typeof(VRSliderControl));
            ((RectTransform)slider.transform).sizeDelta = new Vector2(1, 0.05f);
            var control = slider.GetComponent<VRSliderControl>();
            // Each slider gets its own new event with one listener, so handlers are never shared
            // between sliders.
            control.handler = new SetSliderValueEvent();
            control.handler.AddListener(handler);
        }

        static GameObject Button(GameObject parent, string name, UnityAction onClick, params Type[] components) {
            // The Button component is added after any extra components the caller asks for.
            var go = Child(parent, name, components.Concat(new[] { typeof(Button) }).ToArray());
            go.GetComponent<Button>().onClick.AddListener(onClick);
            // The object is returned so that callers can nest labels or other children under the
            // button.
            return go;
        }
    }
}
