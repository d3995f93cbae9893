// Stand-in for the Google VR SDK's viewer: VR mode, the headset's back button and head pose,
// which the host sets, and recentering.
using UnityEngine;

public class GvrViewer {
    public static GvrViewer Instance { get; } = new GvrViewer();

    public bool VRModeEnabled { get; set; }
    public bool BackButtonPressed { get; set; }
    public Pose3D HeadPose { get; } = new Pose3D();

    // The current heading becomes straight ahead.
    public void Recenter() {
        this.HeadPose.Orientation = Quaternion.Euler(this.HeadPose.Orientation.eulerAngles.x, 0, 0);
    }
}

public class Pose3D {
    public Quaternion Orientation { get; set; } = Quaternion.identity;
}
