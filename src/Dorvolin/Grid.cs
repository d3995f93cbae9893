/*
 * Gives static access to the app's manager components found on the "__holder" game object. The
 * static constructor runs on first use of any field, so that object must already be in the loaded
 * scene, and the error messages point to starting from the preload scene. A missing object or
 * component is logged as an error.
 */
using UnityEngine;

namespace Dorvolin {
	internal static class Grid {

		public static ApplicationController appController;
		public static NativeOSBridge osBridge;
		public static PrefabManager prefabManager;
		public static SettingsManager settings;
		public static DatabaseManager database;
		public static VideoLibrary videoLib;
		
		static Grid() {

			// all fields must come from one game object
			var holder = safeFind("__holder");
			
			appController = (ApplicationController) SafeComponent(holder, "Dorvolin.ApplicationController");
			osBridge = (NativeOSBridge) SafeComponent(holder, "Dorvolin.NativeOSBridge");
			prefabManager = (PrefabManager) SafeComponent(holder, "Dorvolin.PrefabManager");
			settings = (SettingsManager) SafeComponent(holder, "Dorvolin.SettingsManager");
			database = (DatabaseManager) SafeComponent(holder, "Dorvolin.DatabaseManager");
			videoLib = (VideoLibrary) SafeComponent(holder, "Dorvolin.VideoLibrary");
			
		}
		
		private static GameObject safeFind(string s) {
			var result = GameObject.Find(s);
			
			if (result == null) {
				Debug.LogError("UNABLE TO PROCEED! The " + s + " game object is not in this scene. Do not forget to launch from preload scene!");
			}
			
			return result;
		}
		
		/// <summary>
		/// Looks the component up by its type name as a string, so the casts in the constructor
		/// rely on these names matching the classes.
		/// </summary>
		private static Component SafeComponent(GameObject g, string s) {
			Component comp = g.GetComponent(s);
			
			if (comp == null) {
				Debug.LogError("UNABLE TO PROCEED! The " + s + " component is not there. Do not forget to launch from preload scene!");
			}
			
			return comp; 
			}
		
	}
	
}
