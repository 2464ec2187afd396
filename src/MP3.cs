using System;
using System.IO;
using System.Text;

namespace SYVILIA.MP3Lib
{
	/// <summary>
	/// An MP3 file: its folder, its name and the fields of its ID3v1 tag, the last 128 bytes of
	/// the file starting "TAG". A file with no tag gives empty strings and genre 255 (none).
	/// </summary>
	public class MP3
	{
		public string filePath;
		public string fileFileName;
		public string id3Artist		= String.Empty;
		public string id3Album		= String.Empty;
		public string id3Year		= String.Empty;
		public string id3Comment	= String.Empty;
		public byte id3Genre		= 255;

		public MP3(string file)
		{
			filePath		= Path.GetDirectoryName(file);
			fileFileName	= Path.GetFileName(file);

			byte[] tag = new byte[128];
			using(FileStream fs = File.OpenRead(file))
			{
				if(fs.Length < 128)
					return;
				fs.Seek(-128, SeekOrigin.End);
				fs.Read(tag, 0, 128);
			}
			if(Encoding.ASCII.GetString(tag, 0, 3) != "TAG")
				return;

			// title 3-32, artist 33-62, album 63-92, year 93-96, comment 97-126, genre 127
			id3Artist	= field(tag, 33, 30);
			id3Album	= field(tag, 63, 30);
			id3Year		= field(tag, 93, 4);
			id3Comment	= field(tag, 97, 30);
			id3Genre	= tag[127];
		}

		private static string field(byte[] tag, int start, int length)
		{
			string text = Encoding.GetEncoding("iso-8859-1").GetString(tag, start, length);
			int nul = text.IndexOf('\0');
			return (nul < 0 ? text : text.Substring(0, nul)).TrimEnd(' ');
		}
	}
}
