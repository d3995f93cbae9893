using UnityEngine;

namespace Dorvolin {
    public static class TransformExtensions {

        /// <summary>
        /// Depth-first search of all descendants for the first one with the given name.
        /// </summary>
        public static Transform FindChildRecursive(this Transform transform, string name) {
            for (int i = 0; i < transform.childCount; i++) {
                var child = transform.GetChild(i);
                var found = child.name == name ? child : child.FindChildRecursive(name);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }
    }
}
