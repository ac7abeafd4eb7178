/*
 * Shows a quest marker over a target object: a spinning textured disc with a bobbing arrow above
 * it in the world, plus an arrow at the screen edge when the target is out of view. Spawn stores
 * the target and a hide condition, then Init adds the marker to the terrain. Each Update deletes
 * the marker when its target is gone or the hide condition has been met, and otherwise refits the
 * bounding box. WantHide suppresses drawing for the fence and gate conditions without deleting
 * anything. Both draw paths fill one static four-vertex buffer and draw it as a triangle strip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

using CoreLib;

namespace ZombieApocalypse
{
    public class QuestDestination : MultiTileObject
    {
        /// <summary>
        /// Radius is half the side of the base square and half the arrow's width; BaseHeight lifts
        /// the disc off the marker position; ArrowHeight and ArrowBounce give the arrow's height
        /// and its largest bob.
        /// </summary>
        const float Radius = 0.5f;
        const float BaseHeight = 0.2f;
        const float ArrowHeight = 1.5f;
        const float ArrowBounce = 0.5f;

        private TileObject _target;

        /// <summary>
        /// Selects which check in Update deletes the marker or which check in WantHide hides it;
        /// values handled by neither switch leave the marker shown until its target goes away.
        /// </summary>
        private CoreLib.HideDestMarkerCondition _hideDestMarkerCondition;

        /// <summary>
        /// Shared by all markers and set only by LoadContent, which must run before either draw
        /// method.
        /// </summary>
        public static Texture2D BaseTex;
        public static Texture2D ArrowTex;

        public TileObject Target { get { return _target; } }

        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            BaseTex = content.Load<Texture2D>("Textures\\HUD\\QuestDestinationBase");
            ArrowTex = content.Load<Texture2D>("Textures\\HUD\\QuestDestinationArrow");
        }

        public override GameObjectType GetGameObjectType() { return GameObjectType.QuestDestination; }

        /// <summary>
        /// Target and condition are assigned before Init so the marker is complete when it is added
        /// to the terrain; Spawn does not add it to StoryManager's CurrentQuestDestinationMarkers,
        /// though Update removes it from there.
        /// </summary>
        public static QuestDestination Spawn(TileObject targetObject, CoreLib.HideDestMarkerCondition hideDestMarkerCondition)
        {
            var v = new QuestDestination();
            v._target = targetObject;
            v._hideDestMarkerCondition = hideDestMarkerCondition;
            v.Init();
            return v;
        }

        public override void Init()
        {
            base.Init();

            AddToTerrain();
        }

        /// <summary>
        /// Undoes Init's AddToTerrain before the base deletion.
        /// </summary>
        public override void Delete()
        {
            RemoveFromTerrain();
            base.Delete();
        }

        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);

            reflector.Add(ref _target);
            reflector.Add(ref _hideDestMarkerCondition);
        }

        /// <summary>
        /// wantRefresh is true only in the FEMASurrendered case, which returns early without
        /// deleting the marker or refitting its bounding box. Every removal path takes the marker
        /// out of StoryManager's list before calling Delete.
        /// </summary>
        public void Update(TimeSpan dt, out bool wantRefresh)
        {
            wantRefresh = false;

            if (_target == null || _target.Deleted)
            {
                StoryManager.Instance.CurrentQuestDestinationMarkers.Remove(this);
                Delete();
                return;
            }

            switch (_hideDestMarkerCondition)
            {
                // Applies only when the target is a Character; any other target is never removed
                // by this condition.
                case CoreLib.HideDestMarkerCondition.Dead:
                    var character = _target as Character;
                    if (character != null && !character.Alive)
                    {
                        StoryManager.Instance.CurrentQuestDestinationMarkers.Remove(this);
                        Delete();
                        return;
                    }
                    break;

                // Removes the marker once the character has a nonzero Voted value, or is no longer
                // alive or has become a zombie.
                case CoreLib.HideDestMarkerCondition.Voted:
                    var character2 = _target as Character;
                    if (character2 != null && (character2.Voted != 0 || !character2.AliveAndNotZombie))
                    {
                        StoryManager.Instance.CurrentQuestDestinationMarkers.Remove(this);
                        Delete();
                        return;
                    }
                    break;

                // A null GetUnderConstructionInfo is taken to mean construction has finished.
                case CoreLib.HideDestMarkerCondition.Built:
                    if (_target != null && _target.GetUnderConstructionInfo() == null)
                    {
                        StoryManager.Instance.CurrentQuestDestinationMarkers.Remove(this);
                        Delete();
                        return;
                    }
                    break;

                case CoreLib.HideDestMarkerCondition.FEMASurrendered:
                    if (StoryManager.Instance.GetVariable(StoryManager.VAR_FemaSurrendered) != 0)
                    {
                        wantRefresh = true;
                        return;
                    }
                    break;
            }

            // The box spans the disc footprint and the arrow at its highest bob. With an arrow
            // offset of 0 it runs from pos + (-0.5, 0, -0.5) to pos + (0.5, 2.2, 0.5), where 2.2 =
            // 0.2 + 0 + 1.5 + 0.5.
            var pos = _target.GetQuestDestinationMarkerPos();
            var boundingBox = new BoundingBox(pos + new Vector3(-Radius, 0, -Radius), pos + new Vector3(Radius, BaseHeight + _target.GetQuestDestinationMarkerArrowOffset() + ArrowHeight + ArrowBounce, Radius));

            SetBoundingBox(boundingBox);
        }

        public override bool HasTransparentStuff() { return true; }

        /// <summary>
        /// Checks the target's centre tile for a CorrugatedFence or a CorrugatedFenceGate prop;
        /// this only stops drawing and never deletes the marker.
        /// </summary>
        bool WantHide()
        {
            switch (_hideDestMarkerCondition)
            {
                case CoreLib.HideDestMarkerCondition.HasWoodFence:
                    {
                        var c = _target.GetCentreTile();
                        if (Terrain.Instance.GetFence(c.X, c.Y, GameObjectType.CorrugatedFence) != null)
                            return true;
                    }
                    break;
                case CoreLib.HideDestMarkerCondition.HasWoodGate:
                    {
                        var c = _target.GetCentreTile();
                        if (Terrain.Instance.GetProp(c.X, c.Y) is CorrugatedFenceGate)
                            return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary>
        /// Draws nothing in the Pip view or while WantHide is true.
        /// </summary>
        public override void DrawTransparentStuff(ref DrawParams drawParams)
        {
            if (drawParams.ViewType == ViewType.Pip)
                return;

            if (WantHide())
                return;

            var graphicsDevice = drawParams.GraphicsDevice;
            var camera         = drawParams.Cam;
            var disc           = _target.GetQuestDestinationMarkerPos() + new Vector3(0, BaseHeight, 0);
            // The sine term swings between 0 and 1, so the arrow bobs 0 to 0.5 units above the
            // disc plus the target's arrow offset, with a period of 2π/0.1 ≈ 63 frames.
            var arrow          = disc  + new Vector3(0, _target.GetQuestDestinationMarkerArrowOffset() + ((float)Math.Sin(GameImpl.Instance.Frame * 0.1f) * 0.5f + 0.5f) * ArrowBounce, 0);

            // Culling is off so both strips show whatever their winding; depth is read but not
            // written, so the translucent quads do not hide what is drawn after them.
            graphicsDevice.RasterizerState = RasterizerState.CullNone;
            graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            graphicsDevice.BlendState = BlendState.AlphaBlend;

            DynamicGeometry.Effect.WorldViewProj.SetValue(camera.ViewProj);
            DynamicGeometry.Effect.Tex.SetValue(BaseTex);
            DynamicGeometry.Effect.Pass.Apply();

            // Spins the 1×1 base square about Y by 0.01 radians per frame; dx and dz are its
            // rotated half-edges.
            var rotation = Matrix.CreateRotationY(GameImpl.Instance.Frame * 0.01f);
            var dx       = Vector3.Transform(new Vector3(Radius, 0, 0), rotation);
            var dz       = Vector3.Transform(new Vector3(0, 0, Radius), rotation);
            _vertices[0] = new VertexPositionTexture(disc - dx - dz, new Vector2(0, 0));
            _vertices[1] = new VertexPositionTexture(disc + dx - dz, new Vector2(1, 0));
            _vertices[2] = new VertexPositionTexture(disc - dx + dz, new Vector2(0, 1));
            _vertices[3] = new VertexPositionTexture(disc + dx + dz, new Vector2(1, 1));
            graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _vertices, 0, 2);

            DynamicGeometry.Effect.Tex.SetValue(ArrowTex);
            DynamicGeometry.Effect.Pass.Apply();

            // Faces the camera horizontally by spanning camera.Right while staying upright; the
            // texture's bottom row (v = 1) sits at the arrow position.
            var right = camera.Right * Radius;
            var up    = Vector3.UnitY * ArrowHeight;
            _vertices[0] = new VertexPositionTexture(arrow - right + up, new Vector2(0, 0));
            _vertices[1] = new VertexPositionTexture(arrow + right + up, new Vector2(1, 0));
            _vertices[2] = new VertexPositionTexture(arrow - right,      new Vector2(0, 1));
            _vertices[3] = new VertexPositionTexture(arrow + right,      new Vector2(1, 1));
            graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _vertices, 0, 2);

            // Only the rasterizer state is put back; the depth and blend states stay as set above.
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Draws an edge-of-screen arrow when the marker point is not fully inside the camera
        /// frustum. It uses the same WantHide rule as the world draw.
        /// </summary>
        public void DrawOffscreen(GraphicsDevice graphicsDevice, Camera camera)
        {
            var worldPos = _target.GetQuestDestinationMarkerPos() + new Vector3(0, BaseHeight, 0);

            // Clip against frustum.
            if (camera.Frustum.Contains(worldPos) == ContainmentType.Contains)
                return;

            if (WantHide())
                return;

            // Clip against screen rectangle.
            var screenRect = Session.MainViewport.Bounds;
            // Projected into screen space with the camera.
            var v = Vector4.Transform(new Vector4(worldPos, 1), camera.ViewProj);
            // A negative W means the point is behind the camera, where the divide flips X and Y.
            // Negating them makes the arrow point to the correct side.
            var p = new Vector3(v.X, v.Y, v.Z) / v.W;
            if (v.W < 0)
            {
                p.X = -p.X;
                p.Y = -p.Y;
            }
            p.Z = 0;

            // Flip Y.
            p.Y = -p.Y;

            // Push away from center.
            var centerOffsetScale = GameImpl.Instance.OldCoordinateConverter * 32;
            // Unit direction from the screen centre toward the target, scaled to the arrow's size;
            // centerOffsetRight is that vector turned 90° and gives the arrow's half-width.
            var centerOffset      = Vector3.Normalize(p) * centerOffsetScale;
            var centerOffsetRight = new Vector3(centerOffset.Y, -centerOffset.X, 0);

            // Scale into final screen-space rectangle.
            p.X = (MathHelper.Clamp(p.X, -0.95f, 0.95f) * 0.5f + 0.5f) * screenRect.Width;
            // As for X on the previous line, clamping to ±0.95 keeps the arrow 2.5% in from each
            // edge. For example, p.Y = 3 clamps to 0.95 and gives 0.975 × 720 = 702 on a
            // 720-pixel-high rectangle.
            p.Y = (MathHelper.Clamp(p.Y, -0.95f, 0.95f) * 0.5f + 0.5f) * screenRect.Height;

            // Render.
            var oldViewport = graphicsDevice.Viewport;
            // The viewport is swapped for the main one and the saved viewport is restored after
            // drawing.
            graphicsDevice.Viewport = Session.MainViewport;
            graphicsDevice.RasterizerState = RasterizerState.CullNone;
            graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            graphicsDevice.BlendState = BlendState.AlphaBlend;
            // Bottom and Top are passed swapped so that Y grows downward in pixels, which matches
            // the flipped p.
            DynamicGeometry.Effect.WorldViewProj.SetValue(Matrix.CreateOrthographicOffCenter(screenRect.Left, screenRect.Right, screenRect.Bottom, screenRect.Top, Session.MainViewport.MinDepth, Session.MainViewport.MaxDepth));

            DynamicGeometry.Effect.Tex.SetValue(ArrowTex);
            DynamicGeometry.Effect.Pass.Apply();
            // The texture's bottom row lands on the clamped edge point and its top row reaches two
            // offset lengths toward the screen centre, so the arrow points out at the edge the
            // target lies beyond.
            _vertices[0] = new VertexPositionTexture(p - centerOffsetRight - centerOffset * 2, new Vector2(0, 0));
            _vertices[1] = new VertexPositionTexture(p + centerOffsetRight - centerOffset * 2, new Vector2(1, 0));
            _vertices[2] = new VertexPositionTexture(p - centerOffsetRight,                    new Vector2(0, 1));
            _vertices[3] = new VertexPositionTexture(p + centerOffsetRight,                    new Vector2(1, 1));
            graphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleStrip, _vertices, 0, 2);

            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            graphicsDevice.Viewport = oldViewport;
        }

        /// <summary>
        /// One buffer is shared by every marker and both draw methods, and it is refilled before
        /// each DrawUserPrimitives call.
        /// </summary>
        static readonly VertexPositionTexture[] _vertices = new VertexPositionTexture[4];
    }
}
