using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Dorvolin {
    [System.Serializable]
    public class SetSliderValueEvent : UnityEvent<float> {
    }

    public class VRSliderControl : MonoBehaviour, IPointerClickHandler {
        [Tooltip("Assign method which should be called ")]
        public SetSliderValueEvent handler;

        void Awake() {

        }

        void Start() {
        
        }

        void Update() {
        
        }

        /// <summary>
        /// Turns a click position into a 0..1 fraction along the slider and passes it to the
        /// handler.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData) {
            if (this.handler == null) {
                Debug.Log("Use the slider control with a method!");
                return;
            }

            // Move the slider to the right position
            float offset = 0;
            Vector3[] corners = new Vector3[4];
            this.GetComponent<RectTransform>().GetWorldCorners(corners);

            // This is the world-space point where the pointer ray hit the slider.
            Vector3 pos = eventData.pointerPressRaycast.worldPosition;

            // corners[0] and corners[3] are the bottom-left and bottom-right corners, so their
            // difference spans the slider's length.
            float diffHorizontal = corners[3].x - corners[0].x;
            float diffVertical = corners[3].z - corners[0].z; // seems to be weird that we have vertical lines at corners [3] and [0], x and z

            // The slider axis is taken from whichever world axis shows the larger extent, in either
            // direction. An extent of zero on both axes would divide by zero.
            if (Mathf.Abs(diffVertical) > Mathf.Abs(diffHorizontal)) {
                offset = (pos.z - corners[0].z) / diffVertical;
            } else {
                offset = (pos.x - corners[0].x) / diffHorizontal;
            }

            this.handler.Invoke(offset);
        }
    }
}
