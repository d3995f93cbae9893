// Stand-in for the Google VR SDK's gaze pointer raycaster on a canvas: only its enabled flag.
using UnityEngine;

public class GvrPointerGraphicRaycaster : Behaviour {
}
