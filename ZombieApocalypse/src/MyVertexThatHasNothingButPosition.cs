using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// A vertex with only a position, for shadow maps and outlines.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct MyVertexThatHasNothingButPosition : IVertexType
	{
		public Vector3 Position;

		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
			new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0));

		VertexDeclaration IVertexType.VertexDeclaration
		{
			get { return VertexDeclaration; }
		}
	}
}
