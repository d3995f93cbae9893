// Stand-in for Unity's UI, event system and events (UnityEngine.UI, UnityEngine.EventSystems,
// UnityEngine.Events): only what the scripts and the example call, each showing its state in the
// screen dump.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI {
    /// <summary>
    /// Gives text, images, raw images, selectables, buttons and sliders the state that the screen
    /// dump prints through Describe. Events hold listeners as plain delegates, which Invoke calls
    /// in the order they were added, over a copy of the list. CloneFor rebinds each listener whose
    /// target is a mapped object to that object's copy, keeping the same method.
    /// </summary>
    public class Text : Behaviour {
        public string text { get; set; }
        public Color color { get; set; } = Color.black;

        internal override string Describe() { return "\"" + this.text + "\""; }
    }

    public class Image : Behaviour {
        public Sprite sprite { get; set; }

        internal override string Describe() { return this.sprite == null ? null : "sprite " + this.sprite.name; }
    }

    public class RawImage : Behaviour {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
        public Color color { get; set; } = Color.white;

        internal override string Describe() {
            return "uv " + this.uvRect + (this.texture == null ? string.Empty : " texture " + this.texture.width + "x" + this.texture.height)
                + (this.color.a < 1 ? string.Format(CultureInfo.InvariantCulture, " alpha {0:0.##}", this.color.a) : string.Empty);
        }
    }

    public class Selectable : Behaviour {
        public bool interactable { get; set; } = true;

        // As in Unity, a canvas group above that is not interactable blocks it too.
        public bool IsInteractable() {
            for (var t = this.transform; t != null; t = t.parent) {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && !group.interactable) {
                    return false;
                }
            }
            return this.interactable;
        }

        internal override string Describe() { return this.interactable ? null : "not interactable"; }
    }

    public class Button : Selectable {
        public UnityEvent onClick { get; set; } = new UnityEvent();
    }

    public class Slider : Selectable {
        float current;
        public UnityEvent<float> onValueChanged { get; set; } = new UnityEvent<float>();

        // Kept within 0..1; listeners hear only of a change.
        public float value {
            get { return this.current; }
            set {
                var v = Mathf.Clamp(value, 0, 1);
                if (v != this.current) {
                    this.current = v;
                    this.onValueChanged.Invoke(v);
                }
            }
        }

        internal override string Describe() { return string.Format(CultureInfo.InvariantCulture, "value {0:0.###}", this.value); }
    }

    public class GraphicRaycaster : Behaviour { }
}

namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler {
        void OnPointerClick(PointerEventData eventData);
    }

    public class EventSystem : Behaviour {
        public int pixelDragThreshold { get; set; } = 10;
    }

    public struct RaycastResult {
        public Vector3 worldPosition;
    }

    public class PointerEventData {
        public PointerEventData(EventSystem eventSystem) { }
        public RaycastResult pointerPressRaycast { get; set; }
    }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase {
        protected List<Delegate> listeners = new List<Delegate>();

        // For a copied prefab: listeners on objects of the prefab call their copies.
        internal UnityEventBase CloneFor(Dictionary<Object, Object> map) {
            var copy = (UnityEventBase)this.MemberwiseClone();
            copy.listeners = this.listeners.Select(d => d.Target is Object && map.ContainsKey((Object)d.Target)
                ? Delegate.CreateDelegate(d.GetType(), map[(Object)d.Target], d.Method) : d).ToList();
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase {
        public void AddListener(UnityAction call) { this.listeners.Add(call); }
        public void Invoke() { this.listeners.Cast<UnityAction>().ToList().ForEach(l => l()); }
    }

    public class UnityEvent<T0> : UnityEventBase {
        public void AddListener(UnityAction<T0> call) { this.listeners.Add(call); }
        public void Invoke(T0 arg0) { this.listeners.Cast<UnityAction<T0>>().ToList().ForEach(l => l(arg0)); }
    }
}
