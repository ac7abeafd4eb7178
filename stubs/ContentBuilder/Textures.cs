// Stands in for the XNA content pipeline and the missing art: every texture is one colour, at the
// size the code's source rectangles assume, Color format, one mip level.
using System;
using System.Collections.Generic;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ContentBuilder
{
	public static class Textures
	{
		/// <summary>Sprite sheets whose cells the code addresses by pixel rectangles.</summary>
		private static readonly Dictionary<string, Point> Sizes = new Dictionary<string, Point>(StringComparer.OrdinalIgnoreCase)
		{
			{ @"Textures\HUD\Awardments", new Point(512, 320) },
			{ @"Textures\HUD\Keys", new Point(2048, 2048) },
			{ @"Textures\HUD\MouseButtons", new Point(512, 256) },
			{ @"Textures\HUD\Buttons", new Point(512, 512) },
			{ @"Textures\HUD\Buttons_Outlined", new Point(512, 512) },
			{ @"Textures\HUD\HealthBars", new Point(128, 64) },
			{ @"Textures\Terrain\HeightMap", new Point(1024, 1024) },
		};

		public static byte[] Write(string name)
		{
			Point size = Sizes.TryGetValue(name, out Point s) ? s : new Point(32, 32);
			return WriteTexture(size.X, size.Y, ColourFor(name));
		}

		/// <summary>
		/// The placeholder colour of a texture: white for White and HeightMap (flat terrain), a flat
		/// normal for normal/bump maps, clear for Invisible, else a muted colour from the name's hash
		/// so that different things look different.
		/// </summary>
		public static Color ColourFor(string name)
		{
			string lower = name.ToLowerInvariant();
			if (lower.EndsWith(@"\white"))
			{
				return Color.White;
			}
			if (lower.EndsWith(@"\heightmap"))
			{
				return Color.Black;
			}
			if (lower.EndsWith("_normal") || lower.EndsWith("bump"))
			{
				return new Color(128, 128, 255, 255);
			}
			if (lower.EndsWith(@"\invisible"))
			{
				return Color.Transparent;
			}
			int h = StringUtil.JenkinsHash(lower);
			return new Color(96 + (h & 0x7f), 96 + ((h >> 8) & 0x7f), 96 + ((h >> 16) & 0x7f), 255);
		}

		/// <summary>A Texture2D .xnb: format (Color), width, height, level count, level size, RGBA bytes.</summary>
		public static byte[] WriteTexture(int width, int height, Color colour)
		{
			var x = new XnbWriter();
			x.BeginObject(XnbWriter.Content + "Texture2DReader");
			x.W.Write(0);
			x.W.Write(width);
			x.W.Write(height);
			x.W.Write(1);
			x.W.Write(width * height * 4);
			var pixels = new byte[width * height * 4];
			for (int i = 0; i < pixels.Length; i += 4)
			{
				pixels[i] = colour.R;
				pixels[i + 1] = colour.G;
				pixels[i + 2] = colour.B;
				pixels[i + 3] = colour.A;
			}
			x.W.Write(pixels);
			return x.ToArray();
		}
	}
}
