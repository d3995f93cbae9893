using UnityEngine;

namespace Dorvolin {
    public class PrefabManager : MonoBehaviour {

        /// <summary>
        /// Instantiates the prefab at the given Resources path under parent.
        /// </summary>
        public GameObject InstantiateGameObject(string path, Transform parent, bool worldPositionStays) {
            return Instantiate(Resources.Load<GameObject>(path), parent, worldPositionStays);
        }
    }
}
