/*
 * Carries per-frame rendering state to draw calls (cameras, sun shadow map, light colours and
 * directions, effect renderer, fog flag) and hands out increasing pass ids and wrapping mesh ids.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public struct DrawParams
    {
        const int LimitMeshId = 252; //for wire frame shader (we cant represent highest bit)
        static int DrawParamsPassId;
        public ViewType ViewType;
        public int PassId, MeshId;

        // Rendering parameters
        public GraphicsDevice GraphicsDevice;
        public Camera Cam;
        public Vector2 CamParams;
        public Camera SunCam;
        public Texture2D SunShadowMap;
        public Vector4 SunShadowMapParams; //x - size, y - 1/x
        public Vector3 AmbientCol, DiffuseCol;
        public Vector3 FillCol, FillLightDir, BackCol, BackLightDir;
        public SpecialEffectRenderer SfxRenderer;
        public bool FogOfWarEnabled;


        public void SetPassId()
        {
            // The counter is static, so it is shared by every instance.
            PassId = DrawParamsPassId++;
        }

        public float GetNextMeshId()
        {
            // Wraps so 251 goes to 0.
            MeshId = (MeshId + 1) % LimitMeshId;
            // Scales the id by 255, e.g. 251 gives about 0.984.
            return MeshId / 255.0f;
        }
    }
}
