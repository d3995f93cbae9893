/*
 * Tests DatabaseManager against the SQLite file vrepic.db in the persistent data folder. The tests
 * check that a fresh start leaves version 1 and that a second manager sees rows the first wrote.
 * They check that rows are keyed by file name and size, or by URL alone, and that a miss is looked
 * up again. They also check that a stored version of 'x' leads to working tables and version 1.
 */
using System.IO;
using Dorvolin;
using Microsoft.Data.Sqlite;
using UnityEngine;
using Xunit;

namespace Dorvolin.Tests {
    public class DatabaseTests {

        static string Version(string folder) {
            // Pooling=False means the connection is not kept open in a pool once disposed, so this
            // check leaves the file as it found it.
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "vrepic.db") + ";Pooling=False")) {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = "select Value from KeyValueStore where Key = 'VERSION'";
                // ExecuteScalar gives the Value of the first matching row; with no VERSION row it
                // gives null.
                return (string)command.ExecuteScalar();
            }
        }

        [Fact]
        public void FirstRunCopiesTheBundledDatabaseAndASecondStartKeepsItsRows() {
            var db = World.Holder<DatabaseManager>();
            Assert.Equal("1", Version(Application.persistentDataPath));

            db.UpdateThumbnailPath("a.mp4", 10, "/thumbs/a");
            db.UpdateVRFormat("a.mp4", 10, "360tb");
            db.UpdateVideoFavorite("a.mp4", 10, true);
            db.UpdateThumbnailPath("http://example.com/v.mp4", "/thumbs/v");
            db.UpdateVRFormat("http://example.com/v.mp4", "180sbs");

            // A second manager on a new object reads the same file, as on a second start, and must
            // see what the first one wrote.
            var again = new GameObject("again").AddComponent<DatabaseManager>();
            Assert.Equal("/thumbs/a", again.GetThumbnailPath("a.mp4", 10));
            Assert.Equal("360tb", again.GetVRFormat("a.mp4", 10));
            Assert.True(again.IsFavorite("a.mp4", 10));
            Assert.Equal("180sbs", again.GetVRFormat("http://example.com/v.mp4"));
        }

        [Fact]
        public void EntriesAreKeyedByNameAndSizeAndMissesAreNotCached() {
            var db = World.Holder<DatabaseManager>();
            db.UpdateVRFormat("k.mp4", 100, "180mono");
            // Same name but one byte more in size finds no row, so the format is null and the
            // favorite false.
            Assert.Null(db.GetVRFormat("k.mp4", 101));
            Assert.False(db.IsFavorite("k.mp4", 101));
            db.UpdateVideoFavorite("k.mp4", 100, true);
            Assert.Equal("180mono", db.GetVRFormat("k.mp4", 100));

            // A row that another connection adds after a miss is found on the next call.
            Assert.Null(db.GetThumbnailPath("late.mp4", 1));
            // This row comes from a different manager, so db finds it only because its earlier
            // miss was not kept.
            new GameObject("other").AddComponent<DatabaseManager>().UpdateThumbnailPath("late.mp4", 1, "/thumbs/late");
            Assert.Equal("/thumbs/late", db.GetThumbnailPath("late.mp4", 1));
        }

        [Fact]
        public void AnUnreadableVersionCreatesTheTablesAndSetsTheVersion() {
            World.Start();
            var data = Application.persistentDataPath;
            var folder = Directory.CreateDirectory(Path.Combine(World.Root, "oldversion")).FullName;
            using (var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "vrepic.db") + ";Pooling=False")) {
                connection.Open();
                var command = connection.CreateCommand();
                // Only KeyValueStore exists, with VERSION 'x', so the favorite below can be stored
                // only if the manager makes the other tables.
                command.CommandText = "create table KeyValueStore (Id integer primary key autoincrement, Key varchar, Value varchar); insert into KeyValueStore (Key, Value) values ('VERSION', 'x')";
                command.ExecuteNonQuery();
            }
            // The finally puts the shared data folder back so that other tests do not open the
            // old-version file.
            try {
                Application.persistentDataPath = folder;
                var db = new GameObject("old").AddComponent<DatabaseManager>();
                db.UpdateVideoFavorite("f.mp4", 1, true);
                Assert.True(db.IsFavorite("f.mp4", 1));
            } finally {
                Application.persistentDataPath = data;
            }
            Assert.Equal("1", Version(folder));
        }
    }
}
