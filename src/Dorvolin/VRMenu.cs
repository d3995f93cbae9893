/*
 * Drives a paged video browser. Awake finds the canvas, its two raycasters and the navigation and
 * switch panels, then puts one thumbnail tile into each Image under the Items object. Start
 * applies the saved VR setting and loads the full list. After that, ShowAllVideos or ShowFavorites
 * replaces videoInfos, resets to page 1 and recomputes maxPage. ShowDataSet gives each tile one
 * entry of the current page, or null past the end of the list, then refreshes the navigation
 * buttons and page label from currentPage and maxPage. SetCardboardMode keeps one of the two
 * raycasters enabled, matching VR mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

namespace Dorvolin {
    public class VRMenu : MonoBehaviour {
        /// <summary>
        /// One tile per grid slot; its Count is the page size used by every paging calculation.
        /// </summary>
        private List<VRThumbnailPrefab> prefabItems;
        private List<VideoInfo> videoInfos;
        /// <summary>
        /// 1-based page number, kept between 1 and maxPage by NextPage and PreviousPage. The one
        /// exception is an empty list, where maxPage is 0.
        /// </summary>
        private int currentPage;
        private int maxPage;

        /// <summary>
        /// The cardboard icon texture holds two images side by side. These rects select the left
        /// half when VR is off and the right half when VR is on.
        /// </summary>
        private readonly Rect leftHalfUV = new Rect(0f, 0f, 0.5f, 1f);
        private readonly Rect rightHalfUV = new Rect(0.5f, 0f, 0.5f, 1f);
        private RawImage cardboardIcon;

        private GameObject activateNoVRControlPanel;
        private GvrPointerGraphicRaycaster canvasRaycastVR;
        private GraphicRaycaster canvasRaycastNoVR;

        private Button navigationLeftButton;
        private Text navigationPageText;
        private Button navigationRightButton;

        private GameObject allVideosSwitch;
        private GameObject favoritesSwitch;
        private Sprite[] switchButtonSprites;

        private int tiles;

        void Awake() {
            // Exactly four sprites are required. The all-videos switch uses index 0 when clickable
            // and 2 when selected; the favorites switch uses 1 and 3.
            this.switchButtonSprites = Resources.LoadAll<Sprite>("btn_switch");
            if (this.switchButtonSprites == null || this.switchButtonSprites.Length != 4) {
                throw new UnityException("Sprite array for the switch button " + (this.switchButtonSprites == null ? " is not given" : " has an incorrect length"));
            }

            var c = GameObject.Find("Canvas");
            if (c == null) {
                throw new UnityException("Canvas needs to be given because we need to change its raycaster programmatically");
            }

            // Both raycasters must sit on the same canvas, because SetCardboardMode enables one
            // and disables the other.
            this.canvasRaycastNoVR = c.GetComponent<GraphicRaycaster>();
            this.canvasRaycastVR = c.GetComponent<GvrPointerGraphicRaycaster>();
            if (this.canvasRaycastNoVR == null || this.canvasRaycastVR == null) {
                throw new UnityException("Canvas needs two raycasters to switch them programmatically in non-VR- and VR-mode");
            }

            this.cardboardIcon = GameObject.Find("CardboardIcon").GetComponent<RawImage>();
            this.activateNoVRControlPanel = GameObject.Find("ActivateControlPanel");

            // GetComponentsInChildren also returns an Image on Items itself. The array is taken
            // before any tile is instantiated, so Images inside the new tiles are not counted as
            // slots.
            var items = GameObject.Find("Items").GetComponentsInChildren<Image>();
            this.prefabItems = new List<VRThumbnailPrefab>();

            for (int i = 0; i < items.Length; i++) {
                // The first two slots get the big tile prefab and all others get the small one;
                // each tile is created under its slot's transform.
                var pi = i == 0 || i == 1 ? Grid.prefabManager.InstantiateGameObject("Prefabs/VRThumbnailPrefabBig", items[i].transform, false) : Grid.prefabManager.InstantiateGameObject("Prefabs/VRThumbnailPrefabSmall", items[i].transform, false);
                this.prefabItems.Add(pi.GetComponent<VRThumbnailPrefab>());
            }

            var navigationPanel = GameObject.Find("NavigationPanel");
            if (navigationPanel == null) {
                throw new UnityException("Navigation panel is missing");
            }
            this.navigationLeftButton = navigationPanel.transform.FindChild("NavLeft").GetComponent<Button>();
            this.navigationPageText = navigationPanel.transform.FindChild("Page").GetComponent<Text>();
            this.navigationRightButton = navigationPanel.transform.FindChild("NavRight").GetComponent<Button>();

            var switchViewPanel = GameObject.Find("SwitchViewPanel");
            if (switchViewPanel != null) {
                this.allVideosSwitch = switchViewPanel.transform.FindChild("AllVideos").gameObject;
                this.favoritesSwitch = switchViewPanel.transform.FindChild("Favorites").gameObject;
            }

            // If this view is reached from splash view, disable back button to video
            if (Grid.appController.currentVideoInfo == null) {
                var backButtonsPanel = GameObject.Find("BackButtonsPanel");
                if (backButtonsPanel != null) {
                    var backToVideoBtn = backButtonsPanel.transform.FindChild("BackToVideo").GetComponent<Button>();
                    backToVideoBtn.interactable = false;
                }
            }
        }

        void Start() {
            // Applies the stored VR setting to the viewer, the icon and the raycasters, then loads
            // all videos starting at page 1.
            this.SetCardboardMode(Grid.settings.VRModeEnabled);
            this.ShowAllVideos();
        }

        void Update() {
            // Polls the viewer's back button every frame and forwards a press to the app
            // controller.
            if (GvrViewer.Instance.BackButtonPressed) {
                Grid.appController.BackButtonPressed();
            }
        }

        #region UI callbacks

        public void BackToMenu() {
            // back to splashview
            Grid.appController.OpenMenu();
        }

        public void BackToVideo() {
            // Reopens the player with the last played video; Awake disables this button when there
            // is none.
            Grid.appController.OpenVideoPlayer(Grid.appController.currentVideoInfo);
        }

        public void ShowAllVideos() {
            // A limit of -1 returns every video, so the whole device list is paged locally.
            this.videoInfos = Grid.videoLib.GetVideoFilesFromDevice(-1);

            this.currentPage = 1;
            var itemsPerPage = this.prefabItems.Count;
            // Ceiling division: 10 videos with 6 tiles gives (10 + 5) / 6 = 2 pages, and an empty
            // list gives 0 pages.
            this.maxPage = (this.videoInfos.Count + itemsPerPage - 1) / itemsPerPage;
            this.ShowDataSet(this.currentPage);

            // The selected view's switch gets its selected sprite with black text and is made
            // non-interactable so it cannot be clicked again. The other switch is made clickable
            // again.
            this.allVideosSwitch.GetComponent<Image>().sprite = this.switchButtonSprites[2];
            this.allVideosSwitch.GetComponentInChildren<Text>().color = Color.black;
            this.allVideosSwitch.GetComponent<Button>().interactable = false;
            this.favoritesSwitch.GetComponent<Image>().sprite = this.switchButtonSprites[1];
            this.favoritesSwitch.GetComponentInChildren<Text>().color = Color.white;
            this.favoritesSwitch.GetComponent<Button>().interactable = true;
        }

        public void ShowFavorites() {
            this.videoInfos = new List<VideoInfo>();

            // Favorites are filtered from a fresh device scan, not from the current list, so flags
            // changed on tiles are read back from the database.
            var allVideos = Grid.videoLib.GetVideoFilesFromDevice(-1);
            var favorites = allVideos.FindAll(itm => { return itm.Favorite; });
            this.videoInfos.AddRange(favorites);

            this.currentPage = 1;
            var itemsPerPage = this.prefabItems.Count;
            this.maxPage = (this.videoInfos.Count + itemsPerPage - 1) / itemsPerPage;
            this.ShowDataSet(this.currentPage);

            this.allVideosSwitch.GetComponent<Image>().sprite = this.switchButtonSprites[0];
            this.allVideosSwitch.GetComponentInChildren<Text>().color = Color.white;
            this.allVideosSwitch.GetComponent<Button>().interactable = true;
            this.favoritesSwitch.GetComponent<Image>().sprite = this.switchButtonSprites[3];
            this.favoritesSwitch.GetComponentInChildren<Text>().color = Color.black;
            this.favoritesSwitch.GetComponent<Button>().interactable = false;
        }

        /// <summary>
        /// Pages are 1-based. With 6 tiles and 10 videos, page 2 starts at index 6: tiles 0-3 get
        /// videos 6-9 and tiles 4-5 get null, which fades them out. With no list yet the tiles stay
        /// as they are, but the navigation panel is still refreshed.
        /// </summary>
        private void ShowDataSet(int page) {
            if (this.videoInfos != null) {
                int itemsPerPage = this.prefabItems.Count;
                int i = (page - 1) * itemsPerPage;
                for (int k = 0; k < itemsPerPage; k++) {
                    VideoInfo videoInfo = null;
                    if (i + k < this.videoInfos.Count) {
                        videoInfo = this.videoInfos[i + k];
                    }
                    this.prefabItems[k].SetData(videoInfo);
                }
            }
            this.RefreshNavigationPanel();
        }

        public void NextPage() {
            if (this.currentPage < this.maxPage) {
                // The pre-increment makes the new page number both the stored value and the page
                // shown.
                this.ShowDataSet(++this.currentPage);
            }
        }

        public void PreviousPage() {
            if (this.currentPage > 1) {
                this.ShowDataSet(--this.currentPage);
            }
        }

        private void RefreshNavigationPanel() {
            this.navigationLeftButton.interactable = (this.currentPage > 1);
            this.navigationRightButton.interactable = (this.currentPage < this.maxPage);
            // An empty list shows 1 / 1 because maxPage is 0. Both arrows are then disabled, since
            // 1 is neither above 1 nor below 0.
            this.navigationPageText.text = this.currentPage + " / " + (this.maxPage == 0 ? 1 : this.maxPage);
        }

        public void ChangeCardboardMode() {
            // The setting is toggled first and the stored value is then applied, so the viewer and
            // UI follow the setting.
            Grid.settings.VRModeEnabled = !Grid.settings.VRModeEnabled;
            this.SetCardboardMode(Grid.settings.VRModeEnabled);
        }

        private void SetCardboardMode(bool enableVR) {
            GvrViewer.Instance.VRModeEnabled = enableVR;

            this.cardboardIcon.uvRect = enableVR ? this.rightHalfUV : this.leftHalfUV;
            
            // In VR the gaze pointer raycaster takes over and the non-VR control panel is hidden.
            // Otherwise the standard raycaster handles input and the panel is shown.
            if (enableVR) {
                this.activateNoVRControlPanel.SetActive(false);
                this.canvasRaycastNoVR.enabled = false;
                this.canvasRaycastVR.enabled = true;
            } else {
                this.activateNoVRControlPanel.SetActive(true);
                this.canvasRaycastNoVR.enabled = true;
                this.canvasRaycastVR.enabled = false;
            }
        }

        #endregion
    }
}
