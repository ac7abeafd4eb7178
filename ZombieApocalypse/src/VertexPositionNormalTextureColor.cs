using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A terrain vertex for one texture layer: the colour's alpha is the weight of that texture at the vertex.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct VertexPositionNormalTextureColor : IVertexType
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 TextureCoordinate;
		public Color Color;

		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(32, VertexElementFormat.Color, VertexElementUsage.Color, 0));

		/// <summary>
		/// The terrain vertex at (x, z) with the given weight; the texture repeats once per tile.
		/// </summary>
		public VertexPositionNormalTextureColor(Terrain terrain, int x, int z, float alpha, Vector3 normal)
		{
			this.Position = terrain.GetVertexPos(x, z);
			this.Normal = normal;
			this.TextureCoordinate = new Vector2(x, z);
			this.Color = new Color(1f, 1f, 1f, alpha);
		}

		VertexDeclaration IVertexType.VertexDeclaration
		{
			get { return VertexDeclaration; }
		}
	}
}
