using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A particle vertex: position, texture coordinate and opacity.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct VertexPositionTextureAlpha : IVertexType
	{
		public Vector3 Position;
		public Vector2 TextureCoordinate;
		public float Alpha;

		/// <summary>
		/// Alpha is declared as texture coordinate index 1, a single float at byte 20, so shaders
		/// read it from TEXCOORD1. That makes 24 bytes per vertex.
		/// </summary>
		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(20, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 1));

		public VertexPositionTextureAlpha(Vector3 pos, Vector2 uv, float alpha)
		{
			this.Position = pos;
			this.TextureCoordinate = uv;
			this.Alpha = alpha;
		}

		VertexDeclaration IVertexType.VertexDeclaration
		{
			get { return VertexDeclaration; }
		}
	}
}
