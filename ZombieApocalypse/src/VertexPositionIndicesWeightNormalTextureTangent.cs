using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A skinned vertex without binormal: the face base buffer that the morphs are added to.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct VertexPositionIndicesWeightNormalTextureTangent : IVertexType
	{
		public Vector3 Position;
		public Vector4 BlendIndices;
		public Vector4 BlendWeight;
		public Vector3 Normal;
		public Vector2 TextureCoordinate;
		public Vector3 Tangent;

		/// <summary>
		/// Each offset is the running byte sum of the fields before it: Position 12, BlendIndices
		/// and BlendWeight 16 each, Normal 12, UV 8. That puts Tangent at 64 and makes 76 bytes per
		/// vertex. The field order must stay in step with the offsets.
		/// </summary>
		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector4, VertexElementUsage.BlendIndices, 0),
			new VertexElement(28, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
			new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(56, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
			new VertexElement(64, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0));

		VertexDeclaration IVertexType.VertexDeclaration
		{
			get { return VertexDeclaration; }
		}
	}
}
