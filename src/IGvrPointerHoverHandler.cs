/*
 * Event-system handler interface with one method that takes the pointer's event data.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public interface IGvrPointerHoverHandler : IEventSystemHandler {
  void OnGvrPointerHover(PointerEventData eventData);
}
