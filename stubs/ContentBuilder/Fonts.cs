// Stands in for the XNA content pipeline and the missing fonts: the game's two SpriteFonts are
// built from Debian's DejaVu Sans Bold (fonts-dejavu-core) with MonoGame's own content builder,
// the dotnet tool dotnet-mgcb 3.8.3 (Data/dotnet-tools.json), so that text stays readable.
// Glyphs: ASCII, Latin-1, Latin Extended-A (Hungarian Ő ő Ű ű) and Cyrillic, default '?'.
// Where the tool cannot run, a font with blank glyphs is written instead (text is then invisible).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;

namespace ContentBuilder
{
	public static class Fonts
	{
		private const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf";
		private const int Size = 36;

		private static readonly (int First, int Last)[] Regions = { (32, 126), (160, 383), (1024, 1119) };

		public static byte[] Write(string assetName)
		{
			try
			{
				return BuildWithMgcb();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("ContentBuilder: could not build " + assetName + " with mgcb (" + e.Message + "); writing a font with blank glyphs.");
				return WriteBlankFont();
			}
		}

		private static byte[] _built;

		private static byte[] BuildWithMgcb()
		{
			if (_built != null)
			{
				return _built;
			}
			if (!File.Exists(FontFile))
			{
				throw new FileNotFoundException("missing " + FontFile + " (Debian package fonts-dejavu-core)");
			}
			string work = Path.Combine(Path.GetTempPath(), "ContentBuilder-fonts-" + Environment.ProcessId);
			Directory.CreateDirectory(Path.Combine(work, "out"));
			Directory.CreateDirectory(Path.Combine(work, "obj"));
			try
			{
				var regions = new System.Text.StringBuilder();
				foreach (var r in Regions)
				{
					regions.Append("      <CharacterRegion><Start>&#" + r.First + ";</Start><End>&#" + r.Last + ";</End></CharacterRegion>\n");
				}
				File.WriteAllText(Path.Combine(work, "Font.spritefont"),
					"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"
					+ "<XnaContent xmlns:Graphics=\"Microsoft.Xna.Framework.Content.Pipeline.Graphics\">\n"
					+ "  <Asset Type=\"Graphics:FontDescription\">\n"
					+ "    <FontName>" + FontFile + "</FontName>\n"
					+ "    <Size>" + Size + "</Size>\n"
					+ "    <Spacing>0</Spacing>\n"
					+ "    <UseKerning>true</UseKerning>\n"
					+ "    <Style>Regular</Style>\n"
					+ "    <DefaultCharacter>?</DefaultCharacter>\n"
					+ "    <CharacterRegions>\n" + regions + "    </CharacterRegions>\n"
					+ "  </Asset>\n"
					+ "</XnaContent>\n");
				// The tool manifest goes beside the font description so that "dotnet tool" finds it.
				File.Copy(Program.DataPath("dotnet-tools.json"), Path.Combine(work, "dotnet-tools.json"));
				Run(work, "tool restore");
				Run(work, "tool run mgcb /platform:DesktopGL /outputDir:out /intermediateDir:obj /build:Font.spritefont");
				_built = File.ReadAllBytes(Path.Combine(work, "out", "Font.xnb"));
				return _built;
			}
			finally
			{
				Directory.Delete(work, true);
			}
		}

		private static void Run(string workingDirectory, string arguments)
		{
			var info = new ProcessStartInfo("dotnet", arguments)
			{
				WorkingDirectory = workingDirectory,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				UseShellExecute = false,
			};
			using (Process p = Process.Start(info))
			{
				string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
				p.WaitForExit();
				if (p.ExitCode != 0)
				{
					throw new InvalidOperationException("dotnet " + arguments + " failed: " + output);
				}
			}
		}

		/// <summary>
		/// A SpriteFont .xnb with every glyph blank: texture, glyph bounds, cropping, characters,
		/// line spacing, spacing, kerning, default character.
		/// </summary>
		private static byte[] WriteBlankFont()
		{
			const int cell = 16;
			var chars = new List<char>();
			foreach (var r in Regions)
			{
				for (int c = r.First; c <= r.Last; ++c)
				{
					chars.Add((char)c);
				}
			}
			var x = new XnbWriter();
			x.BeginObject(XnbWriter.Content + "SpriteFontReader");
			x.BeginObject(XnbWriter.Content + "Texture2DReader");
			x.W.Write(0);
			x.W.Write(cell);
			x.W.Write(cell);
			x.W.Write(1);
			x.W.Write(cell * cell * 4);
			x.W.Write(new byte[cell * cell * 4]);
			x.Reader(XnbWriter.Content + "RectangleReader");
			for (int list = 0; list < 2; ++list)
			{
				x.BeginObject(XnbWriter.Content + "ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]");
				x.W.Write(chars.Count);
				foreach (char c in chars)
				{
					x.W.Write(0); x.W.Write(0); x.W.Write(list == 0 ? cell : 0); x.W.Write(list == 0 ? cell : 0);
				}
			}
			x.Reader(XnbWriter.Content + "CharReader");
			x.BeginObject(XnbWriter.Content + "ListReader`1[[System.Char, System.Private.CoreLib]]");
			x.W.Write(chars.Count);
			foreach (char c in chars)
			{
				x.W.Write(c);
			}
			x.W.Write(cell);
			x.W.Write(0f);
			x.Reader(XnbWriter.Content + "Vector3Reader");
			x.BeginObject(XnbWriter.Content + "ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]");
			x.W.Write(chars.Count);
			foreach (char c in chars)
			{
				x.WriteVector3(new Vector3(0, cell / 2, 0));
			}
			x.W.Write(true);
			x.W.Write('?');
			return x.ToArray();
		}
	}
}
