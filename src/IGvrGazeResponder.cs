/// Functions implementing gaze behaviors.
public interface IGvrGazeResponder {
  /// Called when the user is looking on a GameObject with this script,
  /// as long as it is set to an appropriate layer (see GvrGaze).
  void OnGazeEnter();

  /// Called when the user stops looking on the GameObject, after OnGazeEnter
  /// was already called.
  void OnGazeExit();

  /// Called when the Activate button is released (Cardboard trigger, keyboard, or
  /// controller button), but only if the pointer is still over the GameObject.
  void OnGazeTrigger();
}
