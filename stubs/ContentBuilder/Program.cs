// Stands in for the XNA content pipeline and the missing art: writes blank placeholder content
// (one-colour textures, tiny models, silent sounds and songs, flat-colour effects, readable fonts)
// and the game's data files in their plainest working form.
//
// Usage: ContentBuilder <output folder>
// The output folder is the one the game runs from (its executable's folder). It gets:
//   Content/content.pak, animations.pak, effects.pak, sounds.pak, story.pak   (zip archives of .xnb)
//   MusicContent/<song>.xnb + <song>.ogg
//   FixedTerrain.map, CharacterDatabase.cdb
// Terrain.map (the new-game world) is written through the game's own Session save code by a later
// step (see DataFiles.WriteNewGameWorld's note): this builder does not link the game.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace ContentBuilder
{
	public static class Program
	{
		/// <summary>One asset name the game loads: type, pak (or MusicContent/), name.</summary>
		public struct AssetEntry
		{
			public string Type;
			public string Pak;
			public string Name;
		}

		public static int Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.Error.WriteLine("usage: ContentBuilder <output folder>");
				return 2;
			}
			string output = Path.GetFullPath(args[0]);
			string contentDir = Path.Combine(output, "Content");
			Directory.CreateDirectory(contentDir);

			List<AssetEntry> assets = ReadAssetList();
			var paks = new Dictionary<string, SortedDictionary<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
			foreach (string pak in new[] { "content.pak", "animations.pak", "effects.pak", "sounds.pak", "story.pak" })
			{
				paks[pak] = new SortedDictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
			}

			foreach (AssetEntry a in assets)
			{
				SortedDictionary<string, byte[]> pak = a.Pak.EndsWith(".pak") ? paks[a.Pak] : null;
				switch (a.Type)
				{
					case "Texture2D":
						Add(pak, a.Name, Textures.Write(a.Name));
						break;
					case "SoundEffect":
						Add(pak, a.Name, Sounds.WriteSoundEffect());
						break;
					case "Effect":
						Add(pak, a.Name, Effects.Write(a.Name));
						break;
					case "Model":
						Models.Write(a.Name, (name, data) => Add(pak, name, data));
						break;
					case "SpriteFont":
						Add(pak, a.Name, Fonts.Write(a.Name));
						break;
					case "Song":
						Songs.Write(Path.Combine(output, "MusicContent"), a.Name);
						break;
					case "Story":
						Add(pak, a.Name, StoryData.WriteStory());
						break;
					case "Translation":
						Add(pak, a.Name, StoryData.WriteTranslation(a.Name));
						break;
					default:
						throw new InvalidDataException("Unknown asset type " + a.Type + " for " + a.Name);
				}
			}
			foreach (var pak in paks)
			{
				WritePak(Path.Combine(contentDir, pak.Key), pak.Value);
			}
			DataFiles.WriteFixedTerrain(Path.Combine(output, "FixedTerrain.map"), DataFiles.DefaultTerrainSize);
			DataFiles.WriteCharacterDatabase(Path.Combine(output, "CharacterDatabase.cdb"));

			Console.WriteLine("Placeholder content written to " + output + ": "
				+ string.Join(", ", paks.Select(p => p.Key + " (" + p.Value.Count + ")")));
			return 0;
		}

		/// <summary>The pak entry name of an asset: '/' separators plus ".xnb".</summary>
		public static string EntryName(string assetName)
		{
			return assetName.Replace('\\', '/') + ".xnb";
		}

		private static void Add(SortedDictionary<string, byte[]> pak, string assetName, byte[] data)
		{
			pak[EntryName(assetName)] = data;
		}

		private static void WritePak(string path, SortedDictionary<string, byte[]> entries)
		{
			string temp = path + ".tmp";
			using (var stream = File.Create(temp))
			using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
			{
				foreach (var e in entries)
				{
					ZipArchiveEntry entry = zip.CreateEntry(e.Key, CompressionLevel.Optimal);
					using (Stream s = entry.Open())
					{
						s.Write(e.Value, 0, e.Value.Length);
					}
				}
			}
			File.Move(temp, path, true);
		}

		public static string DataPath(string file)
		{
			return Path.Combine(AppContext.BaseDirectory, "Data", file);
		}

		/// <summary>Lines of a data file, less comments and blank lines.</summary>
		public static IEnumerable<string> DataLines(string file)
		{
			return File.ReadAllLines(DataPath(file)).Where(l => l.Length > 0 && !l.StartsWith("#"));
		}

		private static List<AssetEntry> ReadAssetList()
		{
			var list = new List<AssetEntry>();
			// assets.txt: the names the first commit's code loads; extra_assets.txt: names loaded by
			// the classes written since (same format).
			foreach (string line in DataLines("assets.txt").Concat(DataLines("extra_assets.txt")))
			{
				string[] f = line.Split('\t');
				list.Add(new AssetEntry { Type = f[0], Pak = f[1], Name = f[2] });
			}
			return list;
		}
	}
}
