using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using EasyPak;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Xunit;

namespace ZombieApocalypse.Tests
{
	public class PakTests
	{
		/// <summary>
		/// An .xnb file holding one string (read by MonoGame's built-in StringReader).
		/// </summary>
		private static byte[] StringXnb(string text)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(body, Encoding.UTF8);
			writer.Write7BitEncodedInt(1);
			writer.Write("Microsoft.Xna.Framework.Content.StringReader");
			writer.Write(0);
			writer.Write7BitEncodedInt(0);
			writer.Write7BitEncodedInt(1);
			writer.Write(text);
			writer.Flush();

			MemoryStream xnb = new MemoryStream();
			BinaryWriter header = new BinaryWriter(xnb);
			header.Write(Encoding.ASCII.GetBytes("XNBd"));
			header.Write((byte)5);
			header.Write((byte)0);
			header.Write((int)(10 + body.Length));
			header.Write(body.ToArray());
			header.Flush();
			return xnb.ToArray();
		}

		/// <summary>
		/// Writes a pak under the test's title folder and returns its relative path.
		/// </summary>
		private static string MakePak(string name)
		{
			string relative = "TestContent/" + name;
			string path = Path.Combine(AppContext.BaseDirectory, relative);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Delete(path);
			using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				ZipArchiveEntry entry = zip.CreateEntry("Textures/HUD/White.xnb");
				using (Stream stream = entry.Open())
				{
					byte[] xnb = StringXnb("white");
					stream.Write(xnb, 0, xnb.Length);
				}
			}
			return relative;
		}

		[Fact]
		public void AssetIsFoundWhateverItsSeparatorAndCase()
		{
			string pak = MakePak("case.pak");
			foreach (string name in new string[] { @"Textures\HUD\White", "textures/hud/WHITE", "Textures" + DataPak.Slash + "Hud" + DataPak.Slash + "white" })
			{
				PakContentManager content = new PakContentManager(new GameServiceContainer(), pak);
				Assert.Equal("white", content.Load<string>(name));
				Assert.Equal(name, PakContentManager.LastAssetName);

				// a released pak opens again when another asset is needed
				content.ReleasePakFile();
				content.Unload();
				Assert.Equal("white", content.Load<string>(name));
			}
		}

		[Fact]
		public void MissingAssetFailsPlainly()
		{
			PakContentManager content = new PakContentManager(new GameServiceContainer(), MakePak("missing.pak"));

			ContentLoadException e = Assert.Throws<ContentLoadException>(() => content.Load<string>(@"Textures\HUD\Black"));
			Assert.Contains(@"Textures\HUD\Black", e.Message);
		}
	}
}
