/*
 * Defines the rows of the three SQLite tables: a unique key/value pair, used for the schema
 * version, and per-video data for local files and for remote URLs. The attributes drive the schema
 * the library builds, and Id is assigned by the database on insert.
 */
using UnityEngine;
using SQLite4Unity3d;
using System;

namespace Dorvolin.Db {
    public class KeyValueStore {

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [Unique]
        public string Key { get; set; }

        public string Value { get; set; }

        public override string ToString() {
            // Arguments are reordered by index, giving for example "[KV: VERSION => 1 (ID 1)]".
            return string.Format("[KV: {1} => {2} (ID {0})]", Id, Key, Value);
        }
    }

	public class VideoInfoLocal {

		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		[NotNull, MaxLength(1024)]
		public string Filename { get; set; }
		/// <summary>
		/// Filesize together with Filename forms the lookup for a local row; neither column is
		/// unique in the schema.
		/// </summary>
		public long Filesize { get; set; }
		[MaxLength(512)]
		public string ThumbnailFile { get; set; }
		public string VRMode { get; set; }
		public bool Favorite { get; set; }
		[NotNull]
		public DateTime Added { get; set; }
        [NotNull]
        public DateTime Updated { get; set; }

		public override string ToString() {
			return string.Format ("[VideoInfoLocal: ID={0}, file={1}, size={4}, thumb={2}, vrmode={3}]", 
				Id, 
				Filename,
				ThumbnailFile,
				VRMode,
				Filesize 
			);
		}
	}

	public class VideoInfoRemote {

		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }

		[NotNull, MaxLength(2048)]
		public string URL { get; set; }
		public string ThumbnailFile { get; set; }
		public string VRMode { get; set; }
		[NotNull]
		public DateTime Added { get; set; }
		
		public override string ToString() {
			return string.Format ("[VideoInfoRemote: ID={0}, url={1}, thumb={2}, vrmode={3}]", 
				Id, 
				URL,
				ThumbnailFile,
				VRMode 
			);
		}
	}
}
