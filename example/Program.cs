using System;
using System.Collections;
using System.Data;
using System.IO;
using SYVILIA.DatabaseAccess;
using SYVILIA.MP3Lib;

// Catalogues the *.mp3 files of the folder named on the command line as a root folder of this
// machine, then prints each artist, album and genre with its files.
class Example
{
	// The ID3v1 genre names, in tag-number order.
	static readonly string[] genres = {
		"Blues", "Classic Rock", "Country", "Dance", "Disco", "Funk", "Grunge", "Hip-Hop", "Jazz",
		"Metal", "New Age", "Oldies", "Other", "Pop", "R&B", "Rap", "Reggae", "Rock", "Techno",
		"Industrial", "Alternative", "Ska", "Death Metal", "Pranks", "Soundtrack", "Euro-Techno",
		"Ambient", "Trip-Hop", "Vocal", "Jazz+Funk", "Fusion", "Trance", "Classical", "Instrumental",
		"Acid", "House", "Game", "Sound Clip", "Gospel", "Noise", "AlternRock", "Bass", "Soul", "Punk",
		"Space", "Meditative", "Instrumental Pop", "Instrumental Rock", "Ethnic", "Gothic", "Darkwave",
		"Techno-Industrial", "Electronic", "Pop-Folk", "Eurodance", "Dream", "Southern Rock", "Comedy",
		"Cult", "Gangsta", "Top 40", "Christian Rap", "Pop/Funk", "Jungle", "Native American",
		"Cabaret", "New Wave", "Psychadelic", "Rave", "Showtunes", "Trailer", "Lo-Fi", "Tribal",
		"Acid Punk", "Acid Jazz", "Polka", "Retro", "Musical", "Rock & Roll", "Hard Rock" };

	static void Main(string[] args)
	{
		string folder = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar);
		DBAccess db = new DBAccess();
		db.createGenres(new ArrayList(genres));

		// A folder catalogued before loses its old rows, so a second run does not duplicate them.
		if(db.updateFolder(Environment.MachineName, folder, 1, 0))
			db.RemoveFiles();
		foreach(string file in Directory.GetFiles(folder, "*.mp3"))
		{
			MP3 mp3 = new MP3(file);
			db.insertMP3(ref mp3);
		}

		foreach(string type in new[] { "ByArtist", "ByAlbum", "ByGenre" })
		{
			Console.WriteLine(type);
			foreach(DataRow name in db.getClassifiedData(type).Tables[0].Rows)
			{
				Console.WriteLine("  " + name[0]);
				foreach(DataRow file in db.getClassifiedNodeData(type, (string)name[0]).Tables[0].Rows)
					Console.WriteLine("    " + Path.Combine((string)file[0], (string)file[1]));
			}
		}
	}
}
