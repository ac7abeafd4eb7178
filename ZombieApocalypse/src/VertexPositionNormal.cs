using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A position and a normal: the terrain drawn without textures.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct VertexPositionNormal : IVertexType
	{
		public Vector3 Position;
		public Vector3 Normal;

		/// <summary>
		/// Normal follows the 12-byte Position, giving 24 bytes per vertex. The fields must keep
		/// this order.
		/// </summary>
		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
			new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0));

		VertexDeclaration IVertexType.VertexDeclaration
		{
			get { return VertexDeclaration; }
		}
	}
}
