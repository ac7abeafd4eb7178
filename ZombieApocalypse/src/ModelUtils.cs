using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    /// <summary>
    /// Some convenience methods.
    /// </summary>
    public static class ModelUtils
    {
        /// <summary>
        /// Draw the mesh parts of a mesh, but doesn't set any effect parameters.
        /// </summary>
        /// <param name="mesh"></param>
        /// <param name="graphicsDevice"></param>
        public static void DrawNoParams(this ModelMesh mesh, GraphicsDevice graphicsDevice)
        {
            foreach (var part in mesh.MeshParts)
            {
                graphicsDevice.Indices = part.IndexBuffer;
                graphicsDevice.SetVertexBuffer(part.VertexBuffer);
                graphicsDevice.DrawIndexedPrimitives(
                    PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices,
                    part.StartIndex, part.PrimitiveCount);
            }
        }

        /// <summary>
        /// Draw the mesh parts of a mesh, but doesn't set any effect parameters.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="graphicsDevice"></param>
        public static void DrawNoParams(this Model model, GraphicsDevice graphicsDevice)
        {
            foreach (var mesh in model.Meshes)
            {
                foreach (var part in mesh.MeshParts)
                {
                    graphicsDevice.Indices = part.IndexBuffer;
                    graphicsDevice.SetVertexBuffer(part.VertexBuffer);
                    graphicsDevice.DrawIndexedPrimitives(
                        PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices,
                        part.StartIndex, part.PrimitiveCount);
                }
            }
        }
    }
}
