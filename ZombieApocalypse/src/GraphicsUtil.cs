using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Quads for full-screen passes and copies, drawn with whatever effect pass the caller has
	/// applied, and a unit box model drawn with a BasicEffect.
	/// </summary>
	public static class GraphicsUtil
	{
		public static Model BoxModel;

		static readonly VertexPositionTexture[] _quad = new VertexPositionTexture[4];
		static readonly short[] _quadIndices = new short[] { 0, 1, 2, 0, 2, 3 };

		public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			BoxModel = CreateBoxModel(graphicsDevice);
		}

		/// <summary>
		/// A unit cube centred on the origin, with one BasicEffect.
		/// </summary>
		static Model CreateBoxModel(GraphicsDevice graphicsDevice)
		{
			List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
			List<short> indices = new List<short>();
			Vector3[] normals = { Vector3.Up, Vector3.Down, Vector3.Left, Vector3.Right, Vector3.Forward, Vector3.Backward };
			foreach (Vector3 normal in normals) {
				// Two axes across the face, chosen so the winding is the same on every face.
				Vector3 side1 = new Vector3(normal.Y, normal.Z, normal.X);
				Vector3 side2 = Vector3.Cross(normal, side1);
				short first = (short)vertices.Count;
				vertices.Add(new VertexPositionNormalTexture((normal - side1 - side2) * 0.5f, normal, new Vector2(0f, 0f)));
				vertices.Add(new VertexPositionNormalTexture((normal - side1 + side2) * 0.5f, normal, new Vector2(1f, 0f)));
				vertices.Add(new VertexPositionNormalTexture((normal + side1 + side2) * 0.5f, normal, new Vector2(1f, 1f)));
				vertices.Add(new VertexPositionNormalTexture((normal + side1 - side2) * 0.5f, normal, new Vector2(0f, 1f)));
				indices.AddRange(new short[] { first, (short)(first + 1), (short)(first + 2), first, (short)(first + 2), (short)(first + 3) });
			}

			VertexBuffer vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalTexture), vertices.Count, BufferUsage.WriteOnly);
			vertexBuffer.SetData(vertices.ToArray());
			IndexBuffer indexBuffer = new IndexBuffer(graphicsDevice, IndexElementSize.SixteenBits, indices.Count, BufferUsage.WriteOnly);
			indexBuffer.SetData(indices.ToArray());

			ModelMeshPart part = new ModelMeshPart();
			part.VertexBuffer = vertexBuffer;
			part.IndexBuffer = indexBuffer;
			part.NumVertices = vertices.Count;
			part.PrimitiveCount = indices.Count / 3;
			ModelMesh mesh = new ModelMesh(graphicsDevice, new List<ModelMeshPart> { part });
			mesh.Name = "Box";
			part.Effect = new BasicEffect(graphicsDevice);
			ModelBone bone = new ModelBone();
			bone.Name = "Box";
			bone.Transform = Matrix.Identity;
			bone.AddMesh(mesh);
			mesh.ParentBone = bone;
			Model model = new Model(graphicsDevice, new List<ModelBone> { bone }, new List<ModelMesh> { mesh });
			model.Root = bone;
			return model;
		}

		public static void DrawFullscreenQuad(GraphicsDevice graphicsDevice)
		{
			DrawQuad(graphicsDevice, new Vector2(-1f, -1f), new Vector2(1f, 1f));
		}

		/// <summary>
		/// An axis-aligned quad in clip space; min is bottom left. The texture's top row is at max.Y.
		/// </summary>
		public static void DrawQuad(GraphicsDevice graphicsDevice, Vector2 min, Vector2 max)
		{
			DrawQuad(graphicsDevice, min, new Vector2(max.X, min.Y), max, new Vector2(min.X, max.Y), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f), new Vector2(0f, 0f));
		}

		/// <summary>
		/// A quad in clip space from four corners that GameImpl names bottom left, bottom right, top
		/// right and top left of its pixel-from-centre coordinates; in clip space (y up) they are
		/// the top right, bottom right, bottom left and top left corners, and the texture is mapped
		/// upright on them. The corners may be turned (the screen shake).
		/// </summary>
		public static void DrawQuad(GraphicsDevice graphicsDevice, Vector2 bl, Vector2 br, Vector2 tr, Vector2 tl)
		{
			DrawQuad(graphicsDevice, bl, br, tr, tl, new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f), new Vector2(0f, 0f));
		}

		/// <summary>
		/// A quad of four corners with their texture coordinates, drawn as two triangles (0,1,2) and (0,2,3).
		/// </summary>
		public static void DrawQuad(GraphicsDevice graphicsDevice, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, Vector2 uv0, Vector2 uv1, Vector2 uv2, Vector2 uv3)
		{
			_quad[0] = new VertexPositionTexture(new Vector3(p0, 0f), uv0);
			_quad[1] = new VertexPositionTexture(new Vector3(p1, 0f), uv1);
			_quad[2] = new VertexPositionTexture(new Vector3(p2, 0f), uv2);
			_quad[3] = new VertexPositionTexture(new Vector3(p3, 0f), uv3);
			RasterizerState oldRasterizerState = graphicsDevice.RasterizerState;
			if (oldRasterizerState.CullMode != CullMode.None) {
				// The corners may come in either winding.
				graphicsDevice.RasterizerState = RasterizerState.CullNone;
			}
			graphicsDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, _quad, 0, 4, _quadIndices, 0, 2);
			graphicsDevice.RasterizerState = oldRasterizerState;
		}

		/// <summary>
		/// The normal distribution's density at x.
		/// </summary>
		public static float Gaussian(float x, float sigma)
		{
			return (float)(Math.Exp(-(x * x) / (2.0 * sigma * sigma)) / (Math.Sqrt(2.0 * Math.PI) * sigma));
		}
	}
}
