/*
 * Keeps the attached game object alive when a new scene loads.
 */
using UnityEngine;

namespace Dorvolin {
    public class DontDestroy : MonoBehaviour {

        public void Awake() {
            DontDestroyOnLoad(gameObject);
        }
    }
}
