/*
 * Tests DBAccess against one database file beside the test runner, which the static constructor
 * deletes before the first test. Each test opens DBAccess with three genre names and registers
 * folders under the temp path. It then writes tagged MP3 files with MP3Tests.WriteMP3 and inserts
 * them. Results are checked through DBAccess's own queries, or by reading tables directly over
 * SQLite with stored. A WinForms timer polls every 100 ms for an open form, keeps its caption and
 * closes it, so a test can assert that an error dialog appeared.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using SYVILIA.MP3Lib;
using Xunit;

namespace SYVILIA.DatabaseAccess.Tests
{
	// These share the one database beside the runner and DBAccess's static genre flag, so they
	// run in this one class, one after another, each with its own folder and file names.
	public class DBAccessTests : IDisposable
	{
		/// <summary>
		/// Machine name that every test folder is registered under; GetRootFolders is asked for
		/// this node's roots only.
		/// </summary>
		private const string Node = "TESTNODE";
		private static readonly string database = Path.Combine(Application.StartupPath, "ReMp3Files.mdb");
		private static readonly ArrayList genres = new ArrayList { "Blues", "Classic Rock", "Country" };

		private readonly Timer dialogCloser = new Timer();
		private string dialogCaption;

		static DBAccessTests()
		{
			// Runs once, before any test, so every run starts from an empty catalogue; rows left
			// by an earlier run would break the Single and exact-list assertions.
			File.Delete(database);
		}

		// An error dialog is closed at once, so that a broken job fails its test and does not
		// wait for a click.
		public DBAccessTests()
		{
			dialogCloser.Interval = 100;
			dialogCloser.Tick += delegate
			{
				// With no form open the tick does nothing; otherwise only the first open form is
				// recorded and closed on each tick.
				if(Application.OpenForms.Count == 0)
					return;
				dialogCaption = Application.OpenForms[0].Text;
				Application.OpenForms[0].Close();
			};
			dialogCloser.Start();
		}

		public void Dispose()
		{
			dialogCloser.Stop();
		}

		private static DBAccess open()
		{
			DBAccess db = new DBAccess();
			// Registers the three names, so tag numbers 0, 1 and 2 map to Blues, Classic Rock and
			// Country.
			db.createGenres(genres);
			return db;
		}

		private static string folder(DBAccess db, string name, int parentFolderID = 0)
		{
			string path = Path.Combine(Path.GetTempPath(), "DBAccessTests", name);
			// A folder given no parent is flagged as a root (1) with parent 0; a child gets flag 0
			// and the parent's ID.
			db.updateFolder(Node, path, parentFolderID == 0 ? 1 : 0, parentFolderID);
			return path;
		}

		private static MP3 mp3(string folder, string file, string artist, string album, byte genre, string year = "2001", string comment = "Tagged")
		{
			// The tag is written to disk and read back through MP3, so inserted rows pass through
			// the real tag parser.
			return new MP3(MP3Tests.WriteMP3(Path.Combine(folder, file), artist, album, year, comment, genre));
		}

		private static void insert(DBAccess db, MP3 file)
		{
			// insertMP3 takes its argument by ref, so the value is copied into a local first,
			// letting callers pass an expression.
			db.insertMP3(ref file);
		}

		private static string[] column(DataSet ds, int index = 0)
		{
			return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[index].ToString()).ToArray();
		}

		private static string[] files(DBAccess db, string type, string name)
		{
			// Column 0 of the node data is the folder and column 1 the file name.
			return column(db.getClassifiedNodeData(type, name), 1);
		}

		[Fact]
		public void CreateGenresMapsTheTagNumberToItsName()
		{
			DBAccess db = open();
			// A second createGenres must not add the names again: the table is still expected to
			// hold exactly three rows.
			open();
			string dir = folder(db, "genres");
			insert(db, mp3(dir, "g.mp3", "Genre Artist", "Genre Album", 2));
			insert(db, mp3(dir, "none.mp3", "Genre Artist", "Genre Album", 255));

			Assert.Equal(genres.ToArray(), stored("SELECT genreName FROM tblGenre ORDER BY genreID"));
			// Tag 2 is the third name, Country, and only g.mp3 carries it, so exactly one folder
			// row is expected; the file tagged 255 matches no genre name.
			Assert.Equal(new[] { dir }, column(db.getClassifiedNodeData("ByGenre", "Country")));
		}

		[Fact]
		public void UpdateFolderAddsANewFolderOnceAndKeepsItsID()
		{
			DBAccess db = open();
			// AutoNumber keys are Long Integers: the IDs go past 32767.
			stored("DELETE FROM sqlite_sequence WHERE name = 'tblFolders'; INSERT INTO sqlite_sequence VALUES ('tblFolders', 40000)");
			string dir = Path.Combine(Path.GetTempPath(), "DBAccessTests", "update-folder");
			// A folder not catalogued before gives false.
			Assert.False(db.updateFolder(Node, dir, 1, 0));
			insert(db, mp3(dir, "f.mp3", "Folder Artist", "Folder Album", 0));
			Assert.False(db.updateFolder(Node, dir + "-new", 1, 0));
			// The folder set last has no files yet.
			Assert.False(db.folderFileExists());

			// Registering the same path again gives true and makes it current again, and f.mp3 was
			// inserted under it.
			Assert.True(db.updateFolder(Node, dir, 1, 0));
			Assert.True(db.folderFileExists());
			db.connectDB();
			// Both IDs come after 40000, past the Int16 range, and they must still differ.
			Assert.NotEqual(db.getFolderNum(dir), db.getFolderNum(dir + "-new"));
		}

		[Fact]
		public void InsertMP3ReusesArtistAndAlbumAndFillsAnEmptyYearAndComment()
		{
			DBAccess db = open();
			string dir = folder(db, "insert");
			insert(db, mp3(dir, "one.mp3", "Insert Artist", "Insert Album", 1));
			// Empty year and comment are stored as the current year and "No Comment exists", as
			// the assertion below checks.
			insert(db, mp3(dir, "two.mp3", "Insert Artist", "Insert Album", 1, "", ""));

			Assert.Equal(new[] { "one.mp3", "two.mp3" }, files(db, "ByArtist", "Insert Artist"));
			Assert.Equal(new[] { "one.mp3", "two.mp3" }, files(db, "ByAlbum", "Insert Album"));
			Assert.Equal(new[] { "2001|Tagged", DateTime.Now.Year + "|No Comment exists" },
				stored("SELECT [year] || '|' || comment FROM tblFiles WHERE fileName IN ('one.mp3', 'two.mp3') ORDER BY fileName"));
			// A single row proves the second insert reused the artist instead of adding another.
			Assert.Single(stored("SELECT artistID FROM tblArtist WHERE artistName = 'Insert Artist'"));
			Assert.Single(stored("SELECT albumID FROM tblAlbum WHERE albumName = 'Insert Album'"));
		}

		private static string[] stored(string query)
		{
			// Reads the database file over its own SQLite connection, bypassing DBAccess; a
			// statement with no result set, as used at the start of the folder test, gives an
			// empty array.
			using(SqliteConnection connection = new SqliteConnection("Data Source=" + database))
			{
				DataTable table = new DataTable();
				new SqliteDataAdapter(query, connection).Fill(table);
				return table.Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
			}
		}

		[Fact]
		public void UpdateMP3RewritesOnlyACataloguedFile()
		{
			DBAccess db = open();
			string dir = folder(db, "update");
			insert(db, mp3(dir, "u.mp3", "Old Artist", "Old Album", 0));

			MP3 changed = mp3(dir, "u.mp3", "New Artist", "New Album", 2);
			db.updateMP3(ref changed);
			// This file was never inserted, so updating it must leave no trace, not even a new
			// artist row.
			MP3 unknown = mp3(dir, "not-catalogued.mp3", "Unknown Artist", "Unknown Album", 2);
			db.updateMP3(ref unknown);

			Assert.Empty(files(db, "ByArtist", "Old Artist"));
			Assert.Equal(new[] { "u.mp3" }, files(db, "ByArtist", "New Artist"));
			Assert.Equal(new[] { "u.mp3" }, files(db, "ByAlbum", "New Album"));
			Assert.Empty(stored("SELECT artistID FROM tblArtist WHERE artistName = 'Unknown Artist'"));
		}

		[Fact]
		public void GetRootFoldersListsOnlyTheNodesRoots()
		{
			DBAccess db = open();
			string root = folder(db, "roots");
			db.connectDB();
			// Registered as a child of the root's ID, so it must not be listed as a root.
			string sub = folder(db, "roots-sub", db.getFolderNum(root));
			db.updateFolder("OTHERNODE", root + "-other", 1, 0);

			string[] roots = column(db.GetRootFolders(Node));
			Assert.Contains(root, roots);
			Assert.DoesNotContain(sub, roots);
			Assert.DoesNotContain(root + "-other", roots);
		}

		[Fact]
		public void GetAllLoggedSubFoldersListsTheChildrenOfTheFoldersID()
		{
			DBAccess db = open();
			string parent = folder(db, "parent");
			db.connectDB();
			int parentID = db.getFolderNum(parent);
			string child = folder(db, "parent-child", parentID);

			Assert.Equal(new[] { child }, column(db.getAllLoggedSubFolders(parentID)));
			db.connectDB();
			// A path never registered gives -1.
			Assert.Equal(-1, db.getFolderNum(parent + "-unknown"));
		}

		[Fact]
		public void RemoveFilesForgetsOnlyTheCurrentFoldersFiles()
		{
			DBAccess db = open();
			string kept = folder(db, "remove-kept");
			insert(db, mp3(kept, "k.mp3", "Remove Artist", "Remove Album", 0));
			string removed = folder(db, "remove-gone");
			insert(db, mp3(removed, "r.mp3", "Remove Artist", "Remove Album", 0));
			Assert.True(db.folderFileExists());

			// Acts on the folder most recently passed to updateFolder, remove-gone, so the file in
			// remove-kept stays.
			db.RemoveFiles();
			Assert.False(db.folderFileExists());
			Assert.Equal(new[] { "k.mp3" }, files(db, "ByArtist", "Remove Artist"));
		}

		[Fact]
		public void RemoveFolderForgetsTheTrimmedFolder()
		{
			DBAccess db = open();
			string dir = folder(db, "remove-folder");
			// Spaces around the path are trimmed before it is matched.
			db.RemoveFolder("  " + dir + " ");
			db.connectDB();
			Assert.Equal(-1, db.getFolderNum(dir));
		}

		[Fact]
		public void GetClassifiedDataListsEachNameOnce()
		{
			DBAccess db = open();
			string dir = folder(db, "classified");
			insert(db, mp3(dir, "c1.mp3", "Classified Artist", "Classified Album", 0));
			insert(db, mp3(dir, "c2.mp3", "Classified Artist", "Classified Album", 0));

			Assert.Single(column(db.getClassifiedData("ByArtist")), "Classified Artist");
			Assert.Single(column(db.getClassifiedData("ByAlbum")), "Classified Album");
			// Both files carry tag 0, Blues, yet the name appears once.
			Assert.Single(column(db.getClassifiedData("ByGenre")), "Blues");
		}

		[Fact]
		public void GetClassifiedNodeDataGivesFolderAndFileOfEachMatch()
		{
			DBAccess db = open();
			string dir = folder(db, "node-data");
			insert(db, mp3(dir, "n.mp3", "Node Artist", "Node Album", 1));

			foreach(string[] query in new[] { new[] { "ByArtist", "Node Artist" }, new[] { "ByAlbum", "Node Album" }, new[] { "ByGenre", "Classic Rock" } })
			{
				// Other tests add rows under the same names, so the match is picked by file name.
				DataRow row = db.getClassifiedNodeData(query[0], query[1]).Tables[0].Rows.Cast<DataRow>().Single(r => r[1].Equals("n.mp3"));
				Assert.Equal(dir, row[0]);
			}
		}

		[Fact]
		public void AnErrorIsReportedInTheErrorDialog()
		{
			// "ByYear" is not a known type: the call returns null and raises the error dialog.
			Assert.Null(new DBAccess().getClassifiedData("ByYear"));
			Assert.Equal("Database Access ERROR", dialogCaption);
		}
	}
}
