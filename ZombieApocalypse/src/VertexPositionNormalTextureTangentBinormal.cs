using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A bump-mapped vertex as the bump-mapped static models store it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct VertexPositionNormalTextureTangentBinormal : IVertexType
	{
		public Vector3 Position;
		public Vector3 Normal;
		public Vector2 TextureCoordinate;
		public Vector3 Tangent;
		public Vector3 Binormal;

		/// <summary>
		/// With no blend data, UV sits at 24: Position 0, Normal 12, UV 24, Tangent 32, Binormal
		/// 44. That makes 56 bytes per vertex, in field order.
		/// </summary>
		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(32, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
			new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0));

		VertexDeclaration IVertexType.VertexDeclaration
		{
			get { return VertexDeclaration; }
		}
	}
}
