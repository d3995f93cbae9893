using UnityEngine;
using UnityEngine.EventSystems;

namespace Dorvolin {
	// Android devices are mostly overly sensitive to our scroll events
	// So we need to set pixel drag threshold to higher value (e.g. 5..20 px)
	// depending on screen resolution

	public class DeviceDependentDragCorrector : MonoBehaviour {

		void Start() {
			EventSystem eventSystem = GetComponent<EventSystem>();

			if (eventSystem == null) {
				Debug.Log("Event system is null. This component should be attached to an event system to work properly.");
				return;
			}

			var dpi = Screen.dpi;

            // Higher density means a finger covers more pixels, so the threshold rises in steps:
            // below 320 dpi 5 px, up to 20 px at 640 dpi and above.
            if (dpi < 320) {
                eventSystem.pixelDragThreshold = 5;
                return;
            }

            if (dpi >= 320 && dpi < 480) {
                eventSystem.pixelDragThreshold = 10;
                return;
            }

            if (dpi >= 480 && dpi < 640) {
                eventSystem.pixelDragThreshold = 15;
                return;
            }

            // Screen.dpi returns 0 when unknown, which takes the lowest threshold above.
            if (dpi >= 640) {
                eventSystem.pixelDragThreshold = 20;
                return;
            }
		}


		void Update() {
		}
	}

}
