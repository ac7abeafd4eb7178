/*
 * Abstract base for single-tile marker objects that are drawn and hit-testable only while the
 * session is in editor mode. Subclasses supply a colour and can override the height. Draw renders
 * a shared box model tinted with that colour and stretched to that height. Raycast answers only
 * rays whose flags carry the 128 bit.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using CoreLib;
using Color = Microsoft.Xna.Framework.Color;


namespace ZombieApocalypse
{
    public abstract class SpawnPoint : FixedSingleTileObject
    {
        public abstract Color GetColor();
        public override float GetHeight()
        {
            return 1f;
        }
        public override bool IsTargetable()
        {
            return Session.Instance.Editor;
        }
        public override void Draw(ref DrawParams drawParams)
        {
            if(Session.Instance.Editor)
            {
                Model mdl = GraphicsUtil.BoxModel;
                foreach (ModelMesh mesh in mdl.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        float height = GetHeight();
                        // The box is scaled vertically by the height and lifted by half of it
                        // above the tile centre, so height 2 is raised by 1; a box centred on its
                        // origin would then stand with its base at the tile centre.
                        effect.World = Matrix.CreateScale(new Vector3(1f, height, 1f)) * Matrix.CreateTranslation(Terrain.Instance.GetTileCentrePos(_tile) + new Vector3(0f, height * 0.5f, 0f));
                        effect.View = drawParams.Cam.View;
                        effect.Projection = drawParams.Cam.Proj;
                        // The subclass colour is converted to a 0..1 RGB vector for the effect's
                        // diffuse tint.
                        effect.DiffuseColor = GetColor().ToVector3();
                        effect.EnableDefaultLighting();
                        effect.PreferPerPixelLighting = true;
                    }
                    mesh.Draw();
                }
            }
        }
        public override float? Raycast(Ray ray, int flags, ref Vector3 normal, ref Bone bone, ref Vector3 hitPosInBoneSpace, Character source, TileObject target)
        {
            // Rays without the 128 bit never hit this object. Otherwise the result is the distance
            // along the ray to the bounding box, or null on a miss.
            if ((flags & 128) == 0)
            {
                return null;
            }
            return ray.Intersects(GetBoundingBox());
        }
    }
}
