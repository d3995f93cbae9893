/*
 * Keeps per-video data (thumbnail path, VR mode, favorite flag) in an SQLite file. Local files are
 * keyed by name and size, and remote videos by URL. Awake copies the bundled database to
 * persistent storage on first run, opens it, and ensures the tables exist when the stored version
 * is below the current one. Lookups check an in-memory dictionary before querying and cache the
 * row object itself, so the Update methods change that object and write it back, keeping the cache
 * and the table in step. Awake must run before any other call, because every method uses the
 * connection it opens.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SQLite4Unity3d;
using Dorvolin.Db;

namespace Dorvolin {
	public class DatabaseManager : MonoBehaviour {

		/// <summary>
		/// Opened in Awake and closed in OnDestroy; every query and write goes through it.
		/// </summary>
		SQLiteConnection connection;

		readonly string dbName = "vrepic.db";

		/// <summary>
		/// Stored as text under the VERSION key; at startup, a database holding a smaller number
		/// gets CreateDatabase run and its version row rewritten.
		/// </summary>
		int currentDatabaseVersion = 1;

		// caches
		
		Dictionary<string, VideoInfoLocal> videoInfoLocalCache = new Dictionary<string, VideoInfoLocal>();
		/// <summary>
		/// Both caches hold only rows that were found or inserted; a lookup that misses stays
		/// uncached, so it queries the table again next time.
		/// </summary>
		Dictionary<string, VideoInfoRemote> videoInfoRemoteCache = new Dictionary<string, VideoInfoRemote>();

		#region init/destroy

		void Awake() {
			// Passing the component keeps its game object, and with it the open connection and the
			// caches, across scene loads.
			DontDestroyOnLoad(this);

			string localDbPath = string.Format("{0}/{1}", Application.persistentDataPath, dbName);

			// Only on first run: the database shipped inside the Android package is read through a
			// jar:file URL and written to persistent storage, where it can be opened read-write.
			if (!File.Exists(localDbPath)) {
				Debug.Log("Database not in Persistent path");
				WWW loadDB = new WWW("jar:file://" + Application.dataPath + "!/assets/" + dbName);
				// Spins until the read finishes, so the bytes written below are complete before
				// the connection opens.
				while (!loadDB.isDone) {}
				File.WriteAllBytes(localDbPath, loadDB.bytes);
				Debug.Log("Database written to " + localDbPath);
			}

			connection = new SQLiteConnection(localDbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
			int dbVersion = 0;
			KeyValueStore versionKV = null;

			// Any failure here leaves dbVersion at 0, for example a stored Value of "abc" or a
			// missing table, and 0 forces the upgrade path below.
			try {
				versionKV = connection.Table<KeyValueStore>().Where(x => x.Key == "VERSION").FirstOrDefault();

				if (versionKV != null && versionKV.Value != null) {
					dbVersion = int.Parse(versionKV.Value);
				}
			} catch (FormatException) {
				dbVersion = 0;
			} catch (OverflowException) {
				dbVersion = 0;
			} catch (SQLiteException) {
				// that's "no such table"
				// ignore and proceed
			}


			if (dbVersion < currentDatabaseVersion) {
				CreateDatabase();

				// versionKV is null when the row or the table was absent; otherwise the existing
				// row is updated, so the Unique Key is not inserted twice.
				if (versionKV == null) {
					versionKV = new KeyValueStore() { Key = "VERSION", Value = string.Empty + currentDatabaseVersion };
					connection.Insert(versionKV);
				} else {
					versionKV.Value = string.Empty + currentDatabaseVersion;
					connection.Update(versionKV);
				}
			}
		}

		void OnDestroy() {
			if (connection != null) {
				connection.Close();
			}
		}

		private void CreateDatabase() {
			// CreateTable only creates a table that is missing, so rows already in an older
			// database survive.
			connection.CreateTable<KeyValueStore>(CreateFlags.None);
			connection.CreateTable<VideoInfoLocal>(CreateFlags.None);
			connection.CreateTable<VideoInfoRemote>(CreateFlags.None);
		}

		#endregion

		// thumbnail management

		VideoInfoLocal GetVideoInfoLocal(string filename, long filesize) {
			
			// Key joins name and size as text, e.g. "a.mp4" + 1024 gives "a.mp4/1024"; a file name
			// holds no "/", so no two videos share a key. The same file with a changed size becomes
			// a new entry.
			var videokey = filename + "/" + filesize;

			VideoInfoLocal result = null;

			if (videoInfoLocalCache.ContainsKey(videokey)) {
				
				result = videoInfoLocalCache[videokey];

			} else {
				// Matches on both name and size, so a file whose size changed finds no row and is
				// treated as a new video.
				result = connection.Table<VideoInfoLocal>().Where(x => x.Filename == filename && x.Filesize == filesize).FirstOrDefault();

				if (result != null) {
					videoInfoLocalCache.Add(videokey, result);
				}
			}

			return result;

		}

		VideoInfoRemote GetVideoInfoRemote(string url) {

			VideoInfoRemote result = null;

			if (videoInfoRemoteCache.ContainsKey(url)) {

				result = videoInfoRemoteCache[url];

			} else {
				result = connection.Table<VideoInfoRemote>().Where(x => x.URL == url).FirstOrDefault();

				if (result != null) {
					videoInfoRemoteCache.Add(url, result);
				}
			}

			return result;
		}

		public string GetThumbnailPath(string filename, long filesize) {

			var video = GetVideoInfoLocal(filename, filesize);

			// Null means no row exists yet; a row with no thumbnail also gives null.
			return video != null ? video.ThumbnailFile : null;
		}

		public void UpdateThumbnailPath(string filename, long filesize, string thumbnailPath) {

			var video = GetVideoInfoLocal(filename, filesize);

			// A new row is inserted and then cached under the same "name/size" key that
			// GetVideoInfoLocal builds; Add cannot collide because the lookup just missed the
			// cache.
			if (video == null) {
				video = InitVideoInfoLocal(filename, filesize);
				video.ThumbnailFile = thumbnailPath;

				connection.Insert(video);
				videoInfoLocalCache.Add(filename + "/" + filesize, video);
			} else {
				video.ThumbnailFile = thumbnailPath;
				// Only existing local rows get Updated stamped here; new rows take Added and
				// Updated from InitVideoInfoLocal.
				video.Updated = DateTime.Now;
				connection.Update(video);
			}
		}

		public void UpdateThumbnailPath(string url, string thumbnailPath) {

			var video = GetVideoInfoRemote(url);

			if (video == null) {
				video = InitVideoInfoRemote(url);
				video.ThumbnailFile = thumbnailPath;

				connection.Insert(video);
				videoInfoRemoteCache.Add(url, video);
			} else {
				video.ThumbnailFile = thumbnailPath;
				// Remote rows have no Updated column, so only the changed field is written.
				connection.Update(video);
			}

		}

		// vr format management

		public string GetVRFormat(string filename, long filesize) {

			var video = GetVideoInfoLocal(filename, filesize);

			return video != null ? video.VRMode : null;

		}

		public string GetVRFormat(string url) {

			var video = GetVideoInfoRemote(url);

			return video != null ? video.VRMode : null;
		}

		public void UpdateVRFormat(string filename, long filesize, string vrFormatCode) {
			var video = GetVideoInfoLocal(filename, filesize);

			if (video == null) {
				video = InitVideoInfoLocal(filename, filesize);
				video.VRMode = vrFormatCode;

				connection.Insert(video);
				videoInfoLocalCache.Add(filename + "/" + filesize, video);
			} else {
				video.VRMode = vrFormatCode;
				video.Updated = DateTime.Now;
				connection.Update(video);
			}

		}

		public void UpdateVRFormat(string url, string vrFormatCode) {

			var video = GetVideoInfoRemote(url);

			if (video == null) {
				video = InitVideoInfoRemote(url);
				video.VRMode = vrFormatCode;

				connection.Insert(video);
				videoInfoRemoteCache.Add(url, video);
			} else {
				video.VRMode = vrFormatCode;
				connection.Update(video);
			}
		}

		// favorites management

		public bool IsFavorite(string filename, long filesize) {

			var video = GetVideoInfoLocal(filename, filesize);

			// A video with no row counts as not a favorite.
			return video != null ? video.Favorite : false;
		}

		public void UpdateVideoFavorite(string filename, long filesize, bool isFavorite) {

			var video = GetVideoInfoLocal(filename, filesize);

			if (video == null) {
				video = InitVideoInfoLocal(filename, filesize);
				video.Favorite = isFavorite;

				connection.Insert(video);
				videoInfoLocalCache.Add(filename + "/" + filesize, video);
			} else {
				video.Favorite = isFavorite;
				video.Updated = DateTime.Now;
				connection.Update(video);
			}
		}


		// misc

		VideoInfoLocal InitVideoInfoLocal(string filename, long filesize) {
			// Leaves ThumbnailFile and VRMode null; the caller sets the one field it is changing
			// before the insert.
			return new VideoInfoLocal() {
				Filename = filename,
				Filesize = filesize,
				Favorite = false,
                Added = DateTime.Now,
                Updated = DateTime.Now
			};
		}

		VideoInfoRemote InitVideoInfoRemote(string url) {
			return new VideoInfoRemote() {
				URL = url,
                Added = DateTime.Now
			};
		}
	}
}
