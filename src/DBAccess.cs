/*
 * Stores and queries an MP3 catalogue in an Access database file opened through the Jet OLE DB
 * provider, with tables for folders, files, artists, albums and genres. Writing a file first turns
 * its artist, album, genre and folder into integer ids held in the AutoArtistID, AutoAlbumID,
 * AutoGenreID and AutoFolderID fields, and only then builds the tblFiles row from those fields, so
 * the lookup steps must run before the write. Missing artist, album and folder rows are added
 * through a command-built data adapter whose RowUpdated handler copies the new identity into the
 * matching field. Genres are seeded once per process from a list by createGenres, and getGenreNum
 * uses the tag's genre number as an index into that same list. Query methods return DataSets
 * filled through their own adapters, and caught errors are shown in a message box, most of them
 * only while hasActiveThreads is true.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using SYVILIA.MP3Lib;

namespace SYVILIA.DatabaseAccess
{
	public class DBAccess
	{ 
		#region Private Vars
		/// <summary>
		/// Points the Jet provider at the .mdb file beside the executable; adapters built from this
		/// string rather than from the shared connection open and close their own connection during
		/// Fill or Update, so they don't need connectDB.
		/// </summary>
		private string connString		= "Provider=Microsoft.Jet.OLEDB.4.0;" 
											+ "Data source=" + Application.StartupPath 
											+ "\\ReMp3Files.mdb";
		/// <summary>
		/// The shared connection used by every OleDbCommand built here; it stays null until the
		/// first connectDB call, so a disConnectDB before that fails inside its own try and is only
		/// reported.
		/// </summary>
		private OleDbConnection connection; 
		/// <summary>
		/// The MP3 currently being written; set by updateMP3 or insertMP3 and read by each private
		/// step that follows in the same call.
		/// </summary>
		private MP3 workingMP3;
		/// <summary>
		/// Each adapter is rebuilt on every call of its method and given a fresh RowUpdated
		/// handler, so handlers never pile up on one instance.
		/// </summary>
		private OleDbDataAdapter daArtist;
		private OleDbDataAdapter daAlbum;
		private OleDbDataAdapter daFolder;
		/// <summary>
		/// Ids gathered for the current file; when a lookup step fails, the field keeps the
		/// previous file's value, except AutoGenreID, which getGenreNum resets to 0 first.
		/// </summary>
		private int AutoArtistID = 0;
		private int AutoAlbumID = 0;
		private int AutoGenreID = 0;
		private int AutoFolderID = 0;
		/// <summary>
		/// Static, so seeding tblGenre happens at most once per process across every instance; it
		/// is set only after every insert in createGenres has run.
		/// </summary>
		private static bool genresAdded = false;
		/// <summary>
		/// Genre names in the order passed to createGenres; until that call the list is empty and
		/// every getGenreNum lookup fails.
		/// </summary>
		private ArrayList arGenres = new ArrayList();
		/// <summary>
		/// Gates most error message boxes; updateMP3 and insertMP3 hold it true for the length of
		/// their call and clear it in finally.
		/// </summary>
		private bool activeThreads = false;
		#endregion
		/// <summary>
		/// Nothing is opened here; the first connectDB call creates the connection.
		/// </summary>
		public DBAccess()
		{ }
		#region Public Methods

		public bool hasActiveThreads
		{
			get{return activeThreads;}
			set{activeThreads = value;}
		}

		/// <summary>
		/// Rewrites an existing tblFiles row: when fileExists finds the MP3's folder and file name,
		/// artist, album, genre and folder ids are resolved in that order and updateMP3Details
		/// writes them; otherwise nothing is written. The ref parameter is only read.
		/// </summary>
		public void updateMP3(ref MP3 paramMP3)
		{
			try
			{
				this.workingMP3 = paramMP3;

				// Set before connecting so that failures in the steps below are shown.
				this.hasActiveThreads = true;
				if(connectDB())
				{
					if(fileExists())
					{
						updateArtist();
						updateAlbum();
						getGenreNum();
						// The folder row must already exist, for example from updateFolder;
						// otherwise getFolderNum reports the failure, closes the connection and
						// AutoFolderID keeps its previous value.
						getFolderNum(workingMP3.filePath);
						
						updateMP3Details();
						// The finally block calls disConnectDB again; it only closes an open
						// connection, so the second call does nothing.
						disConnectDB();
					}
					else
						disConnectDB();
				}
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DB access-\n\n   connection: "

						+ "\r\n\r\n            query: "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			finally
			{
				// Clearing the flag here means later errors from other callers stay silent unless
				// they set it themselves.
				this.disConnectDB();
				this.hasActiveThreads = false;
			}
}
		/// <summary>
		/// Same lookup order as updateMP3, then a new tblFiles row is added; no fileExists check
		/// runs here, so the caller chooses between this and updateMP3.
		/// </summary>
		public void insertMP3(ref MP3 paramMP3)
		{
			{
				try
				{
					this.workingMP3 = paramMP3;

					this.hasActiveThreads = true;
					if(connectDB())
					{
						updateArtist();
						updateAlbum();
						getGenreNum();
						getFolderNum(workingMP3.filePath);
						insertMP3Details();
						disConnectDB();
					}
				}
				catch(Exception ex)
				{
					if(this.hasActiveThreads)
						MessageBox.Show("Problem with DB access-\n\n   connection: "

						+ "\r\n\r\n            query: "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
							MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
				finally
				{
					this.disConnectDB();
					this.hasActiveThreads = false;
				}
			}

		}
		/// <summary>
		/// Returns the folder names flagged isRoot=1 for one node name, where a null node is
		/// matched as the empty string. Returns null when the connection can't be opened or the
		/// query throws.
		/// </summary>
		public DataSet GetRootFolders(string node)
		{
			{
				try
				{
					if(connectDB())
					{
						string selectCmd = "SELECT folderName "
							+"FROM tblFolders "
							+"WHERE isRoot=1 AND nodeName=?";
					
						OleDbDataAdapter da		= new OleDbDataAdapter(selectCmd,connString);
						// OLE DB binds ? placeholders by position, not by name, so the parameter
						// names are labels only and the order of the Add calls must match the
						// order of the ? marks.
						da.SelectCommand.Parameters.AddWithValue("@nodeName", node ?? String.Empty);
						DataSet ds	= new DataSet();
						// FillSchema loads column types and the primary key from the source before
						// Fill adds the rows.
						da.FillSchema(ds, SchemaType.Source, "Folders");
						da.Fill(ds, "Folders");
						disConnectDB();
						
						return ds;
					}
					
					return null;
				}
				catch(Exception ex)
				{
					if(this.hasActiveThreads)
						MessageBox.Show("Problem with DB access-\n\n   connection: "

						+ "\r\n\r\n            query: "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
							MessageBoxButtons.OK,MessageBoxIcon.Error);
					return null;
				}
				finally
				{
					disConnectDB();
				}
			}
		}
		
		/// <summary>
		/// Deletes every tblFiles row whose folderID equals AutoFolderID, the id left by the last
		/// updateFolder, getFolderNum or folder insert, so one of those must run for the intended
		/// folder first.
		/// </summary>
		public void RemoveFiles()
		{
			
			
			{
				try
				{
					if(connectDB())
					{
		
						OleDbCommand myCommand = new OleDbCommand();
		
						myCommand.Connection = connection;
						myCommand.CommandType = CommandType.Text;

						string cmdTxt	= "DELETE FROM tblFiles "
							+"WHERE tblFiles.folderID = "
							+this.AutoFolderID;
		
						myCommand.CommandText = cmdTxt;
						myCommand.ExecuteNonQuery();
					}
				}
				catch(Exception ex)
				{
					if(this.hasActiveThreads)
						MessageBox.Show("Problem with DB access-\n\n   connection: "

						+ "\r\n\r\n            query: "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
							MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
				finally
				{
					disConnectDB();
				}
			}
		}
		/// <summary>
		/// Deletes tblFolders rows named fold after surrounding spaces are trimmed; it issues no
		/// delete on tblFiles, which RemoveFiles covers. A null fold throws at Trim and is caught.
		/// </summary>
		public void RemoveFolder(string fold)
		{
			try
			{
				if(connectDB())
				{
					
					OleDbCommand myCommand = new OleDbCommand();
					
					myCommand.Connection = connection;
					myCommand.CommandType = CommandType.Text;

				
					string cmdTxt	= "DELETE FROM tblFolders "
						+ "WHERE (((tblFolders.folderName)=?))";
					
					myCommand.CommandText = cmdTxt;
					myCommand.Parameters.AddWithValue("@folderName", fold.Trim());
					myCommand.ExecuteNonQuery();
				}
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DB access-\n\n   connection: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
			finally
			{
				disConnectDB();
			}

		}
		
		/// <summary>
		/// Looks a folder up by name: when found, its folderID goes into AutoFolderID and true is
		/// returned; when absent, a row with node, root flag and parent id is inserted,
		/// daFolder_RowUpdated stores the new identity, and false is returned. Errors also return
		/// false, so false alone doesn't mean a row was added. Example: two calls of
		/// updateFolder("PC1", "C:\\Music", 1, 0) on an empty table return false and then true.
		/// </summary>
		public bool updateFolder(string node,string fldr, int isRoot, int parentFolderID)
		{
			try
			{
				
				string selectCmd	= "SELECT * FROM tblFolders "
					+ "WHERE folderName = ?";
			
				daFolder	= new OleDbDataAdapter(selectCmd,connString);
				daFolder.SelectCommand.Parameters.AddWithValue("@folderName", fldr ?? String.Empty);
			
				// The builder derives the INSERT used by Update from the SELECT *, and it relies
				// on the primary key that FillSchema loads.
				OleDbCommandBuilder cb = new OleDbCommandBuilder(daFolder);
			
				DataSet ds	= new DataSet();
				daFolder.FillSchema(ds, SchemaType.Source, "Folders");
				daFolder.Fill(ds, "Folders");
				// Attached after Fill and before Update, so the handler fires for the insert
				// below.
				daFolder.RowUpdated += new OleDbRowUpdatedEventHandler(daFolder_RowUpdated);
			
				// Zero rows means the name is unknown; with several rows of the same name, the
				// first one's id is used.
				if(ds.Tables["Folders"].Rows.Count==0)
				{
					//there isn't a record for this Folder so add it
					DataRow newRow	= ds.Tables["Folders"].NewRow();
					newRow["nodeName"]	= node;
					newRow["folderName"]	= fldr;
					newRow["isRoot"]	= isRoot;
					newRow["parentFolderID"] = parentFolderID;
					ds.Tables["Folders"].Rows.Add(newRow);
					daFolder.Update(ds.Tables["Folders"]);
					//return false when new folder is added to the database
					return false;
				}

				
				//if folder exists return true
				AutoFolderID = int.Parse(ds.Tables["Folders"].Rows[0]["folderID"].ToString());
				return true;
				
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DB access-\n\n   updateFolder: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
				return false;
			}
		}
		/// <summary>
		/// Returns the names of folders whose parentFolderID equals the argument; the adapter opens
		/// its own connection, and errors are shown whatever hasActiveThreads holds.
		/// </summary>
		public DataSet getAllLoggedSubFolders(int parentFolderID)
		{
			{
				try
				{
					string selectCmd = "SELECT tblFolders.folderName " 
						+ "FROM tblFolders "
						+ "WHERE tblFolders.parentFolderID =" 
						+ parentFolderID;
					OleDbDataAdapter da		= new OleDbDataAdapter(selectCmd,connString);
					DataSet ds	= new DataSet();
					da.FillSchema(ds, SchemaType.Source, "subFolders");
					da.Fill(ds, "subFolders");
			
					return ds;

				}
				catch(Exception ex)
				{
					MessageBox.Show("Problem with DB access-\n\n   getAllLoggedSubFolders: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
					return null;
				}
			}
		}
		/// <summary>
		/// Reads a folder's id through the shared connection, so connectDB must have opened it
		/// first; the id is stored in AutoFolderID and returned, and -1 is returned on any failure.
		/// </summary>
		public int getFolderNum(string folderName)
		{
			try
			{
				string cmdTxt	= "SELECT folderID FROM tblFolders " 
					+ "WHERE (((tblFolders.folderName)=?))";
						
				OleDbCommand myCommand;
				myCommand				= new OleDbCommand();
				myCommand.Connection	= connection;
				myCommand.CommandType	= CommandType.Text;
				myCommand.CommandText	= cmdTxt;
				myCommand.Parameters.AddWithValue("@folderName", folderName ?? String.Empty);

				// ExecuteScalar gives the first column of the first row; when no folder matches it
				// returns null and the int cast throws into the catch.
				AutoFolderID			= (int)myCommand.ExecuteScalar();
				return AutoFolderID;
			}
			catch(Exception ex)
			{
				// The message box and the disconnect both depend on the flag; either way the
				// result is -1.
				if(this.hasActiveThreads)
				{
						MessageBox.Show("Problem with DB access-\n\n   getFolderNum: "
						+ "\r\n\r\n            query: "
						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
					disConnectDB();
					return -1;
				}
			}
			return -1;
		}
		/// <summary>
		/// True when tblFiles holds at least one row for AutoFolderID, so that field must already
		/// refer to the folder of interest.
		/// </summary>
		public bool folderFileExists()
		{
			string selectCmd	= "SELECT tblFiles.fileName " 
				+"FROM tblFiles " 
				+"WHERE tblFiles.folderID=" + AutoFolderID;
			try
			{
				OleDbDataAdapter da		= new OleDbDataAdapter(selectCmd,connString);
				DataSet ds	= new DataSet();
				da.FillSchema(ds, SchemaType.Source, "Folder");
				da.Fill(ds, "Folder");
			
				return ds.Tables["Folder"].Rows.Count>0;
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DB access-\n\n   folderFileExists: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
				return false;
			}
		}
		/// <summary>
		/// Always replaces the list used by getGenreNum, even when seeding is skipped. The names
		/// are inserted into tblGenre only while the static flag is clear and the table is empty;
		/// if it already holds rows the flag stays false, so later calls check again.
		/// </summary>
		public void createGenres(ArrayList arGenres)
		{
			
			this.arGenres = arGenres;
			
			if(!DBAccess.genresAdded)
			{
				try
				{
					if(connectDB())
					{
					
						OleDbCommand myCommand = new OleDbCommand();
					
						myCommand.Connection = connection;
						myCommand.CommandType = CommandType.Text;
						if(this.genresExist())
						{
							disConnectDB();
							return;
						}

						// Parameters are cleared on each pass so that each insert binds only the
						// current name; a null entry is stored as the empty string.
						IEnumerator myEnum = arGenres.GetEnumerator();
						myEnum.Reset();
						
						
						while ( myEnum.MoveNext() )
						{
							string cmdTxt	= "INSERT INTO tblGenre (genreName) VALUES (?)";
							
							myCommand.CommandText = cmdTxt;
							myCommand.Parameters.Clear();
							myCommand.Parameters.AddWithValue("@genreName", (string)myEnum.Current ?? String.Empty);
							myCommand.ExecuteNonQuery();
							
						}
					
						disConnectDB();
						// If an insert throws partway through, the flag stays false while the
						// earlier names remain in the table, so the next call finds tblGenre
						// non-empty and skips.
						DBAccess.genresAdded = true;
					}
				}
				catch(Exception ex)
				{
					if(this.hasActiveThreads)
						MessageBox.Show("Problem with DB access-\n\n   createGenres: "

						+ "\r\n\r\n            query: "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
							MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
			}
		}

		/// <summary>
		/// This method closes the connection
		/// </summary>
		public void disConnectDB()
		{
			try
			{
				// Only an open connection is closed; the object is kept so that connectDB can test
				// its state.
				if(connection.State == System.Data.ConnectionState.Open)
					connection.Close();
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DBAccess-\n\n   disConnectDB: "
						+ "\r\n\r\n            "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// connects to the database using the connection string.
		/// </summary>
		public bool connectDB()
		{
			try
			{
				// An open connection is reused; otherwise a new one replaces the field, and false
				// is returned if it can't be opened.
				if(connection != null)
					if(connection.State == System.Data.ConnectionState.Open)
						return true;

				connection = new OleDbConnection(connString);
				connection.Open();
				return true;		

			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DBAccess-\n\n   connectDB : " + connString + "\r\n\r\n            "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
				return false;
			}
		}
		/// <summary>
		/// This returns the artists, albums or genres of the MP3 files in the database
		/// </summary>
		public DataSet getClassifiedData(string classifiedType)
		{
			string selectCmd	= "";

			//the user wants to sort by artist
			if(classifiedType.Equals("ByArtist"))
				selectCmd		= "SELECT DISTINCT tblArtist.artistName "
									+ "FROM tblArtist "
									+ "INNER JOIN tblFiles "
									+ "ON tblArtist.artistID = tblFiles.artistID";
			else if(classifiedType.Equals("ByAlbum"))
				selectCmd		= "SELECT DISTINCT tblAlbum.albumName " 
					+ "FROM tblAlbum " 
					+ "INNER JOIN tblFiles "
					+ "ON tblAlbum.albumID = tblFiles.albumID";
			else if(classifiedType.Equals("ByGenre"))
				selectCmd		= "SELECT DISTINCT tblGenre.genreName FROM tblGenre INNER JOIN tblFiles ON tblGenre.genreID = tblFiles.genreID";
				

				// Errors here are shown whatever hasActiveThreads holds, and null is returned.
				try
				{
					OleDbDataAdapter da		= new OleDbDataAdapter(selectCmd,connString);
					DataSet ds	= new DataSet();
					da.FillSchema(ds, SchemaType.Source, "ClassifiedData");
					da.Fill(ds, "ClassifiedData");
			
					return ds;

				}
				catch(Exception ex)
				{
					MessageBox.Show("Problem with DB access-\n\n   getClassifiedData: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
					return null;
				}
		}

		/// <summary>
		/// This returns all of the classified MP3 files in the database
		/// </summary>
		public DataSet getClassifiedNodeData(string classifiedType,string classifiedID)
		{
			string selectCmd	= "";

			//the user wants to sort by artist
			if(classifiedType.Equals("ByArtist"))
				selectCmd		= "SELECT tblFolders.folderName, tblFiles.fileName "
									+"FROM tblArtist "
									+"INNER JOIN (tblFolders "
									+"INNER JOIN tblFiles "
									+"ON tblFolders.folderID = tblFiles.folderID) "
									+"ON tblArtist.artistID = tblFiles.artistID "
									+"WHERE (((tblArtist.artistName)=?))";
			else if(classifiedType.Equals("ByAlbum"))
				selectCmd		= "SELECT tblFolders.folderName, tblFiles.fileName "
					+"FROM tblAlbum "
					+"INNER JOIN (tblFolders "
					+"INNER JOIN tblFiles "
					+"ON tblFolders.folderID = tblFiles.folderID) "
					+"ON tblAlbum.albumID = tblFiles.albumID "
					+"WHERE (((tblAlbum.albumName)=?))";
			else if(classifiedType.Equals("ByGenre"))
				selectCmd		= "SELECT tblFolders.folderName, tblFiles.fileName " 
					+ "FROM tblFolders " 
					+ "INNER JOIN (tblGenre "
					+ "INNER JOIN tblFiles "
					+ "ON tblGenre.genreID = tblFiles.genreID) "
					+ "ON tblFolders.folderID = tblFiles.folderID "
					+ "WHERE (((tblGenre.genreName)=?))";

			try
			{
				OleDbDataAdapter da		= new OleDbDataAdapter(selectCmd,connString);
				// All three queries have one ? placeholder, so one parameter serves whichever text
				// was chosen.
				da.SelectCommand.Parameters.AddWithValue("@classifiedID", classifiedID ?? String.Empty);
				DataSet ds	= new DataSet();
				da.FillSchema(ds, SchemaType.Source, "ClassifiedNodeData");
				da.Fill(ds, "ClassifiedNodeData");
			
				return ds;

			}
			catch(Exception ex)
			{
				MessageBox.Show("Problem with DB access-\n\n   getClassifiedNodeData: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
					MessageBoxButtons.OK,MessageBoxIcon.Error);
				return null;
			}
		}
		#endregion
		#region Private Methods
		
		/// <summary>
		/// This method updates the details of an existing file.
		/// </summary>
		private void updateMP3Details()
		{
			try
			{
				
				OleDbCommand myCommand = new OleDbCommand();

				myCommand.Connection = connection;
				myCommand.CommandType = CommandType.Text;

				// The three ids are joined into the text as numbers, while year, comment and file
				// name go in as parameters in that ? order; the brackets quote the year column
				// name for the Jet SQL parser.
				string cmdTxt	= "UPDATE tblFiles SET artistID = "
					+ AutoArtistID + ", albumID = "+ AutoAlbumID 
					+ ", [year] = ?" 
					+ ", comment  = ?" 
					+ ", genreID = " +AutoGenreID 
					+ " WHERE folderID=" + AutoFolderID 
					+ " AND fileName=?";
								
					myCommand.CommandText = cmdTxt;
					myCommand.Parameters.AddWithValue("@year", workingMP3.id3Year ?? String.Empty);
					myCommand.Parameters.AddWithValue("@comment", workingMP3.id3Comment ?? String.Empty);
					myCommand.Parameters.AddWithValue("@fileName", workingMP3.fileFileName ?? String.Empty);
					myCommand.ExecuteNonQuery();
			}
			catch(OleDbException ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DB access-\n\n   updateMP3Details: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// Adds the tblFiles row from the resolved ids and the tag text on the shared connection;
		/// exceptions other than OleDbException pass to insertMP3's catch.
		/// </summary>
		private void insertMP3Details()
		{
			{
				try
				{
				
					OleDbCommand myCommand = new OleDbCommand();
				
					myCommand.Connection = connection;
					myCommand.CommandType = CommandType.Text;

					// An empty tag year becomes the current year as a string and an empty comment
					// becomes a fixed text; a null year or comment throws at Equals.
					string year = !workingMP3.id3Year.Equals(String.Empty)?workingMP3.id3Year:System.DateTime.Now.Year.ToString();
					string comment = !workingMP3.id3Comment.Equals(String.Empty)?workingMP3.id3Comment:"No Comment exists";

					string cmdTxt = "INSERT INTO tblFiles (folderID,fileName,artistID,albumID,[year],comment,genreID) VALUES ("
						+ AutoFolderID + ",?," + AutoArtistID 
						+ "," +  AutoAlbumID + ",?,?," + AutoGenreID + ")";
				
					myCommand.CommandText = cmdTxt;
					// Added as fileName, year, comment to match the three ? marks in the VALUES
					// list.
					myCommand.Parameters.AddWithValue("@fileName", workingMP3.fileFileName ?? String.Empty);
					myCommand.Parameters.AddWithValue("@year", year);
					myCommand.Parameters.AddWithValue("@comment", comment);
					myCommand.ExecuteNonQuery();
				}
				catch(OleDbException ex)
				{
					if(this.hasActiveThreads)
						MessageBox.Show("Problem with DB access-\n\n   insertMP3Details: "
						
						+ "\r\n\r\n            query: "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
				}
			}
		}
		/// <summary>
		/// this method updates an artist if it exists and inserts it if it does not.
		/// </summary>
		private void updateArtist()
		{
			// Finds the artist row by name: an existing row gives AutoArtistID directly, while a
			// missing one is inserted and daArtist_RowUpdated sets AutoArtistID from its new
			// identity.
			try
			{
				string selectCmd	= "SELECT * FROM tblArtist "
										+ "WHERE artistName= ?";
			
				daArtist			= new OleDbDataAdapter(selectCmd,connString);
				daArtist.SelectCommand.Parameters.AddWithValue("@artistName", workingMP3.id3Artist ?? String.Empty);
			
				OleDbCommandBuilder cb = new OleDbCommandBuilder(daArtist);
			
				DataSet ds	= new DataSet();
				daArtist.FillSchema(ds, SchemaType.Source, "Artist");
				daArtist.Fill(ds, "Artist");
				// Attached after Fill and before Update so it fires for the insert.
				daArtist.RowUpdated += new OleDbRowUpdatedEventHandler(daArtist_RowUpdated);
			
				if(ds.Tables["Artist"].Rows.Count==0)
				{
					//there isn't a record for this artist so add it
					DataRow newRow	= ds.Tables["Artist"].NewRow();
					newRow["artistName"]	= workingMP3.id3Artist;
					ds.Tables["Artist"].Rows.Add(newRow);
					daArtist.Update(ds.Tables["Artist"]);
				}
				else
					AutoArtistID = int.Parse(ds.Tables["Artist"].Rows[0]["artistID"].ToString());
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DB access-\n\n   updateArtist: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		private void getGenreNum()
		{
			// After the index step, the genre name is looked up in tblGenre on the shared
			// connection. Example: with the list {"A","B","C"} and tag genre 2, the name "C" is
			// searched, and its genreID becomes AutoGenreID.
			try
			{
				OleDbCommand myCommand = new OleDbCommand();
				myCommand.Connection = connection;
				myCommand.CommandType = CommandType.Text;
				// The tag's genre number is used as an index into the list given to createGenres.
				// A number outside that list throws and leaves AutoGenreID at 0, no genre.
				AutoGenreID = 0;
				string genre = (string)arGenres[workingMP3.id3Genre];

					
				string cmdTxt	= "SELECT genreID FROM tblGenre "
					+ "WHERE genreName= ?";
				myCommand.CommandText = cmdTxt;
				myCommand.Parameters.AddWithValue("@genreName", genre ?? String.Empty);

					// A name missing from tblGenre makes ExecuteScalar return null; the cast
					// throws and AutoGenreID stays 0.
					AutoGenreID = (int)myCommand.ExecuteScalar();
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DB access-\n\n   getGenreNum: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		private void updateAlbum()
		{
			// Same pattern as updateArtist, for tblAlbum and AutoAlbumID.
			try
			{
				string selectCmd	= "SELECT * FROM tblAlbum "
					+ "WHERE albumName= ?";

				daAlbum				= new OleDbDataAdapter(selectCmd,connString);
				daAlbum.SelectCommand.Parameters.AddWithValue("@albumName", workingMP3.id3Album ?? String.Empty);

				OleDbCommandBuilder cb = new OleDbCommandBuilder(daAlbum);

				DataSet ds	= new DataSet();
				daAlbum.FillSchema(ds, SchemaType.Source, "Album");
				daAlbum.Fill(ds, "Album");
				daAlbum.RowUpdated += new OleDbRowUpdatedEventHandler(daAlbum_RowUpdated);

				if(ds.Tables["Album"].Rows.Count==0)
				{
					//there isn't a record for this album so add it
					DataRow newRow	= ds.Tables["Album"].NewRow();
					newRow["albumName"]	= workingMP3.id3Album;
					ds.Tables["Album"].Rows.Add(newRow);
					daAlbum.Update(ds.Tables["Album"]);
				}
				else
					AutoAlbumID = int.Parse(ds.Tables["Album"].Rows[0]["albumID"].ToString());
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DB access-\n\n   updateAlbum: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// This method is used to determine if the file that we're about classify 
		/// already exists in the database. Returns true if it does and false if it
		/// doesn't
		/// </summary>
		private bool fileExists()
		{
			// The folder is matched on the MP3's filePath and the file on its file name, and both
			// must match in one joined row.
			string cmdTxt	= "SELECT tblFolders.folderName, tblFiles.fileName "
				+"FROM tblFolders "
				+"INNER JOIN tblFiles "
				+"ON tblFolders.folderID = tblFiles.folderID "
				+"WHERE (((tblFolders.folderName)=?) "
				+"AND ((tblFiles.fileName)=?))";

			try
			{
				OleDbDataAdapter da		= new OleDbDataAdapter(cmdTxt,connString);
				da.SelectCommand.Parameters.AddWithValue("@folderName", workingMP3.filePath ?? String.Empty);
				da.SelectCommand.Parameters.AddWithValue("@fileName", workingMP3.fileFileName ?? String.Empty);
				DataSet ds	= new DataSet();
				da.FillSchema(ds, SchemaType.Source, "File");
				da.Fill(ds, "File");
			
				return ds.Tables["File"].Rows.Count>0;
				
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DB access-\n\n   fileExists: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
				// An error also gives false, so updateMP3 then writes nothing.
				return false;
			}
		}
		/// <summary>
		/// This method is used to determine if the genres already exist in the database. 
		/// Returns true if they do and false if they don't.
		/// </summary>
		private bool genresExist()
		{
			
			
			// Any row at all counts as existing; the names are not compared with the list passed
			// to createGenres.
			string selectCmd	= "SELECT tblGenre.genreName "
				+ "FROM tblGenre";

			try
			{
				OleDbDataAdapter da		= new OleDbDataAdapter(selectCmd,connString);
				DataSet ds	= new DataSet();
			
				da.FillSchema(ds, SchemaType.Source, "Genres");
				da.Fill(ds, "Genres");
			
				return (ds.Tables["Genres"].Rows.Count>0);
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DB access-\n\n   genresExist: "

					+ "\r\n\r\n            query: "

					+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
				return false;
			}
		}
		/// <summary>
		/// This method is used to determine if we are inserting an artist record into the database.
		/// If we are then we have to retrieve the artistID so we can store it in the tblFiles table
		/// </summary>
		private void daArtist_RowUpdated(object sender, OleDbRowUpdatedEventArgs e)
		{
			try
			{
				// Only rows whose INSERT succeeded are handled; other statements and failed rows
				// are ignored.
				if(e.Status == System.Data.UpdateStatus.Continue 
					&& e.StatementType == System.Data.StatementType.Insert)
				{
					// The adapter still holds its connection open while raising the event, so
					// @@IDENTITY on that same connection returns the id produced by this insert.
					OleDbCommand 	idCMD	= new OleDbCommand("SELECT @@IDENTITY", e.Command.Connection);
					//retrieve the autoincremented id
					AutoArtistID = int.Parse(idCMD.ExecuteScalar().ToString());
				}
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DBAccess-\n\n   daArtist_RowUpdated : " + connString + "\r\n\r\n            "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// This method is used to determine if we are inserting an album record into the database.
		/// If we are then we have to retrieve the albumID so we can store it in the tblFiles table
		/// </summary>
		private void daAlbum_RowUpdated(object sender, OleDbRowUpdatedEventArgs e)
		{
			try
			{
				// Same rule as the artist handler: only successful inserts, with the identity read
				// on the inserting connection into AutoAlbumID.
				if(e.Status == System.Data.UpdateStatus.Continue 
					&& e.StatementType == System.Data.StatementType.Insert)
				{
					OleDbCommand 	idCMD	= new OleDbCommand("SELECT @@IDENTITY", e.Command.Connection);
					//retrieve the autoincremented id
					AutoAlbumID = int.Parse(idCMD.ExecuteScalar().ToString());
				}
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DBAccess-\n\n   daArtist_RowUpdated : " + connString + "\r\n\r\n            "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		/// <summary>
		/// This method is used to determine if we are inserting an folder record into the database.
		/// If we are then we have to retrieve the folderID so we can store it in the tblFiles table
		/// </summary>
		private void daFolder_RowUpdated(object sender, OleDbRowUpdatedEventArgs e)
		{
			try
			{
				// Same rule again, storing the new folder identity in AutoFolderID for the callers
				// of updateFolder.
				if(e.Status == System.Data.UpdateStatus.Continue 
					&& e.StatementType == System.Data.StatementType.Insert)
				{
					OleDbCommand 	idCMD	= new OleDbCommand("SELECT @@IDENTITY", e.Command.Connection);
					//retrieve the autoincremented id
					AutoFolderID = int.Parse(idCMD.ExecuteScalar().ToString());
				}
			}
			catch(Exception ex)
			{
				if(this.hasActiveThreads)
					MessageBox.Show("Problem with DBAccess-\n\n   daArtist_RowUpdated : " + connString + "\r\n\r\n            "

						+ "\r\n\r\n\r\n" + ex.ToString(),"Database Access ERROR",
						MessageBoxButtons.OK,MessageBoxIcon.Error);
			}
		}
		#endregion
	}
}
