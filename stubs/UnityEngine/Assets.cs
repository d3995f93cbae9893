// Stand-in for Unity's assets and storage: Resources (files under dataPath/Resources and prefabs
// the host adds), WWW for file:// and jar:file:// URLs, PlayerPrefs in a file, textures, sprites,
// text assets, materials, renderers, canvases and canvas groups.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine {
    public static class Resources {
        static readonly Dictionary<string, Func<GameObject>> prefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        // The host says how each prefab is built; it is built once, outside the scene, with no Awake.
        public static void AddPrefab(string path, Func<GameObject> build) {
            prefabBuilders[path] = build;
        }

        public static T Load<T>(string path) where T : Object {
            if (typeof(T) == typeof(GameObject)) {
                if (!prefabs.ContainsKey(path) && prefabBuilders.ContainsKey(path)) {
                    var prefab = Engine.Build(prefabBuilders[path], false);
                    Engine.roots.Remove(prefab);
                    prefabs[path] = prefab;
                }
                return prefabs.ContainsKey(path) ? (T)(Object)prefabs[path] : null;
            }
            var file = Files(path).FirstOrDefault();
            // Any T other than GameObject gets the first matching file wrapped as a TextAsset. A T
            // that TextAsset cannot be cast to, such as Texture2D, throws InvalidCastException
            // here, where Unity returns null.
            return file == null ? null : (T)(Object)new TextAsset() { name = path, text = File.ReadAllText(file) };
        }

        // Each image in the folder at path is one sprite.
        public static T[] LoadAll<T>(string path) where T : Object {
            // Every file in the folder becomes a Sprite whatever T is, and the rect and pivot are
            // ignored. Unity loads only assets of type T and builds each sprite from its rect and
            // pivot.
            return Files(path + "/*").Select(f => (T)(Object)Sprite.Create(Texture2D.FromFile(f), new Rect(), new Vector2())).ToArray();
        }

        static string[] Files(string path) {
            var full = Path.Combine(Application.dataPath, "Resources", path);
            var dir = Path.GetDirectoryName(full);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + (full.EndsWith("*") ? string.Empty : ".*")).OrderBy(f => f).ToArray() : new string[0];
        }
    }

    public class TextAsset : Object {
        public string text { get; internal set; }
    }

    public class Texture : Object {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture {
        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
        }

        internal static Texture2D FromFile(string file) {
            var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(file) };
            tex.LoadImage(File.ReadAllBytes(file));
            return tex;
        }

        // A PNG gives its own size; anything else gives the 8x8 "missing" image, as in Unity.
        internal bool LoadImage(byte[] data) {
            // Unity's LoadImage also decodes JPG data. Here JPG data, like anything that is not
            // PNG, gives 8x8 and false.
            bool png = data.Length > 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            this.width = png ? data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19] : 8;
            this.height = png ? data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23] : 8;
            return png;
        }
    }

    public class Sprite : Object {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
            return new Sprite() { name = texture.name };
        }
    }

    public class WWW {
        public byte[] bytes { get; private set; }
        public string error { get; private set; }
        public bool isDone { get { return true; } }

        // file://PATH reads PATH; jar:file://ARCHIVE!/ENTRY reads ENTRY in the unpacked ARCHIVE folder.
        public WWW(string url) {
            // The file is read at once and isDone is always true. Unity's WWW loads in the
            // background and also fetches http URLs.
            string path = null;
            if (url.StartsWith("file://")) {
                path = url.Substring("file://".Length);
            } else if (url.StartsWith("jar:file://") && url.Contains("!/")) {
                path = url.Substring("jar:file://".Length).Replace("!/", "/");
            }
            if (path != null && File.Exists(path)) {
                this.bytes = File.ReadAllBytes(path);
            } else {
                this.bytes = new byte[0];
                this.error = path == null ? "Unsupported URL " + url : "404 Not Found";
            }
        }

        public void LoadImageIntoTexture(Texture2D tex) {
            tex.LoadImage(this.bytes);
        }
    }

    public static class PlayerPrefs {
        static Dictionary<string, string> values;
        static string file;

        static Dictionary<string, string> Values() {
            var path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
            if (path != file) {
                file = path;
                values = File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => p[1]) : new Dictionary<string, string>();
            }
            return values;
        }

        static string Get(string key) {
            string value;
            return Values().TryGetValue(key, out value) ? value : null;
        }

        static void Set(string key, string value) {
            Values()[key] = value;
            // Every Set rewrites the whole file at once. Unity keeps changes in memory until Save
            // is called or the application quits.
            Save();
        }

        public static int GetInt(string key, int defaultValue) { var v = Get(key); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
        public static void SetInt(string key, int value) { Set(key, value.ToString(CultureInfo.InvariantCulture)); }
        public static float GetFloat(string key, float defaultValue) { var v = Get(key); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
        public static void SetFloat(string key, float value) { Set(key, value.ToString("R", CultureInfo.InvariantCulture)); }

        public static void Save() {
            File.WriteAllLines(file, Values().Select(p => p.Key + "=" + p.Value));
        }
    }

    public class Material : Object {
        public Vector2 mainTextureScale { get; set; } = new Vector2(1, 1);
        public Vector2 mainTextureOffset { get; set; }

        internal Material Copy() { return (Material)this.MemberwiseClone(); }
    }

    public class Renderer : Component {
        /// <summary>
        /// The getter returns the same Material every time. Unity's renderer.material instead gives
        /// this renderer its own copy on first access.
        /// </summary>
        public Material material { get; set; } = new Material();

        internal override string Describe() { return "scale " + this.material.mainTextureScale + " offset " + this.material.mainTextureOffset; }
    }

    public class Canvas : Behaviour { }

    public class CanvasGroup : Component {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        internal override string Describe() { return string.Format(CultureInfo.InvariantCulture, "alpha {0:0.##}{1}", this.alpha, this.interactable ? string.Empty : " not interactable"); }
    }
}
