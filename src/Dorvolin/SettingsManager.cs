using UnityEngine;

namespace Dorvolin {
    /// <summary>
    /// User settings, kept in PlayerPrefs so that they last between runs.
    /// </summary>
    public class SettingsManager : MonoBehaviour {

        public bool VRModeEnabled {
            get { return PlayerPrefs.GetInt("VRModeEnabled", 1) == 1; }
            set { PlayerPrefs.SetInt("VRModeEnabled", value ? 1 : 0); }
        }

        public float PlaybackVolume {
            get { return PlayerPrefs.GetFloat("PlaybackVolume", 1f); }
            set { PlayerPrefs.SetFloat("PlaybackVolume", value); }
        }
    }
}
