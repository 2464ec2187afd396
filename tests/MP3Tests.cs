/*
 * Checks that MP3 reads an ID3v1 tag and falls back to empty fields and genre 255 without one.
 * WriteMP3, which DBAccessTests also uses, writes 300 zero bytes followed by a 128-byte block at
 * the tag offsets.
 */
using System.IO;
using System.Text;
using SYVILIA.MP3Lib;
using Xunit;

namespace SYVILIA.DatabaseAccess.Tests
{
	public class MP3Tests
	{
		// Writes some audio bytes and, unless artist is null, an ID3v1 tag after them.
		internal static string WriteMP3(string path, string artist, string album, string year, string comment, byte genre)
		{
			// Without an artist the block stays zero-filled, so it has no "TAG" marker and MP3
			// treats the file as untagged.
			byte[] tag = new byte[128];
			if(artist != null)
			{
				// Latin-1 gives one byte per character, so "Björk" fits its field and decodes back
				// exactly.
				Encoding latin1 = Encoding.GetEncoding("iso-8859-1");
				latin1.GetBytes("TAG" + "Title").CopyTo(tag, 0);
				latin1.GetBytes(artist).CopyTo(tag, 33);
				latin1.GetBytes(album).CopyTo(tag, 63);
				latin1.GetBytes(year).CopyTo(tag, 93);
				latin1.GetBytes(comment).CopyTo(tag, 97);
				tag[127] = genre;
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using(FileStream fs = File.Create(path))
			{
				// 300 leading bytes make the file longer than 128 bytes, so MP3 reads the final
				// block instead of giving up.
				fs.Write(new byte[300], 0, 300);
				fs.Write(tag, 0, 128);
			}
			return path;
		}

		[Fact]
		public void ReadsTheID3v1TagAndGivesEmptyFieldsWithoutOne()
		{
			string folder = Path.Combine(Path.GetTempPath(), "MP3Tests");
			MP3 mp3 = new MP3(WriteMP3(Path.Combine(folder, "tagged.mp3"), "Björk", "Début", "1993", "Padded    ", 13));
			Assert.Equal(folder, mp3.filePath);
			Assert.Equal("tagged.mp3", mp3.fileFileName);
			Assert.Equal("Björk", mp3.id3Artist);
			Assert.Equal("Début", mp3.id3Album);
			Assert.Equal("1993", mp3.id3Year);
			// Trailing spaces are trimmed, and the unused bytes of the field stay zero, so reading
			// stops there.
			Assert.Equal("Padded", mp3.id3Comment);
			Assert.Equal(13, (int)mp3.id3Genre);

			mp3 = new MP3(WriteMP3(Path.Combine(folder, "untagged.mp3"), null, null, null, null, 0));
			Assert.Equal("untagged.mp3", mp3.fileFileName);
			Assert.Equal("", mp3.id3Artist + mp3.id3Album + mp3.id3Year + mp3.id3Comment);
			Assert.Equal(255, (int)mp3.id3Genre);
		}
	}
}
