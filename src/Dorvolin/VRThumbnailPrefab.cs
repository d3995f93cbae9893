/*
 * Shows one video in a grid tile: title, duration, favorite and projection icons, and thumbnail,
 * fading in and out as the menu assigns videos. SetData compares the new entry with the current
 * one and starts HideAndShowCanvas, which fades the canvas group out, fills the fields and loads
 * the thumbnail from disk. When no thumbnail file exists, it runs CreateThumbnail as a background
 * task through the CielaSpike extensions, switching to the Unity thread only to toggle the
 * progress indicator. It then loads the created file or an image packaged with the app. A later
 * SetData that changes the video stops all coroutines and cancels a running creation task first,
 * so the latest assignment wins.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.IO;
using CielaSpike;

namespace Dorvolin {
    public class VRThumbnailPrefab : MonoBehaviour {
        [SerializeField]
        public Sprite favoriteSprite;
        [SerializeField]
        public Sprite noFavoriteSprite;

        /// <summary>
        /// Current video, or null for an empty tile; SetData compares it with the incoming one by
        /// FullPath.
        /// </summary>
        public VideoInfo videoInfo { get; private set; }

        private Text title;
        private Text duration;
        private RawImage thumb;
        private Image favIcon;
        private RawImage projectionIcon;
        private GameObject playButton;
        private GameObject progressIndicator;
        private CanvasGroup canvasGroup;

        /// <summary>
        /// Background thumbnail generation for the current video, kept so a later SetData can
        /// cancel it.
        /// </summary>
        private Task thumbnailCreationTask;

        /// <summary>
        /// Indexed by frame position in the projection icon's texture strip. The first match wins,
        /// so 360 maps to frame 0 and 180 to frame 2.
        /// </summary>
        private readonly VideoVRFormat.ProjectionMode[] projectionModes = new VideoVRFormat.ProjectionMode[] { VideoVRFormat.ProjectionMode.EQUIRECT_360, VideoVRFormat.ProjectionMode.EQUIRECT_360, VideoVRFormat.ProjectionMode.EQUIRECT_180, VideoVRFormat.ProjectionMode.EQUIRECT_180 };

        void Awake() {
            this.title = this.transform.Find("Title").GetComponent<Text>();
            this.thumb = this.transform.Find("Thumbnail").GetComponent<RawImage>();
            this.favIcon = this.transform.Find("FavIconButton").GetComponent<Image>();
            this.duration = this.transform.Find("Duration").GetComponent<Text>();
            this.projectionIcon = this.transform.Find("VideoProjectionIcon").GetComponent<RawImage>();
            this.progressIndicator = this.transform.Find("Circle Progress Indicator").gameObject;
            this.playButton = this.transform.Find("PlayButton").gameObject;
            this.canvasGroup = transform.GetComponent<CanvasGroup>();
            if (this.canvasGroup == null) {
                throw new UnityException("Canvas group needed for hiding and showing thumbnail");
            }
            // Tiles start invisible and without a progress indicator until SetData gives them a
            // video.
            this.canvasGroup.alpha = 0f;
            this.progressIndicator.SetActive(false);
        }

        void Start() {

        }

        /// <summary>
        /// Compares the old and new video to pick the fade: in, out, or out and then in. The same
        /// path again, or no video again, leaves the tile and its running fade untouched.
        /// </summary>
        public void SetData(VideoInfo videoInfo) {
            if ((this.videoInfo == null && videoInfo == null) || (this.videoInfo != null && videoInfo != null && this.videoInfo.FullPath.Equals(videoInfo.FullPath))) {
                return;
            }
            // Stops any running HideAndShowCanvas and its fades before new ones start.
            this.StopAllCoroutines();

            // Stop previous creating thumbnail processes (happens when user switched quickly between video lists)
            if (this.thumbnailCreationTask != null && this.thumbnailCreationTask.State == TaskState.Running) {
                this.thumbnailCreationTask.Cancel();
                this.progressIndicator.SetActive(false);
                this.thumb.texture = null;
            }

            // New video on an empty tile: fade in only. Video removed: fade out only, leaving the
            // old texts in place. Different video: fade out, fill in the new data, fade in.
            if (this.videoInfo == null && videoInfo != null) {
                // Adding VideoInfo
                this.videoInfo = videoInfo;
                this.StopAllCoroutines();
                this.StartCoroutine(HideAndShowCanvas(true, false));
            } else if (this.videoInfo != null && videoInfo == null) {
                // Removing VideoInfo
                this.videoInfo = videoInfo;
                this.StopAllCoroutines();
                this.StartCoroutine(HideAndShowCanvas(false, true));
            } else if (this.videoInfo != null && videoInfo != null) {
                if (!this.videoInfo.FullPath.Equals(videoInfo.FullPath)) {
                    this.videoInfo = videoInfo;
                    this.StopAllCoroutines();
                    this.StartCoroutine(HideAndShowCanvas(true, true));
                }
            }
        }

        /// <summary>
        /// FadeCanvas is always started by name, because StopCoroutine with a string only stops
        /// coroutines that were started with that string.
        /// </summary>
        private IEnumerator HideAndShowCanvas(bool fadeIn, bool fadeOut) {
            // Stop eventually running "FadeCanvas"
            this.StopCoroutine("FadeCanvas");

            if (fadeOut) {
                // Waiting on the nested coroutine finishes the fade-out before the texts change.
                yield return this.StartCoroutine("FadeCanvas", false);
            }

            // The null check covers a removed video, which has nothing to show after fading out.
            if (fadeIn && this.videoInfo != null) {
                this.title.text = this.videoInfo.Title;
                this.duration.text = GetTextRepresentationOfDuration(this.videoInfo.Duration);
                this.SetFavoriteIcon();
                this.SetProjectionIcon();

                // The 2x2 size is a placeholder, since LoadImageIntoTexture resizes the texture to
                // the image. The old texture is released first.
                if (this.thumb.texture != null) {
                    Destroy(this.thumb.texture);
                }
                var tex = new Texture2D(2, 2);
                string filename = null;

                // Existing thumbnail: load it, then fade the whole tile in with the image already
                // visible.
                if (File.Exists(this.videoInfo.PathToThumbnail)) {
                    filename = "file://" + this.videoInfo.PathToThumbnail;
                    WWW www = new WWW(filename);
                    // Yielding the WWW suspends the coroutine until the file has been read.
                    yield return www;
                    if (String.IsNullOrEmpty(www.error)) {
                        www.LoadImageIntoTexture(tex);
                    } else {
                        Debug.LogError("Unable to load thumbnail image " + filename);
                    }
                    this.thumb.texture = tex;
                    // An interrupted generation may have left the thumbnail transparent.
                    this.thumb.color = new Color(this.thumb.color.r, this.thumb.color.g, this.thumb.color.b, 1f);
                    this.playButton.SetActive(true);

                    yield return this.StartCoroutine("FadeCanvas", true);
                } else {
                    // No thumbnail yet: fade the tile in with an invisible image and no play
                    // button, generate the thumbnail in the background, then load it and fade only
                    // the image in.
                    this.thumb.texture = null;
                    this.thumb.color = new Color(this.thumb.color.r, this.thumb.color.g, this.thumb.color.b, 0f);
                    this.playButton.SetActive(false);

                    yield return this.StartCoroutine("FadeCanvas", true);

                    // The coroutine body runs on a worker thread; the task is stored so SetData
                    // can cancel it.
                    this.StartCoroutineAsync(this.CreateThumbnail(this.videoInfo), out this.thumbnailCreationTask);
                    yield return StartCoroutine(this.thumbnailCreationTask.Wait());

                    // CreateThumbnail sets PathToThumbnail on this same VideoInfo, so this check
                    // sees the newly created file. Without a file, the packaged image is loaded
                    // instead.
                    if (this.videoInfo.PathToThumbnail != null && File.Exists(this.videoInfo.PathToThumbnail)) {
                        filename = "file://" + this.videoInfo.PathToThumbnail;
                    } else {
                        filename = "jar:file://" + Application.dataPath + "!/assets/no_thumb.png";
                    }

                    WWW www = new WWW(filename);
                    yield return www;
                    if (String.IsNullOrEmpty(www.error)) {
                        www.LoadImageIntoTexture(tex);
                    } else {
                        Debug.LogError("Unable to load thumbnail image " + filename);
                    }
                    this.thumb.texture = tex;
                    this.playButton.SetActive(true);

                    yield return this.StartCoroutine(this.FadeThumbnailIn());
                }
            }
        }

        /// <summary>
        /// Unity objects are only touched after JumpToUnity. The library call between JumpBack and
        /// the next JumpToUnity runs off the main thread.
        /// </summary>
        private IEnumerator CreateThumbnail(VideoInfo videoInfo) {
            yield return Ninja.JumpToUnity;
            this.progressIndicator.SetActive(true);
            yield return Ninja.JumpBack;

            Grid.videoLib.CreateThumbnail(videoInfo);

            yield return Ninja.JumpToUnity;
            this.progressIndicator.SetActive(false);
        }

        /// <summary>
        /// Works in whole seconds, dropping leftover milliseconds. 3725000 ms gives 3725 s, so 5
        /// seconds, then 62 minutes, so 2 minutes and 1 hour: 1:02:05. 65000 ms gives 1:05 with no
        /// hour part, and 10 hours or more gives the fixed text &gt;9:59:59.
        /// </summary>
        private string GetTextRepresentationOfDuration(long milliseconds) {
            long totalSeconds = milliseconds / 1000;

            int seconds = (int)totalSeconds % 60;
            totalSeconds = totalSeconds / 60;

            int minutes = (int)totalSeconds % 60;
            totalSeconds = totalSeconds / 60;

            int hours = (int)totalSeconds;

            if (hours > 9) {
                return ">9:59:59";
            } else if (hours > 0) {
                return String.Empty + hours + ":" + (minutes < 10 ? "0" : String.Empty) + minutes + ":" + (seconds < 10 ? "0" : String.Empty) + seconds;
            }

            return String.Empty + minutes + ":" + (seconds < 10 ? "0" : String.Empty) + seconds;
        }

        public void OnFavoriteClick() {
            if (this.videoInfo == null) {
                return;
            }
            // The flag is toggled on the VideoInfo and saved at once, so the favorites view sees
            // it on its next scan.
            this.videoInfo.Favorite = !this.videoInfo.Favorite;
            Grid.videoLib.UpdateFavorite(this.videoInfo);
            this.SetFavoriteIcon();
        }

        private void SetFavoriteIcon() {
            if (this.videoInfo.Favorite) {
                this.favIcon.sprite = this.favoriteSprite;
            } else {
                this.favIcon.sprite = this.noFavoriteSprite;
            }
        }

        private void SetProjectionIcon() {
            if (this.videoInfo.VRFormat != null) {
                for (int i = 0; i < this.projectionModes.Length; i++) {
                    if (this.projectionModes[i] == this.videoInfo.VRFormat.projectionMode) {
                        Rect newUV = new Rect(this.projectionIcon.uvRect);
                        // Moves the strip by whole frames; a frame width of 0.25 at index 2 gives
                        // x = 0.5.
                        newUV.x = i * this.projectionIcon.uvRect.width;
                        this.projectionIcon.uvRect = newUV;
                        this.projectionIcon.gameObject.SetActive(true);
                        return;
                    }
                }
            }
            
            // The icon is hidden when there is no format or when its projection is not one of the
            // listed modes.
            this.projectionIcon.gameObject.SetActive(false);
        }

        public void OnPlayClick() {
            if (this.videoInfo == null) {
                return;
            }
            Grid.appController.OpenVideoPlayer(this.videoInfo);
        }

        private IEnumerator FadeCanvas(bool fadeIn) {
            // A speed of 0.5 gives a rate of 2 alpha per second, so a full fade takes about half a
            // second; the sign sets the direction.
            var speed = 0.5f * (fadeIn ? 1 : -1);
            var fadingSpeed = 1f / speed;

            var canvasAlpha = this.canvasGroup.alpha;
            // The unclamped local value lets the loop end once it passes 0 or 1, while the canvas
            // group itself stays within 0 to 1.
            while ((canvasAlpha >= 0f && !fadeIn) || (canvasAlpha <= 1f && fadeIn)) {
                canvasAlpha += Time.deltaTime * fadingSpeed;
                this.canvasGroup.alpha = Mathf.Clamp(canvasAlpha, 0f, 1f);
                yield return null;
            }
        }

        private IEnumerator FadeThumbnailIn() {
            var alpha = this.thumb.color.a;
            while (alpha <= 1f) {
                // Goes from fully transparent to opaque in about 0.3 seconds.
                alpha += Time.deltaTime / 0.3f;
                this.thumb.color = new Color(this.thumb.color.r, this.thumb.color.g, this.thumb.color.b, alpha);
                yield return null;
            }
        }
    }
}
