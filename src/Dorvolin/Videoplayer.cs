/*
 * Plays one video and drives its controls in both headset and flat-screen modes. Awake finds the
 * media player, the sphere, hemisphere and flat-canvas display objects and both control panels,
 * subscribes to player events and starts loading the path from the current video info; Start then
 * plays it and applies the saved volume and headset mode. SetProjectionMode chooses the display
 * objects and SetStereoMode crops each eye's texture, both reading the format stored on the
 * current video info. SetCardboardMode points shared widget fields at one panel's widgets, which
 * Update refreshes each frame, and fades run as coroutines that are stopped before each restart.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using System.Collections;

namespace Dorvolin
{
    
public class Videoplayer : MonoBehaviour
{
		/// <summary>
		/// Awake sets this to the first MediaPlayerCtrl in the scene when it is not already set,
		/// and throws if there is none.
		/// </summary>
		MediaPlayerCtrl mediaPlayer;
		/// <summary>
		/// Objects that currently receive the left and right eye images; SetProjectionMode sets
		/// them and SetStereoMode reads their renderers, and in flat mode both refer to
		/// movieCanvas.
		/// </summary>
		GameObject leftEye;
		GameObject rightEye;
		GameObject movieCanvas;

        /// <summary>
        /// Found by name in Awake, which throws if any of these or movieCanvas is missing;
        /// SetProjectionMode activates the pair that matches the projection mode.
        /// </summary>
        GameObject leftEyeSphere;
        GameObject rightEyeSphere;
        GameObject leftEyeHemisphere;
        GameObject rightEyeHemisphere;

        Canvas vrCanvas;
        /// <summary>
        /// Canvas position after Awake has lowered it; Update restores it before each yaw rotation
        /// so that turns do not add up across showings.
        /// </summary>
        Vector3 vrCanvasPosition;

        /// <summary>
        /// Points at the headset or flat-panel button, as chosen by SetCardboardMode; its texture
        /// holds two icons side by side, and Update picks the right half while playing and the left
        /// half otherwise.
        /// </summary>
        RawImage playPauseButton;

        RawImage vrPlayPauseButton;
        RawImage noVRPlayPauseButton;

        /// <summary>
        /// Like playPauseButton, these point at one panel's icons and are switched by
        /// SetCardboardMode; SetProjectionIcons sets their sprites.
        /// </summary>
        Image projectionModeIcon;
        Image stereoModeIcon;

        /// <summary>
        /// Awake requires exactly five projection sprites and three stereo sprites, because
        /// SetProjectionIcons indexes them as 0 to 4 and 0 to 2.
        /// </summary>
        Sprite[] projectionModeSprites;
        Sprite[] stereoModeSprites;
        /// <summary>
        /// Position of the format now shown in the parallel stereoModes and projectionModes tables;
        /// NextProjectionAndStereoMode steps from it, and SetProjectionIcons sets it, to 0 when no
        /// entry matches.
        /// </summary>
        int currentVRFormatIndex = 0;

        Image vrProjectionModeIcon;
        Image noVRProjectionModeIcon;

        Image vrStereoModeIcon;
        Image noVRStereoModeIcon;

        /// <summary>
        /// Position text of the active panel, chosen by SetCardboardMode and rewritten on every
        /// Update.
        /// </summary>
        Text videoPositionText;

        Text vrVideoPositionText;
        Text noVRVideoPositionText;


        Text videoDurationText;

        Text vrVideoDurationText;
        Text noVRVideoDurationText;

        /// <summary>
        /// Seek bar of the active panel; Update copies the player's seek bar value into it each
        /// frame.
        /// </summary>
        Slider videoSeekBar;

        Slider vrVideoSeekBar;
        Slider noVRVideoSeekBar;

        /// <summary>
        /// Volume slider of the headset panel; SetVolume writes the applied volume back to it.
        /// </summary>
        Slider volumeBar;

        /// <summary>
        /// Each panel is shown and hidden through its group's alpha, interactable and
        /// blocksRaycasts, which the hide and fade methods set together.
        /// </summary>
        CanvasGroup vrCanvasGroup;
        CanvasGroup noVRCanvasGroup;

        /// <summary>
        /// Object that opens the flat control panel; SetCardboardMode enables it only in flat mode.
        /// </summary>
        GameObject activateNoVRControlPanel;

        /// <summary>
        /// Becomes true only when a fade-in of the headset panel finishes, so Update still treats
        /// the panel as hidden while that fade runs.
        /// </summary>
        bool vrControlPanelShown = false;
        bool vrControlPanelShowAllowed = false; //to avoid showing the panel directly at the beginning, when the heads looks down
        /// <summary>
        /// Set true when a flat-panel fade-in ends, and false when a fade-out ends or the panel is
        /// hidden at once; ToggleControlPanel branches on it.
        /// </summary>
        bool noVRControlPanelShown = false;

        /// <summary>
        /// UV rects that select the left or right half of a two-icon texture, shared by the
        /// play/pause, mute and cardboard icons.
        /// </summary>
        readonly Rect leftHalfUV = new Rect(0,0,0.5f,1);
        readonly Rect rightHalfUV = new Rect(0.5f,0,0.5f,1);
        /// <summary>
        /// Downward head pitch, in degrees, at which the headset panel's top edge sits; computed in
        /// Awake.
        /// </summary>
        float angleHidePanel;
		/// <summary>
		/// Downward pitch, in degrees, of the headset panel's bottom edge; the panel opens once the
		/// head pitches past it plus angleDifference.
		/// </summary>
		const float angleShowPanel = 35f;
		/// <summary>
		/// Margin in degrees added to the show angle and taken off the hide angle, so a head held
		/// near one threshold does not flip the panel back and forth.
		/// </summary>
		const float angleDifference = 2.5f;

        RawImage cardboardIcon;
        RawImage muteIcon;

		/// <summary>
		/// Tooltip object found by name in Awake; tooltipCoroutine holds its running fade so that a
		/// new message can stop it first.
		/// </summary>
		GameObject tooltip;
		Coroutine tooltipCoroutine;

        /// <summary>
        /// Stereo half of a table of selectable formats; entry i here and entry i in
        /// projectionModes form one format, giving mono, side-by-side and top-bottom for 360, the
        /// same three for 180, then flat.
        /// </summary>
        readonly VideoVRFormat.StereoMode[] stereoModes = new VideoVRFormat.StereoMode[]
        {
            VideoVRFormat.StereoMode.NONE,
            VideoVRFormat.StereoMode.SIDE_BY_SIDE,
            VideoVRFormat.StereoMode.TOP_BOTTOM,
            VideoVRFormat.StereoMode.NONE,
            VideoVRFormat.StereoMode.SIDE_BY_SIDE,
            VideoVRFormat.StereoMode.TOP_BOTTOM,
            VideoVRFormat.StereoMode.NONE
        };

        /// <summary>
        /// Must have the same length as stereoModes, which Awake checks.
        /// </summary>
        readonly VideoVRFormat.ProjectionMode[] projectionModes = new VideoVRFormat.ProjectionMode[]
        {
            VideoVRFormat.ProjectionMode.EQUIRECT_360,
            VideoVRFormat.ProjectionMode.EQUIRECT_360,
            VideoVRFormat.ProjectionMode.EQUIRECT_360,
            VideoVRFormat.ProjectionMode.EQUIRECT_180,
            VideoVRFormat.ProjectionMode.EQUIRECT_180,
            VideoVRFormat.ProjectionMode.EQUIRECT_180,
            VideoVRFormat.ProjectionMode.NONE
        };

        /// <summary>
        /// True while the headset panel is shown; SetStereoMode then gives the right eye the left
        /// eye's texture region, so both eyes see one image.
        /// </summary>
        bool force2DProjection = false;

        void Awake()
        {
            // An assigned player is reused, otherwise the first one found; with none, Awake
            // throws.
            if (mediaPlayer == null)
            {
                mediaPlayer = FindObjectOfType<MediaPlayerCtrl>();
                if (mediaPlayer == null)
                    throw new UnityException ("No Media Player Ctrl object in scene");
            }

            // Target slots for the eyes, index 0 left and index 1 right, filled by each
            // SetProjectionMode call.
            mediaPlayer.m_TargetMaterial = new GameObject [2];
            mediaPlayer.OnReady += OnReady;
            mediaPlayer.OnVideoFirstFrameReady += OnFirstFrameReady;
            mediaPlayer.OnEnd += OnEnd;
            mediaPlayer.OnVideoError += OnError;
            mediaPlayer.Stop();

            // Every format and the path read below come from this video info, so it must be set
            // before Awake runs.
            if (Grid.appController.currentVideoInfo == null)
            {
                throw new UnityException("No video info set");
            }
                
            leftEyeSphere = GameObject.Find("SphereLeftEye");
            rightEyeSphere = GameObject.Find("SphereRightEye");
            leftEyeHemisphere = GameObject.Find("HemisphereLeftEye");
            rightEyeHemisphere = GameObject.Find("HemisphereRightEye");

            movieCanvas = GameObject.Find("MovieCanvas");

            if (leftEyeSphere == null || rightEyeSphere == null || leftEyeHemisphere == null || rightEyeHemisphere == null || movieCanvas == null)
                throw new UnityException("Spheres or canvas are missing"); 
            
            GameObject vrControlPanel = GameObject.Find("VRControlPanel");
            if (vrControlPanel == null)
                throw new UnityException("No VR Control Panel in scene");
            vrCanvas = vrControlPanel.GetComponentInParent<Canvas>();
			RectTransform vrCanvasRectTransform = vrCanvas.GetComponent<RectTransform>();
			//just a vertical change, so pivot of y should be zero (bottom line)
			if(vrCanvasRectTransform.pivot.y != 0)
				throw new UnityException("Pivot of y should be set to zero (bottom line)!");
			//set height of middle of the canvas to halfway height of the viewer
			float newY = -1.0f * vrCanvas.transform.position.z * Mathf.Tan(angleShowPanel * Mathf.Deg2Rad);
			vrCanvas.transform.position = new Vector3(vrCanvas.transform.position.x, newY, vrCanvas.transform.position.z);
			//This position must be kept in mind
			vrCanvasPosition = vrCanvas.transform.position;
			//position in real world coordinates to get out the rotation angle, when the ControlPanel should disappear
			Vector3[] corners = new Vector3[4];
			vrCanvas.GetComponent<RectTransform>().GetWorldCorners(corners);
			// Example: a top-left corner at y = -1, z = 2 gives Atan2(-1, -2) ≈ -153.4°, and the
			// correction below turns that into 26.6°, so the panel hides once pitch falls under
			// 24.1°.
			angleHidePanel = Mathf.Atan2(corners[1].y, -1.0f * corners[1].z) * Mathf.Rad2Deg;
			//angle should be positive
			if (angleHidePanel < 0)
				angleHidePanel = 180f + angleHidePanel;
            // Widgets are looked up by child name; if a child is renamed or missing, Find returns
            // null and the GetComponent call throws.
            vrPlayPauseButton = vrControlPanel.transform.Find("PlayPause").GetComponent<RawImage>();
			vrVideoPositionText = vrControlPanel.transform.Find("CurrentPosition").GetComponent<Text>();
			vrVideoDurationText = vrControlPanel.transform.Find("VideoDuration").GetComponent<Text>();
			vrVideoSeekBar = vrControlPanel.transform.Find("SeekBar").GetComponent<Slider>();
			vrStereoModeIcon = vrControlPanel.transform.Find("VideoModePanel").FindChild("StereoModeIcon").GetComponent<Image>();
            vrProjectionModeIcon = vrControlPanel.transform.Find("VideoModePanel").FindChild("VideoModeIcon").GetComponent<Image>();
            volumeBar = vrControlPanel.transform.Find("VolumeBar").GetComponent<Slider>();
            muteIcon = vrControlPanel.transform.Find("Mute").GetComponent<RawImage>();

            // Returns every sprite stored under the resource path, so an image sliced into more or
            // fewer sprites fails the count check below.
            projectionModeSprites = Resources.LoadAll<Sprite>("ic_projectionmodes");
            if (projectionModeSprites == null || projectionModeSprites.Length != 5)
                throw new UnityException("Sprite array for the projection mode " + (projectionModeSprites == null ? " is not given" : " has an incorrect length"));
            stereoModeSprites = Resources.LoadAll<Sprite>("ic_stereomodes");
            if (stereoModeSprites == null || stereoModeSprites.Length != 3) //none, top-bottom, side by side
                throw new UnityException("Sprite array for the stereo mode " + (stereoModeSprites == null ? " is not given" : " has an incorrect length"));

            // NextProjectionAndStereoMode and SetProjectionIcons index both tables with one index,
            // so their lengths must match.
            if (projectionModes.Length != stereoModes.Length)
                throw new UnityException("Array of available VR formats has to be the same length!");

			vrCanvasGroup = vrControlPanel.GetComponent<CanvasGroup>();
			if(vrCanvasGroup == null)
				throw new UnityException("VR Control Panel needs a canvas group");
			// Hides the headset panel at once; this also applies the video's projection and stereo
			// mode for the first time, with force2DProjection off.
			HideVRControlPanel(false);

            GameObject controlPanel = GameObject.Find("ControlCanvas");
            if (controlPanel == null)
                throw new UnityException("No Control Panel for no-cardboard mode in scene");
            // Flat-mode widgets are found under ControlCanvas by the same child names the headset
            // panel uses, giving SetCardboardMode a second matching set to swap to.
            activateNoVRControlPanel = controlPanel.transform.Find("ActivateControlPanel").gameObject;
            noVRCanvasGroup = controlPanel.transform.FindChildRecursive("ControlPanel").GetComponent<CanvasGroup>();
            if (noVRCanvasGroup == null)
                throw new UnityException("No canvas group for non-VR panels need canvas groups");


            cardboardIcon = controlPanel.transform.Find("CardboardIcon").GetComponent<RawImage>();

            noVRPlayPauseButton = controlPanel.transform.FindChildRecursive("PlayPause").GetComponent<RawImage>();
            noVRVideoPositionText = controlPanel.transform.FindChildRecursive("CurrentPosition").GetComponent<Text>();
            noVRVideoDurationText = controlPanel.transform.FindChildRecursive("VideoDuration").GetComponent<Text>();
            noVRVideoSeekBar = controlPanel.transform.FindChildRecursive("SeekBar").GetComponent<Slider>();
            noVRStereoModeIcon = controlPanel.transform.FindChildRecursive("VideoModePanel").FindChild("StereoModeIcon").GetComponent<Image>();
            noVRProjectionModeIcon = controlPanel.transform.FindChildRecursive("VideoModePanel").FindChild("VideoModeIcon").GetComponent<Image>();

            Text title = controlPanel.transform.FindChildRecursive("VideoTitle").GetComponent<Text>();
            title.text = Grid.appController.currentVideoInfo.Title;

            tooltip = GameObject.Find("Tooltip");
            // Hidden until a message is shown; the loading message below activates it again.
            tooltip.SetActive(false);

            HideControlPanel(false);

            // SetProjectionMode must run first, because SetStereoMode reads the materials of the
            // leftEye and rightEye it chooses.
            SetProjectionMode();
            SetStereoMode();

			string path = Grid.appController.currentVideoInfo.FullPath;
			if (path.StartsWith("http://") || path.StartsWith("https://"))
			{
			}
			else if (path.StartsWith("/"))
			{
				path = "file://" + path;
			}
			else if (path.StartsWith("file://"))
			{
			}
				
			// The loading message has no timed fade-out; OnFirstFrameReady hides it once the first
			// frame arrives.
			mediaPlayer.Load (path);
			ShowTooltipUntilFurtherNotice("video_loading");
        }

        void SetProjectionMode()
        {
            // 180° video uses the hemispheres, 360° video the spheres, and flat or unknown formats
            // the movie canvas for both eyes. Only the left-eye objects and the canvas are tested,
            // and the right-eye objects are switched along with them; activation changes only when
            // one of those tested objects from another set is active.
            switch(Grid.appController.currentVideoInfo.VRFormat.projectionMode)
            {
                case VideoVRFormat.ProjectionMode.EQUIRECT_180:
                    if (leftEyeSphere.activeSelf || movieCanvas.activeSelf) //change to VR mode
                    {
                        //activate the hemisphere
                        leftEyeSphere.SetActive(false);
                        rightEyeSphere.SetActive(false);
                        leftEyeHemisphere.SetActive(true);
                        rightEyeHemisphere.SetActive(true);
                        movieCanvas.SetActive(false);
                    }
                    leftEye = leftEyeHemisphere;
                    rightEye = rightEyeHemisphere;
					break;
				case VideoVRFormat.ProjectionMode.EQUIRECT_360:
                    if (leftEyeHemisphere.activeSelf || movieCanvas.activeSelf) //change to VR mode
                    {
                        //activate the sphere
                        leftEyeSphere.SetActive(true);
                        rightEyeSphere.SetActive(true);
                        leftEyeHemisphere.SetActive(false);
                        rightEyeHemisphere.SetActive(false);
                        movieCanvas.SetActive(false);
                    }
                    leftEye = leftEyeSphere;
                    rightEye = rightEyeSphere;
					break;
				case VideoVRFormat.ProjectionMode.NONE: 
				case VideoVRFormat.ProjectionMode.UNKNOWN: // a video of no known VR format is shown flat
                    if (leftEyeHemisphere.activeSelf || leftEyeSphere.activeSelf) //change to NO-VR mode
                    {
                        //activate the canvas
                        leftEyeSphere.SetActive(false);
                        rightEyeSphere.SetActive(false);
                        leftEyeHemisphere.SetActive(false);
                        rightEyeHemisphere.SetActive(false);
                        movieCanvas.SetActive(true);
                    }
                    leftEye = movieCanvas;
                    rightEye = movieCanvas;
					break;
			}
            // Tells the player where to draw each eye; in flat mode both slots hold movieCanvas.
            mediaPlayer.m_TargetMaterial[0] = leftEye;
            mediaPlayer.m_TargetMaterial[1] = rightEye;
        }

        void SetStereoMode()
        {
            // Materials come from the objects SetProjectionMode chose, so in flat mode both
            // variables come from the same renderer.
            Material leftMaterial = leftEye.GetComponent<Renderer>().material;
            Material rightMaterial = rightEye.GetComponent<Renderer>().material;

            switch(Grid.appController.currentVideoInfo.VRFormat.stereoMode)
            {
                // Each eye samples half the height: the left eye gets the upper half (v from 0.5
                // to 1) and the right eye the lower half, unless force2DProjection copies the left
                // offset to the right.
                case VideoVRFormat.StereoMode.TOP_BOTTOM:
                    rightMaterial.mainTextureScale = leftMaterial.mainTextureScale = new Vector2(1, 0.5f);
                    leftMaterial.mainTextureOffset = new Vector2(0, 0.5f);
                    rightMaterial.mainTextureOffset = force2DProjection ? leftMaterial.mainTextureOffset : new Vector2(0, 0);
                    break;
                case VideoVRFormat.StereoMode.SIDE_BY_SIDE:
                    // Each eye samples half the width: the left eye u from 0 to 0.5, the right eye
                    // u from 0.5 to 1, or the left half again when force2DProjection is set.
                    rightMaterial.mainTextureScale = leftMaterial.mainTextureScale = new Vector2(0.5f, 1);
                    leftMaterial.mainTextureOffset = new Vector2(0, 0);
                    rightMaterial.mainTextureOffset = force2DProjection ? leftMaterial.mainTextureOffset : new Vector2(0.5f, 0);
                    break;
                case VideoVRFormat.StereoMode.NONE:
                case VideoVRFormat.StereoMode.UNKNOWN:
                    // Mono or unknown video shows the whole texture to both eyes.
                    rightMaterial.mainTextureScale = leftMaterial.mainTextureScale = new Vector2(1, 1);
                    rightMaterial.mainTextureOffset = leftMaterial.mainTextureOffset = new Vector2(0, 0);
                    break;
            }
        }

        void Start()
		{
			// Playback starts after Awake has loaded the path, and volume and headset mode come
			// from the saved settings; SetCardboardMode also assigns the shared widget fields that
			// Update reads from its first frame on.
			mediaPlayer.Play();
			SetVolume(Grid.settings.PlaybackVolume);
            SetCardboardMode(Grid.settings.VRModeEnabled);
            SetProjectionIcons();
        }

        void Update()
        {
			// Head tracking and the back button need a GvrViewer; the widget refresh below runs
			// without one.
			if(GvrViewer.Instance != null)
			{
                if(GvrViewer.Instance.VRModeEnabled)
                {
                    //looking down
                    float pitch = GvrViewer.Instance.HeadPose.Orientation.eulerAngles.x;
                    // Example with angleHidePanel at 26.6°: a pitch between 0 and 24.1 allows
                    // showing, and a later pitch between 37.5 and 90 shows the panel.
                    if (!vrControlPanelShown)
                    {
                        //give some more room for undershooting, although potentially the panel doesnt disappear completely anymore
                        if (pitch < angleHidePanel - angleDifference && pitch > 0)
                            vrControlPanelShowAllowed = true;
                        //strict range (looking under the horizon and over the limitations of take-it-off-angle needed
                        if (vrControlPanelShowAllowed && pitch > angleShowPanel + angleDifference && pitch < 90f)
                        {
                            //rotate the Control Panel: first bring canvas back to origin and then rotate it
                            vrCanvas.transform.rotation = Quaternion.identity;
                            vrCanvas.transform.position = vrCanvasPosition;
                            // Rotating about the vertical axis through the origin by the head's
                            // yaw puts the panel below the current view direction; the reset just
                            // before keeps earlier rotations from adding to this one.
                            vrCanvas.transform.RotateAround(Vector3.zero, Vector3.up, GvrViewer.Instance.HeadPose.Orientation.eulerAngles.y);
                            // Until the fade-in ends, this branch can run again each frame, and
                            // each restart continues from the current alpha.
                            ShowVRControlPanel();
                        }
                    }
                    else if (pitch < angleHidePanel - angleDifference && pitch > 0)
                    {
                        // Reached only after a fade-in has set vrControlPanelShown; while the head
                        // stays up this repeats each frame, and each restart continues the
                        // fade-out from the current alpha.
                        HideVRControlPanel(true);
                    }
                }

				// Playback is paused and unloaded before control passes to the app controller.
				if (GvrViewer.Instance.BackButtonPressed) 
				{
					mediaPlayer.Pause ();
					mediaPlayer.UnLoad ();
					Grid.appController.BackButtonPressed();
				}
			}

            if (mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
            {
                // Right icon half while playing, left half for any other state; uvRect is assigned
                // only when it differs.
                if (!playPauseButton.uvRect.Equals(rightHalfUV))
                    playPauseButton.uvRect = rightHalfUV;
            }
            else
            {
                if (!playPauseButton.uvRect.Equals(leftHalfUV))
                    playPauseButton.uvRect = leftHalfUV;
            }

            // Position and duration arrive in milliseconds and are formatted again each frame.
            videoPositionText.text = GetTextRepresentationOfTimecode(mediaPlayer.GetSeekPosition());
            videoDurationText.text = GetTextRepresentationOfTimecode(mediaPlayer.GetDuration());
            videoSeekBar.value = mediaPlayer.GetSeekBarValue();
        }

        string GetTextRepresentationOfTimecode(Int64 milliseconds)
        {
            // Truncates to whole seconds and splits the value into hours, minutes and seconds;
            // hours appear only when non-zero and are not capped. For example, 3725000 ms gives
            // 1:02:05, and 65000 ms gives 1:05 with the minutes unpadded.
            Int64 seconds = milliseconds / 1000;
            int displaySeconds = (int)(seconds % 60);

            seconds /= 60;
            int displayMinutes = (int)(seconds % 60);

            seconds /= 60;
            int displayHours = (int)(seconds);
            if(displayHours > 0)
                return displayHours + ":" + (displayMinutes<10 ? "0": string.Empty) + displayMinutes + ":" + (displaySeconds < 10 ? "0" : string.Empty) + displaySeconds;
            else
                return displayMinutes + ":" + (displaySeconds < 10 ? "0" : string.Empty) + displaySeconds;
        }

        public void PlayOrPause()
        {
            // Any state other than PLAYING, paused or stopped included, leads to Play.
            if (mediaPlayer.GetCurrentState() == MediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING)
                mediaPlayer.Pause();
            else
                mediaPlayer.Play();
        }

        public void SeekBackward(int seconds)
        {
            // Seconds become milliseconds, and the target is not clamped here, so seeking 10 s
            // back from 3 s passes -7000 to SeekTo.
            Int64 current = mediaPlayer.GetSeekPosition();
            mediaPlayer.SeekTo(current - 1000 * seconds);
        }

        public void SeekForward(int seconds)
        {
            Int64 current = mediaPlayer.GetSeekPosition();
            // Also unclamped: 10 s forward from 5000 ms requests 15000 ms, even past the duration.
            mediaPlayer.SeekTo(current + 1000 * seconds);
        }

        public void SeekBarClicked()
        {
        }

        public void SetSeekBarValue(float sliderValue)
        {
            // The slider value is handed to the player without conversion.
            mediaPlayer.SetSeekBarValue(sliderValue);
        }

        public void NextProjectionAndStereoMode()
        {
            // Wraps after the last entry, so from index 6 (flat) it returns to 0 (mono 360).
            int nextIndex = currentVRFormatIndex + 1 >= projectionModes.Length ? 0 : currentVRFormatIndex + 1;
            // The calls below read the format back from currentVideoInfo, so they show the new
            // format only once UpdateVRFormat has stored it on that object.
            Grid.videoLib.UpdateVRFormat(Grid.appController.currentVideoInfo, projectionModes[nextIndex], stereoModes[nextIndex]);
            // Same order as in Awake: projection objects first, then the stereo crop on their
            // materials, then the icons and index.
            SetProjectionMode();
            SetStereoMode();
            SetProjectionIcons();
        }

        void SetProjectionIcons()
        {
            // Looks for the table entry equal to the current format; its index becomes
            // currentVRFormatIndex, so the next cycle continues from there.
            for(int i=0;i<projectionModes.Length;i++)
            {
                VideoVRFormat.StereoMode stereo = Grid.appController.currentVideoInfo.VRFormat.stereoMode;
                VideoVRFormat.ProjectionMode projection = Grid.appController.currentVideoInfo.VRFormat.projectionMode;
                if (stereoModes[i] == stereo && projectionModes[i] == projection)
                {
                    switch (projection)
                    {
                        case VideoVRFormat.ProjectionMode.EQUIRECT_180:
                            // Projection sprites are used in the order 360 mono, 360 stereo, 180
                            // mono, 180 stereo, then one for every other projection; any stereo
                            // mode besides NONE takes the stereo icon.
                            projectionModeIcon.sprite = stereo == VideoVRFormat.StereoMode.NONE ? projectionModeSprites[2] : projectionModeSprites[3];
                            break;
                        case VideoVRFormat.ProjectionMode.EQUIRECT_360:
                            projectionModeIcon.sprite = stereo == VideoVRFormat.StereoMode.NONE ? projectionModeSprites[0] : projectionModeSprites[1];
                            break;
                        default:
                            projectionModeIcon.sprite = projectionModeSprites[4];
                            break;
                    }

                    switch(stereo)
                    {
                        case VideoVRFormat.StereoMode.SIDE_BY_SIDE:
                            stereoModeIcon.sprite = stereoModeSprites[2];
                            break;
                        case VideoVRFormat.StereoMode.TOP_BOTTOM:
                            stereoModeIcon.sprite = stereoModeSprites[1];
                            break;
                        default:
                            stereoModeIcon.sprite = stereoModeSprites[0];
                            break;
                    }
                    // Icons go to whichever panel SetCardboardMode selected last, which is why
                    // that method calls this one again after each switch.
                    currentVRFormatIndex = i;
                    return;
                }
            }
            // A format absent from the tables, such as one with an UNKNOWN mode, leaves the icons
            // unchanged and resets the index, so the next cycle goes to entry 1.
            Debug.LogWarning("No icons found for " + Grid.appController.currentVideoInfo.VRFormat);
            currentVRFormatIndex = 0;
        }

        public void BackToMenu()
        {
            // Playback is paused and unloaded before the app controller opens the menu.
            mediaPlayer.Pause();
            mediaPlayer.UnLoad();
            Grid.appController.OpenMenu();
        }

        public void BackToVRMenu()
        {
            // Same teardown as BackToMenu, then OpenVRMenu is called instead.
            mediaPlayer.Pause();
            mediaPlayer.UnLoad();
            Grid.appController.OpenVRMenu();
        }

		public void Recenter()
		{
			GvrViewer.Instance.Recenter ();
		}

        public void SetVolume(float volume)
        {
            // A volume of exactly 0 shows the right half of the mute icon; any other value shows
            // the left half.
            if (volume == 0)
            {
                if (!muteIcon.uvRect.Equals(rightHalfUV))
                    muteIcon.uvRect = rightHalfUV;
            }
            else
            {
                if (!muteIcon.uvRect.Equals(leftHalfUV))
                    muteIcon.uvRect = leftHalfUV;
            }
            // The value is saved to settings, mirrored on the volume slider and sent to the
            // player, so Start can restore it from settings.
            Grid.settings.PlaybackVolume = volumeBar.value = volume;
            mediaPlayer.SetVolume(volume);
        }

        public void ChangeCardboardMode()
        {
            // The toggled mode is stored in settings before it is applied, so Start applies it
            // again the next time this component starts.
            Grid.settings.VRModeEnabled = !Grid.settings.VRModeEnabled;
            SetCardboardMode(Grid.settings.VRModeEnabled);
        }

        void SetCardboardMode(bool enableVR)
        {
            // Switches the viewer's VR mode, and the cardboard icon shows its right half while the
            // mode is on.
            GvrViewer.Instance.VRModeEnabled = enableVR;
            cardboardIcon.uvRect = enableVR ? rightHalfUV : leftHalfUV;

            // Repoints the shared widget fields at the headset or flat panel; Update and
            // SetProjectionIcons write only through these.
            videoSeekBar = enableVR ? vrVideoSeekBar : noVRVideoSeekBar;
            videoPositionText = enableVR ? vrVideoPositionText : noVRVideoPositionText;
            videoDurationText = enableVR ? vrVideoDurationText : noVRVideoDurationText;
            playPauseButton = enableVR ? vrPlayPauseButton : noVRPlayPauseButton;
            projectionModeIcon = enableVR ? vrProjectionModeIcon : noVRProjectionModeIcon;
            stereoModeIcon = enableVR ? vrStereoModeIcon : noVRStereoModeIcon;
            
            SetProjectionIcons();
            // The panel of the mode being left is hidden at once; in headset mode the flat panel's
            // open button is removed, and the headset panel itself appears only through head pitch
            // in Update.
            if (enableVR)
            {
                HideControlPanel(false);
                activateNoVRControlPanel.SetActive(false);
            }
            else
            {
                HideVRControlPanel(false);
                activateNoVRControlPanel.SetActive(true);
            }
        }

        public void ShowVRControlPanel()
        {
            // While the panel shows, both eyes get the same image region; the modes are applied
            // again so the crop takes effect now.
            force2DProjection = true;
            SetProjectionMode();
            SetStereoMode();
			// Stopping by name ends a running fade in either direction, so an earlier fade does
			// not keep changing the alpha alongside the new one.
			StopCoroutine("FadeVRControlPanel");
			StartCoroutine("FadeVRControlPanel", true);
			vrControlPanelShowAllowed = true;
		}

		public void HideVRControlPanel(bool fade)
        {
            force2DProjection = false;
            SetProjectionMode();
            SetStereoMode();
            // A fading hide leaves vrControlPanelShown true until the fade-out ends and clears
            // vrControlPanelShowAllowed, so Update needs a fresh look near the horizon before it
            // shows the panel again; an instant hide takes effect in the same frame and leaves
            // that flag as it was.
            if (fade)
			{
				StopCoroutine("FadeVRControlPanel");
				StartCoroutine("FadeVRControlPanel", false);
				vrControlPanelShowAllowed = false;
			}
			else
			{
				StopCoroutine("FadeVRControlPanel");
				vrControlPanelShown = false;
				vrCanvasGroup.alpha = 0;
				vrCanvasGroup.interactable = false;
				vrCanvasGroup.blocksRaycasts = false;
			}

        }

		IEnumerator FadeVRControlPanel(bool fadeIn)
		{
            // 0.5 s is the time for a full fade, so alpha changes by 1 / 0.5 = 2 per second, with
            // a negative sign when fading out.
            float speed = 0.5f * (fadeIn ? 1: -1); //abs. value: time in seconds
            float fadingSpeed = 1 / speed;
            float canvasAlpha = vrCanvasGroup.alpha;
			// Loops on the unclamped alpha until it leaves the 0 to 1 range, so the last frame
			// writes the clamped end value; at 60 fps a fade from 0 takes about 31 frames of 0.033
			// each.
			while ((canvasAlpha >= 0f && !fadeIn)|(canvasAlpha <= 1f && fadeIn))
			{
				canvasAlpha = canvasAlpha + Time.deltaTime * fadingSpeed;
				vrCanvasGroup.alpha = Mathf.Clamp(canvasAlpha, 0f, 1f);
				yield return null;
			}
			// Interaction is switched only at the end, so a panel that is fading out still takes
			// clicks until it reaches 0.
			vrControlPanelShown = fadeIn;
			vrCanvasGroup.interactable = fadeIn;
			vrCanvasGroup.blocksRaycasts = fadeIn;
		}

		public void ToggleControlPanel()
		{
			// noVRControlPanelShown changes only when a fade ends, so a second tap during a
			// fade-in starts another fade-in.
			if (noVRControlPanelShown)
				HideControlPanel(true);
			else
				ShowControlPanel();
		}

		public void ShowControlPanel()
		{
			// The flat panel has only a fading show, with no instant variant.
			StopCoroutine("FadeControlPanel");
			StartCoroutine("FadeControlPanel", true);
		}

		public void HideControlPanel(bool fade)
        {
            if (fade)
            {
                StopCoroutine("FadeControlPanel");
                StartCoroutine("FadeControlPanel", false);
            }
            else
            {
                StopCoroutine("FadeControlPanel");
                noVRCanvasGroup.alpha = 0;
                noVRCanvasGroup.interactable = false;
                noVRCanvasGroup.blocksRaycasts = false;
                noVRControlPanelShown = false;
            }

        }

		IEnumerator FadeControlPanel(bool fadeIn)
		{
            // Same loop as FadeVRControlPanel, with 0.4 s per full fade, which is an alpha change
            // of 2.5 per second.
            float speed = 0.4f * (fadeIn ? 1 : -1); //abs. value: time in seconds
            float fadingSpeed = 1 / speed;
            float canvasAlpha = noVRCanvasGroup.alpha;
			while ((canvasAlpha >= 0f && !fadeIn)|(canvasAlpha <= 1f && fadeIn))
			{
				canvasAlpha = canvasAlpha + Time.deltaTime * fadingSpeed;
				noVRCanvasGroup.alpha = Mathf.Clamp(canvasAlpha, 0f, 1f);
				yield return null;
			}
			noVRControlPanelShown = fadeIn;
			noVRCanvasGroup.interactable = fadeIn;
			noVRCanvasGroup.blocksRaycasts = fadeIn;
		}

		void ShowTooltipUntilFurtherNotice(string i18nKey)
		{
			// Fades the message in and leaves it up until HideTooltip runs; any previous tooltip
			// fade is stopped first.
			if(tooltip != null)
			{
				if (tooltipCoroutine != null)
					StopCoroutine(tooltipCoroutine);
				tooltip.SetActive(true);
				tooltip.GetComponentInChildren<Text>().text = Grid.appController.i18n.__(i18nKey);
				tooltipCoroutine = StartCoroutine(ShowTooltip(true, false));
			}
		}

		void ShowTooltip(string i18nKey)
		{
			if(tooltip != null)
			{
				if (tooltipCoroutine != null)
					StopCoroutine(tooltipCoroutine);
				tooltip.SetActive(true);
				tooltip.GetComponentInChildren<Text>().text = Grid.appController.i18n.__(i18nKey);
				// Fades in, holds for tooltipTime, then fades out and deactivates the tooltip.
				tooltipCoroutine = StartCoroutine(ShowTooltip(true, true));
			}
		}

		void HideTooltip()
		{
			// Does nothing when the tooltip is already inactive; otherwise it fades out from the
			// current alpha.
			if(tooltip != null && tooltip.activeSelf)
			{
				if (tooltipCoroutine != null)
					StopCoroutine(tooltipCoroutine);
				tooltipCoroutine = StartCoroutine(ShowTooltip(false, true));
			}
		}
        
		IEnumerator ShowTooltip(bool fadeIn, bool fadeOut)
		{
			const float speed = 0.5f;
			const float tooltipTime = 10f;

			// The first CanvasGroup on the tooltip or its children carries the fade; each
			// direction takes 0.5 s, at 2 alpha per second.
			CanvasGroup alphaGroup = tooltip.GetComponentInChildren<CanvasGroup>();
			if(fadeIn)
			{
				float canvasAlpha = alphaGroup.alpha;
				float fadingSpeed = 1.0f/speed;
				while(canvasAlpha <= 1f)
				{
					canvasAlpha = canvasAlpha + Time.deltaTime * fadingSpeed;
					alphaGroup.alpha = Mathf.Clamp(canvasAlpha, 0f, 1f);
					yield return null;
				}
			}
			// The 10 s hold applies only to the fade-in-then-out case that ShowTooltip(string)
			// uses.
			if (fadeIn && fadeOut)
				yield return new WaitForSeconds(tooltipTime);
			if(fadeOut)
			{
				float canvasAlpha = alphaGroup.alpha;
				float fadingSpeed = 1.0f/(-1f*speed);
				while(canvasAlpha >= 0f)
				{
					canvasAlpha = canvasAlpha + Time.deltaTime * fadingSpeed;
					alphaGroup.alpha = Mathf.Clamp(canvasAlpha, 0f, 1f);
					yield return null;
				}
				// Deactivation happens only when the fade-out completes; if a newer tooltip call
				// stops this coroutine first, the object stays active for that call to handle.
				tooltip.SetActive(false);
			}

		}

		void OnReady()
		{
		}

		void OnFirstFrameReady()
		{
			// Removes the loading message started in Awake once the first frame is ready.
			HideTooltip();
		}

		void OnEnd()
		{
		}

		void OnError(MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode, MediaPlayerCtrl.MEDIAPLAYER_ERROR errorCodeExtra)
		{
			// The primary code is checked first for the progressive-playback case, then the extra
			// code for I/O, then for unsupported or malformed media; anything else keeps the
			// generic key.
			string errorI18nKey = "error_video_generic";
			if(errorCode == MediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK)
			{
				errorI18nKey = "error_video_no_progressive_playback";
			}
			else if(errorCodeExtra == MediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_IO)
			{
				errorI18nKey = "error_video_io_error";
			}
			else if(errorCodeExtra == MediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_UNSUPPORTED ||
			              errorCodeExtra == MediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_MALFORMED)
			{
				errorI18nKey = "error_video_unsupported_media";
			}
			// Errors use the timed tooltip, so the message fades out after about 10 s.
			ShowTooltip(errorI18nKey);
		}
}

}
