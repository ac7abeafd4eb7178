using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
	/// <summary>
	/// Coloured lines and boxes for debug views, and coloured quads in screen pixels. Lines are
	/// gathered between StartDrawLines and EndDrawLines and drawn together.
	/// </summary>
	public static class DebugGraphics
	{
		static BasicEffect _effect;
		static readonly List<VertexPositionColor> _lines = new List<VertexPositionColor>();
		static DepthStencilState _lineDepthState;
		static readonly VertexPositionColor[] _quad = new VertexPositionColor[4];
		static readonly RasterizerState _scissorNoCull = new RasterizerState { CullMode = CullMode.None, ScissorTestEnable = true };

		public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
		{
			_effect = new BasicEffect(graphicsDevice);
			_effect.VertexColorEnabled = true;
			_effect.LightingEnabled = false;
			_effect.TextureEnabled = false;
		}

		public static void StartDrawLines(GraphicsDevice graphicsDevice, Matrix viewProj, DepthStencilState depthState)
		{
			_lines.Clear();
			_effect.World = Matrix.Identity;
			_effect.View = Matrix.Identity;
			_effect.Projection = viewProj;
			_lineDepthState = depthState;
		}

		public static void EndDrawLines(GraphicsDevice graphicsDevice)
		{
			if (_lines.Count > 0) {
				DepthStencilState oldDepthState = graphicsDevice.DepthStencilState;
				BlendState oldBlendState = graphicsDevice.BlendState;
				graphicsDevice.DepthStencilState = _lineDepthState;
				graphicsDevice.BlendState = BlendState.Opaque;
				_effect.CurrentTechnique.Passes[0].Apply();
				graphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, _lines.ToArray(), 0, _lines.Count / 2);
				graphicsDevice.DepthStencilState = oldDepthState;
				graphicsDevice.BlendState = oldBlendState;
			}
			_lines.Clear();
		}

		public static void DrawLine(GraphicsDevice graphicsDevice, Vector3 a, Vector3 b, Color col)
		{
			_lines.Add(new VertexPositionColor(a, col));
			_lines.Add(new VertexPositionColor(b, col));
		}

		/// <summary>
		/// The edges of an axis-aligned box; extents are the half sizes.
		/// </summary>
		public static void DrawBox(GraphicsDevice graphicsDevice, Vector3 centre, Vector3 extents, Color col)
		{
			DrawBoxEdges(graphicsDevice, new BoundingBox(centre - extents, centre + extents), Matrix.Identity, col);
		}

		/// <summary>
		/// A box in its own space, drawn on its own with transform taking it to clip space.
		/// </summary>
		public static void DrawOBB(GraphicsDevice graphicsDevice, Matrix transform, BoundingBox box, Color col)
		{
			StartDrawLines(graphicsDevice, transform, DepthStencilState.None);
			DrawBoxEdges(graphicsDevice, box, Matrix.Identity, col);
			EndDrawLines(graphicsDevice);
		}

		static void DrawBoxEdges(GraphicsDevice graphicsDevice, BoundingBox box, Matrix transform, Color col)
		{
			Vector3[] corners = box.GetCorners();
			// GetCorners gives the near face (0-3) then the far face (4-7), each in the same order.
			for (int i = 0; i < 4; i++) {
				DrawLine(graphicsDevice, corners[i], corners[(i + 1) % 4], col);
				DrawLine(graphicsDevice, corners[i + 4], corners[(i + 1) % 4 + 4], col);
				DrawLine(graphicsDevice, corners[i], corners[i + 4], col);
			}
		}

		/// <summary>
		/// A flat quad in pixels of the current viewport, its corners in strip order: p0 and p1 along
		/// one edge, p2 and p3 along the opposite one.
		/// </summary>
		public static void DrawColouredScreenQuad(GraphicsDevice graphicsDevice, Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, Color col)
		{
			Viewport viewport = graphicsDevice.Viewport;
			_effect.World = Matrix.Identity;
			_effect.View = Matrix.Identity;
			_effect.Projection = Matrix.CreateOrthographicOffCenter(viewport.X, viewport.X + viewport.Width, viewport.Y + viewport.Height, viewport.Y, 0f, 1f);
			_quad[0] = new VertexPositionColor(new Vector3(p0, 0f), col);
			_quad[1] = new VertexPositionColor(new Vector3(p1, 0f), col);
			_quad[2] = new VertexPositionColor(new Vector3(p2, 0f), col);
			_quad[3] = new VertexPositionColor(new Vector3(p3, 0f), col);
			RasterizerState oldRasterizerState = graphicsDevice.RasterizerState;
			DepthStencilState oldDepthState = graphicsDevice.DepthStencilState;
			// Culling off, keeping the caller's scissor test.
			graphicsDevice.RasterizerState = oldRasterizerState.ScissorTestEnable ? _scissorNoCull : RasterizerState.CullNone;
			graphicsDevice.DepthStencilState = DepthStencilState.None;
			_effect.CurrentTechnique.Passes[0].Apply();
			graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _quad, 0, 2);
			graphicsDevice.RasterizerState = oldRasterizerState;
			graphicsDevice.DepthStencilState = oldDepthState;
		}
	}
}
