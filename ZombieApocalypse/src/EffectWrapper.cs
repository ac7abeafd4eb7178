/*
 * Wraps shader effects from the game's effects content and caches handles to their named
 * parameters and passes, so drawing code can set values and apply passes without looking names up
 * each frame. The base constructor calls the virtual Init, so each subclass loads its effect and
 * fills its handle fields while it is being constructed. Most subclasses load their own effect by
 * name, while BasicModelEffect clones the shared effect that the static LoadContent stores, so
 * LoadContent has to run before any BasicModelEffect is created. BasicModelEffect also remembers
 * which draw pass last set its scene-wide values, so SetGlobalParams uploads them once per pass id
 * and SetParams only changes the world matrix for each object.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class EffectWrapper
    {
        #region Static Data
        /// <summary>
        /// Shared source effect set by LoadContent; each BasicModelEffect clones it instead of
        /// loading its own copy.
        /// </summary>
        protected static Effect _basicModelEffect = null;
        /// <summary>
        /// Loaded by LoadContent alongside the basic model effect.
        /// </summary>
        protected static Effect _skinnedModelEffect = null;
        #endregion

        #region Instance Data
        /// <summary>
        /// The effect this instance draws with, assigned by a subclass's Init; the base Init leaves
        /// it null.
        /// </summary>
        protected Effect _effect;
        #endregion

        #region Static Methods
        /// <summary>
        /// Loads the shared static effects from GameImpl.Instance.EffectsContent. It must run
        /// before the first BasicModelEffect is constructed, because that class's Init clones
        /// _basicModelEffect and would throw a NullReferenceException on a null field.
        /// </summary>
        static public void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            _basicModelEffect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\BasicModel");
            _skinnedModelEffect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\SkinnedModel");
        }
        #endregion

        #region Properties
        /// <summary>
        /// Read-only access to the wrapped effect, for callers that need the raw Effect rather than
        /// the cached handles.
        /// </summary>
        public Effect Effect
        {
            get { return _effect; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Calling the virtual Init here means a subclass override runs during base construction.
        /// Subclass field initializers have already run by then, but any code in a subclass
        /// constructor body has not.
        /// </summary>
        public EffectWrapper()
        {
            Init();
        }
        #endregion

        #region Initialisation
        /// <summary>
        /// Hook for subclasses to load their effect and cache parameter and pass handles; every
        /// override shown calls this base version first.
        /// </summary>
        public virtual void Init()
        {
        }
        #endregion
    }

    /// <summary>
    /// Caches the parameters and the single pass of the ButtonTimeout effect; callers set the
    /// parameter values and then call Pass.Apply before drawing.
    /// </summary>
    public class ButtonTimeoutEffect : EffectWrapper
    {
        #region Instance Data
        public EffectParameter Proj;
        public EffectParameter Timeout;
        public EffectParameter TimeoutCol;
        public EffectParameter RingCol;
        public EffectPass Pass;
        #endregion

        #region Initialisation
        public override void Init()
        {
            base.Init();

            // ContentManager returns its cached asset for a name it has already loaded, so every
            // instance of this class shares one Effect object and also shares the parameter values
            // set on it.
            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\ButtonTimeout");
            Proj = _effect.Parameters["Proj"];
            Timeout = _effect.Parameters["Timeout"];
            TimeoutCol = _effect.Parameters["TimeoutCol"];
            RingCol = _effect.Parameters["RingCol"];

            // The pass is resolved once here from the named technique, so drawing only needs
            // Pass.Apply.
            Pass = _effect.Techniques["Technique1"].Passes["Pass1"];
        }
        #endregion
    }

    /// <summary>
    /// Caches the Portrait effect's parameters and its textured and untextured passes.
    /// </summary>
    public class PortraitEffect : EffectWrapper
    {
        #region Instance Data
        public EffectParameter Proj;
        public EffectParameter Tex;
        public EffectParameter PanelColTop;
        public EffectParameter PanelColBottom;
        public EffectParameter PanelVerts;
        public EffectParameter CharacterRect;
        public EffectParameter ScreenSize;
        public EffectPass TexPass;
        public EffectPass TexPass2;
        public EffectPass NoTexPass;
        #endregion

        #region Initialisation
        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\Portrait");
            Proj = _effect.Parameters["Proj"];
            Tex = _effect.Parameters["Tex"];
            PanelColTop = _effect.Parameters["PanelColTop"];
            PanelColBottom = _effect.Parameters["PanelColBottom"];
            PanelVerts = _effect.Parameters["PanelVerts"];
            CharacterRect = _effect.Parameters["CharacterRect"];
            ScreenSize = _effect.Parameters["ScreenSize"];

            // Both passes come from one technique and share the parameters above, so a caller can
            // set the values once and choose textured or untextured drawing by which pass it
            // applies.
            TexPass = _effect.Techniques["Technique1"].Passes["TexPass"];
            NoTexPass = _effect.Techniques["Technique1"].Passes["NoTexPass"];
        }
        #endregion
    }

    /// <summary>
    /// Handles for the SelectionCircle effect. It takes one combined world-view-projection matrix,
    /// so the caller multiplies the matrices on the CPU for each circle it draws.
    /// </summary>
    public class SelectionCircleEffect : EffectWrapper
    {
        #region Instance Data
        public EffectParameter WorldViewProj;
        public EffectParameter OuterCol;
        public EffectParameter InnerCol;
        public EffectParameter BloodLossColAmount;
        public EffectPass Pass;
        #endregion

        #region Initialisation
        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\SelectionCircle");
            WorldViewProj = _effect.Parameters["WorldViewProj"];
            OuterCol = _effect.Parameters["OuterCol"];
            InnerCol = _effect.Parameters["InnerCol"];
            BloodLossColAmount = _effect.Parameters["BloodLossColAmount"];
            Pass = _effect.Techniques["Technique1"].Passes["Pass1"];
        }
        #endregion
    }

    /// <summary>
    /// Handles for the SelectionRect effect; it has the same layout as the circle effect plus an
    /// Extents parameter and a damage colour amount.
    /// </summary>
    public class SelectionRectEffect : EffectWrapper
    {
        #region Instance Data
        public EffectParameter WorldViewProj;
        public EffectParameter OuterCol;
        public EffectParameter InnerCol;
        public EffectParameter Extents;
        public EffectParameter DamageColAmount;
        public EffectPass Pass;
        #endregion

        #region Initialisation
        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\SelectionRect");
            WorldViewProj = _effect.Parameters["WorldViewProj"];
            OuterCol = _effect.Parameters["OuterCol"];
            InnerCol = _effect.Parameters["InnerCol"];
            Extents = _effect.Parameters["Extents"];
            DamageColAmount = _effect.Parameters["DamageColAmount"];
            Pass = _effect.Techniques["Technique1"].Passes["Pass1"];
        }
        #endregion
    }

    /// <summary>
    /// Handles for the Sky effect: a combined transform, camera position, sun direction, a glow
    /// parameter and the ASLUT parameter, all drawn with one pass.
    /// </summary>
    public class SkyEffect : EffectWrapper
    {
        #region Instance Data
        public EffectParameter WorldViewProj;
        public EffectParameter CamPos;
        public EffectParameter DirToSun;
        public EffectParameter LightAngle_SunGlow;
        public EffectParameter ASLUT;
        public EffectPass Pass;
        #endregion

        #region Initialisation
        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\Sky");
            WorldViewProj = _effect.Parameters["WorldViewProj"];
            CamPos = _effect.Parameters["CamPos"];
            DirToSun = _effect.Parameters["DirToSun"];
            LightAngle_SunGlow = _effect.Parameters["LightAngle_SunGlow"];
            ASLUT = _effect.Parameters["ASLUT"];
            Pass = _effect.Techniques["Technique1"].Passes["Pass1"];
        }
        #endregion
    }

    /// <summary>
    /// Handles for the Terrain effect. Its single technique holds three passes (depth, texture and
    /// shadow map), so the terrain can be drawn in several render passes from one effect whose
    /// light, camera and shadow parameters are shared between them.
    /// </summary>
    public class TerrainEffect : EffectWrapper
    {
        #region Instance Data
        public EffectParameter WorldViewProj;
        public EffectParameter ShadowWorldViewProj;
        public EffectParameter ShadowMapParams;
        public EffectParameter LightDirection;
        public EffectParameter LightAmbientColour;
        public EffectParameter LightDiffuseColour;
        public EffectParameter ViewDirection;
        public EffectParameter TerrainSize;
        public EffectParameter CamPos;
        public EffectParameter CamParams;
        public EffectParameter Tex;
        public EffectParameter Bump;
        public EffectParameter ShadowMap;
        public EffectParameter FogOfWar;
        public EffectPass DepthPass;
        public EffectPass TexturePass;
        public EffectPass ShadowMapPass;
        #endregion

        #region Initialisation
        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\Terrain");
            WorldViewProj = _effect.Parameters["WorldViewProj"];
            ShadowWorldViewProj = _effect.Parameters["ShadowWorldViewProj"];
            ShadowMapParams = _effect.Parameters["ShadowMapParams"];
            LightDirection = _effect.Parameters["LightDirection"];
            LightAmbientColour = _effect.Parameters["LightAmbientColour"];
            LightDiffuseColour = _effect.Parameters["LightDiffuseColour"];
            ViewDirection = _effect.Parameters["ViewDirection"];
            TerrainSize = _effect.Parameters["TerrainSize"];
            CamPos = _effect.Parameters["CamPos"];
            CamParams = _effect.Parameters["CamParams"];
            Tex = _effect.Parameters["Tex"];
            Bump = _effect.Parameters["Bump"];
            ShadowMap = _effect.Parameters["ShadowMap"];
            FogOfWar = _effect.Parameters["FogOfWar"];
            DepthPass = _effect.Techniques["Technique1"].Passes["DepthPass"];
            TexturePass = _effect.Techniques["Technique1"].Passes["TexturePass"];
            ShadowMapPass = _effect.Techniques["Technique1"].Passes["ShadowMapPass"];
        }
        #endregion
    }

    /// <summary>
    /// Per-instance handles for the basic model shader, built on a private clone of the shared
    /// effect so that values set on one instance do not affect another. Scene-wide values go
    /// through SetGlobalParams and the object's world matrix goes through SetParams.
    /// </summary>
    public class BasicModelEffect : EffectWrapper
    {
        #region Instance Data
        public EffectParameter ViewProj;
        public EffectParameter World;
        public EffectParameter ShadowWorldViewProj;
        public EffectParameter CamPos;
        public EffectParameter CamParams;
        public EffectParameter LightDirection;
        public EffectParameter LightAmbientColour;
        public EffectParameter LightDiffuseColour;
        public EffectParameter Col;
        public EffectParameter ShadowMap;
        public EffectParameter ShadowMapParams;
        public EffectParameter Texture;
        public EffectParameter BumpMap;
        public EffectParameter FogOfWarTex;
        public EffectParameter TerrainSize;
        public EffectParameter MeshId;
        public EffectParameter DecalInvTransform;
        public EffectPass BasicModelPass;
        public EffectPass BumpMappedModelPass;
        public EffectPass TransparentBasicModelPass;
        public EffectPass TransparentBumpMappedModelPass;
        public EffectPass DecalPass;

        /// <summary>
        /// PassId of the last DrawParams whose scene values were uploaded. Starting at -1 means the
        /// first SetGlobalParams call uploads, unless that pass id is itself -1.
        /// </summary>
        private int _lastSetGlobalParamsPassId = -1;
        #endregion

        #region Initialisation
        public override void Init()
        {
            base.Init();

            // Each clone has its own parameter storage, unlike the loaded effects above, which are
            // shared through the content cache.
            _effect = _basicModelEffect.Clone();    // Effects need to be cloned so we can change the techniques per instance

            ViewProj = _effect.Parameters["ViewProj"];
            World = _effect.Parameters["World"];
            ShadowWorldViewProj = _effect.Parameters["ShadowWorldViewProj"];
            CamPos = _effect.Parameters["CamPos"];
            CamParams = _effect.Parameters["CamParams"];
            LightDirection = _effect.Parameters["LightDirection"];
            LightAmbientColour = _effect.Parameters["LightAmbientColour"];
            LightDiffuseColour = _effect.Parameters["LightDiffuseColour"];
            Col = _effect.Parameters["Col"];
            ShadowMap = _effect.Parameters["ShadowMap"];
            ShadowMapParams = _effect.Parameters["ShadowMapParams"];
            Texture = _effect.Parameters["Texture"];
            BumpMap = _effect.Parameters["BumpMap"];
            // The field is named FogOfWarTex but binds to the shader parameter "FogOfWar".
            FogOfWarTex = _effect.Parameters["FogOfWar"];
            TerrainSize = _effect.Parameters["TerrainSize"];
            MeshId = _effect.Parameters["MeshId"];
            DecalInvTransform = _effect.Parameters["DecalInvTransform"];

            // All five passes come from Technique0. The caller chooses opaque or transparent,
            // plain or bump-mapped, or decal drawing by which pass it applies.
            BasicModelPass = _effect.Techniques["Technique0"].Passes["BasicModelPass"];
            BumpMappedModelPass = _effect.Techniques["Technique0"].Passes["BumpMappedModelPass"];
            TransparentBasicModelPass = _effect.Techniques["Technique0"].Passes["TransparentBasicModelPass"];
            TransparentBumpMappedModelPass = _effect.Techniques["Technique0"].Passes["TransparentBumpMappedModelPass"];
            DecalPass = _effect.Techniques["Technique0"].Passes["DecalPass"];

            // Each fresh clone starts with Col at opaque white (1,1,1,1). Any tint a caller sets
            // stays on this instance until it is changed again.
            Col.SetValue(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
        }
        #endregion

        #region Rendering
        /// <summary>
        /// Sets the only per-object value, the world matrix; the matrix is passed by ref so its 16
        /// floats are not copied on each call.
        /// </summary>
        public void SetParams(ref Matrix world)
        {
            World.SetValue(world);
        }

        /// <summary>
        /// Uploads camera, light, shadow, terrain and fog values only when drawParams.PassId
        /// differs from the last one seen, so calling it for every object in a pass costs one
        /// comparison after the first call. If these values change while the pass id stays the
        /// same, this instance keeps the old ones.
        /// </summary>
        public void SetGlobalParams(ref DrawParams drawParams)
        {
            if (drawParams.PassId != _lastSetGlobalParamsPassId)
            {
                _lastSetGlobalParamsPassId = drawParams.PassId;
                
                Terrain terrain = Terrain.Instance;
                // The real fog texture is used only when both the draw flag and
                // FogOfWar.DebugFogOfWarEnabled are true. For example, FogOfWarEnabled true with
                // the debug flag false binds AllVisibleTex.
                FogOfWarTex.SetValue(drawParams.FogOfWarEnabled && FogOfWar.DebugFogOfWarEnabled ? terrain.FogOfWar.Tex : terrain.FogOfWar.AllVisibleTex);
                // Packs size, half size and reciprocal size so the shader can use them without
                // dividing; a Size of 256 gives (256, terrain.HalfSize, 0.00390625).
                TerrainSize.SetValue(new Vector3(terrain.Size, terrain.HalfSize, 1.0f / terrain.Size));
                ViewProj.SetValue(drawParams.Cam.ViewProj);
                CamPos.SetValue(drawParams.Cam.Pos);
                CamParams.SetValue(drawParams.CamParams);
                // Both the light direction and the shadow transform below come from the sun
                // camera, so lighting and shadow lookups follow the same view.
                LightDirection.SetValue(drawParams.SunCam.Forward);
                LightAmbientColour.SetValue(drawParams.AmbientCol);
                LightDiffuseColour.SetValue(drawParams.DiffuseCol);
                ShadowWorldViewProj.SetValue(drawParams.SunCam.ViewProj);
                ShadowMap.SetValue(drawParams.SunShadowMap);
                ShadowMapParams.SetValue(drawParams.SunShadowMapParams);
            }
        }
        #endregion
    }

    /// <summary>
    /// Handles for the BasicModelShadow effect. It is loaded rather than cloned, so all instances
    /// share its values, and it offers a shadow-map pass and a depth-only pass from one technique.
    /// </summary>
    public class BasicModelShadowEffect : EffectWrapper
    {
        #region Instance Data
        public EffectParameter WorldViewProj;
        public EffectParameter World;
        public EffectParameter ViewProj;
        public EffectTechnique ShadowMapTechnique;
        public EffectPass ShadowMapPass;
        public EffectPass ZOnlyPass;
        #endregion

        #region Initialisation
        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\BasicModelShadow");
            WorldViewProj = _effect.Parameters["WorldViewProj"];
            World = _effect.Parameters["World"];
            ViewProj = _effect.Parameters["ViewProj"];
            ShadowMapTechnique = _effect.Techniques["ShadowMapTechnique"];

            ShadowMapPass = ShadowMapTechnique.Passes["ShadowMapPass"];
            ZOnlyPass = ShadowMapTechnique.Passes["ZOnlyPass"];
        }
        #endregion
    }

    /// <summary>
    /// Handles for the Grass effect. It has one pass in InstancedModelTechnique and takes the same
    /// light, shadow, fog and terrain-size inputs as the model effects.
    /// </summary>
    public class GrassEffect : EffectWrapper
    {
        #region Instance Data
        public EffectParameter ViewProj;
        public EffectParameter ShadowWorldViewProj;
        public EffectParameter CamPos;
        public EffectParameter CamParams;
        public EffectParameter LightDirection;
        public EffectParameter LightAmbientColour;
        public EffectParameter LightDiffuseColour;
        public EffectParameter Wind;
        public EffectParameter ShadowMap;
        public EffectParameter ShadowMapParams;
        public EffectParameter Texture;
        public EffectParameter FogOfWar;
        public EffectParameter TerrainSize;
        public EffectTechnique InstancedModelTechnique;
        public EffectPass InstancedModelPass;
        #endregion

        #region Initialisation
        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\Grass");
            ViewProj = _effect.Parameters["ViewProj"];
            ShadowWorldViewProj = _effect.Parameters["ShadowWorldViewProj"];
            CamPos = _effect.Parameters["CamPos"];
            CamParams = _effect.Parameters["CamParams"];
            LightDirection = _effect.Parameters["LightDirection"];
            LightAmbientColour = _effect.Parameters["LightAmbientColour"];
            LightDiffuseColour = _effect.Parameters["LightDiffuseColour"];
            ShadowMap = _effect.Parameters["ShadowMap"];
            ShadowMapParams = _effect.Parameters["ShadowMapParams"];
            Texture = _effect.Parameters["Texture"];
            FogOfWar = _effect.Parameters["FogOfWar"];
            TerrainSize = _effect.Parameters["TerrainSize"];
            InstancedModelTechnique = _effect.Techniques["InstancedModelTechnique"];

            InstancedModelPass = InstancedModelTechnique.Passes["InstancedModelPass"];
        }
        #endregion
    }

    /// <summary>
    /// Handles for the GrassShadow effect: a view-projection, a texture and one shadow-map pass.
    /// </summary>
    public class GrassShadowEffect : EffectWrapper
    {
        #region Instance Data
        public EffectParameter ViewProj;
        public EffectParameter Wind;
        public EffectParameter Texture;
        public EffectTechnique ShadowMapTechnique;
        public EffectPass ShadowMapPass;
        #endregion

        #region Initialisation
        public override void Init()
        {
            base.Init();

            _effect = GameImpl.Instance.EffectsContent.Load<Effect>("Effects\\GrassShadow");
            ViewProj = _effect.Parameters["ViewProj"];
            Texture = _effect.Parameters["Texture"];
            ShadowMapTechnique = _effect.Techniques["ShadowMapTechnique"];

            ShadowMapPass = ShadowMapTechnique.Passes["ShadowMapPass"];
        }
        #endregion
    }
}
