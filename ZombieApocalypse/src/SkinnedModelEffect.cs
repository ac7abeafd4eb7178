/*
 * Gives each skinned model its own copy of a shared skinned-model effect and drives its drawing.
 * Init clones the shared effect and keeps handles to every parameter and pass. SetGlobalParams
 * uploads camera, lighting and shadow data once per PassId, and SetParams uploads per-object
 * bones, transforms and alpha. One of the Apply methods then sets a mesh id and applies an opaque
 * or transparent pass according to fade. Set parameters before calling Apply, because
 * EffectPass.Apply commits the current values to the device.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace ZombieApocalypse
{
    public class SkinnedModelEffect : EffectWrapper
    {
        /// <summary>
        /// Holds the PassId of the last DrawParams whose global values were uploaded. The start
        /// value of -1 means the first SetGlobalParams call uploads, unless its PassId is also -1.
        /// The effect is a per-instance clone, so this cache only tracks this instance's values.
        /// </summary>
        int _lastSetGlobalParamsPassId = -1;

        public EffectParameter WorldViewProj;
        public EffectParameter World;
        public EffectParameter ShadowWorldViewProj;
        public EffectParameter Bones;
        
        public EffectParameter DecalInvTransform;

        public EffectParameter CamPos;
        public EffectParameter CamParams;
        public EffectParameter LightDirection;
        public EffectParameter SpecularLightDirection;
        public EffectParameter LightAmbientColour;
        public EffectParameter LightDiffuseColour;
        public EffectParameter LightSpecularColour;
        public EffectParameter FillLightDirection;
        public EffectParameter FillLightColour;
        public EffectParameter BackLightDirection;
        public EffectParameter BackLightColour;
        public EffectParameter FacialHairColour;

        public EffectParameter ShadowMap;
        public EffectParameter ShadowMapParams;
        public EffectParameter Texture0;
        public EffectParameter Texture1;
        public EffectParameter Texture01;
        public EffectParameter Texture11;
        public EffectParameter FacialHairTexture;
        public EffectParameter TextureBlend;
        public EffectParameter TextureDoubleBlend;
        public EffectParameter Alpha;

        public EffectParameter WrinklesBumpMap;
        public EffectParameter WrinklesAmount;
        public EffectParameter ZombieEyeTexture;
        public EffectParameter ZombieEyeAmount_BlackEyeDistMinMax;
        public EffectParameter ExpressionsWeights;
        public EffectParameter FacialFeaturesWeights;
        public EffectParameter SpeakingAndBlinkingWeights;
        /// <summary>
        /// Every Apply method writes this just before applying its pass.
        /// </summary>
        public EffectParameter MeshId;

        /// <summary>
        /// All the passes below are read from this one technique.
        /// </summary>
        public EffectTechnique SkinnedModelTechnique;

        public EffectPass SkinnedModelPass;
        public EffectPass SkinnedModelBlendedPass;
        public EffectPass SkinnedModelDoubleBlendedPass;
        public EffectPass EyesPass;
        public EffectPass HeadPass;
        public EffectPass HeadDoubleBlendedPass;

        /// <summary>
        /// The Apply methods pick these transparent variants whenever fade is non-zero.
        /// </summary>
        public EffectPass TransparentSkinnedModelPass;
        public EffectPass TransparentSkinnedModelBlendedPass;
        public EffectPass TransparentSkinnedModelDoubleBlendedPass;
        public EffectPass TransparentEyesPass;
        public EffectPass TransparentHeadPass;
        public EffectPass TransparentHeadDoubleBlendedPass;

        /// <summary>
        /// This class has no helper that applies the decal, head or z-only passes; callers apply
        /// them directly.
        /// </summary>
        public EffectPass DecalPass;
        public EffectPass DecalHeadPass;

        public EffectPass ZOnlyPass;
        public EffectPass ZOnlyHeadPass;

        public override void Init()
        {
            base.Init();

            // EffectWrapper._skinnedModelEffect must be non-null here. Cloning gives this instance
            // its own parameter storage, so values set for one model do not leak into another.
            // Loading through the content manager would instead hand every instance the same
            // cached Effect.
            _effect = EffectWrapper._skinnedModelEffect.Clone();

            WorldViewProj = _effect.Parameters["WorldViewProj"];
            World = _effect.Parameters["World"];
            ShadowWorldViewProj = _effect.Parameters["ShadowWorldViewProj"];
            Bones = _effect.Parameters["Bones"];
            
            DecalInvTransform = _effect.Parameters["DecalInvTransform"];
            
            CamPos = _effect.Parameters["CamPos"];
            CamParams = _effect.Parameters["CamParams"];
            LightDirection = _effect.Parameters["LightDirection"];
            SpecularLightDirection = _effect.Parameters["SpecularLightDirection"];
            LightAmbientColour = _effect.Parameters["LightAmbientColour"];
            LightDiffuseColour = _effect.Parameters["LightDiffuseColour"];
            LightSpecularColour = _effect.Parameters["LightSpecularColour"];
            FillLightDirection = _effect.Parameters["FillLightDirection"];
            FillLightColour = _effect.Parameters["FillLightColour"];
            BackLightDirection = _effect.Parameters["BackLightDirection"];
            BackLightColour = _effect.Parameters["BackLightColour"];
            FacialHairColour = _effect.Parameters["FacialHairColour"];

            ShadowMap = _effect.Parameters["ShadowMap"];
            ShadowMapParams = _effect.Parameters["ShadowMapParams"];
            Texture0 = _effect.Parameters["Texture0"];
            Texture1 = _effect.Parameters["Texture1"];
            Texture01 = _effect.Parameters["Texture01"];
            Texture11 = _effect.Parameters["Texture11"];
            FacialHairTexture = _effect.Parameters["FacialHairTexture"];
            TextureBlend = _effect.Parameters["TextureBlend"];
            TextureDoubleBlend = _effect.Parameters["TextureDoubleBlend"];
            Alpha = _effect.Parameters["Alpha"];

            WrinklesBumpMap = _effect.Parameters["WrinklesBumpMap"];
            WrinklesAmount = _effect.Parameters["WrinklesAmount"];
            ZombieEyeTexture = _effect.Parameters["ZombieEyeTexture"];
            ZombieEyeAmount_BlackEyeDistMinMax = _effect.Parameters["ZombieEyeAmount_BlackEyeDistMinMax"];
            ExpressionsWeights = _effect.Parameters["ExpressionsWeights"];
            FacialFeaturesWeights = _effect.Parameters["FacialFeaturesWeights"];
            SpeakingAndBlinkingWeights = _effect.Parameters["SpeakingAndBlinkingWeights"];
            MeshId = _effect.Parameters["MeshId"];

            // Passes are read from the cached technique instead of going through
            // _effect.Techniques for each one.
            SkinnedModelTechnique = _effect.Techniques["SkinnedModelTechnique"];
            SkinnedModelPass = SkinnedModelTechnique.Passes["SkinnedModelPass"];
            SkinnedModelBlendedPass = SkinnedModelTechnique.Passes["SkinnedModelBlendedPass"];
            SkinnedModelDoubleBlendedPass = SkinnedModelTechnique.Passes["SkinnedModelDoubleBlendedPass"];
            EyesPass = SkinnedModelTechnique.Passes["EyesPass"];
            HeadPass = SkinnedModelTechnique.Passes["HeadPass"];
            HeadDoubleBlendedPass = SkinnedModelTechnique.Passes["HeadDoubleBlendedPass"];            
            TransparentSkinnedModelPass = SkinnedModelTechnique.Passes["TransparentSkinnedModelPass"];
            TransparentSkinnedModelBlendedPass = SkinnedModelTechnique.Passes["TransparentSkinnedModelBlendedPass"];
            TransparentSkinnedModelDoubleBlendedPass = SkinnedModelTechnique.Passes["TransparentSkinnedModelDoubleBlendedPass"];
            TransparentEyesPass = SkinnedModelTechnique.Passes["TransparentEyesPass"];
            TransparentHeadPass = SkinnedModelTechnique.Passes["TransparentHeadPass"];
            TransparentHeadDoubleBlendedPass = SkinnedModelTechnique.Passes["TransparentHeadDoubleBlendedPass"];
            DecalPass = SkinnedModelTechnique.Passes["DecalPass"];
            DecalHeadPass = SkinnedModelTechnique.Passes["DecalHeadPass"];
            ZOnlyPass = SkinnedModelTechnique.Passes["ZOnlyPass"];
            ZOnlyHeadPass = SkinnedModelTechnique.Passes["ZOnlyHeadPass"];
        }

        /// <summary>
        /// Uploads per-object values. The matrices arrive by ref, which avoids copying the 64-byte
        /// XNA Matrix struct. Alpha is 1 - fade: fade 0 gives alpha 1, and fade 0.25 gives 0.75.
        /// </summary>
        public void SetParams(ref Matrix world, ref Matrix worldViewProj, Matrix[] bones, float fade)
        {
            Bones.SetValue(bones);
            World.SetValue(world);
            WorldViewProj.SetValue(worldViewProj);
            Alpha.SetValue(1 - fade);
        }

        /// <summary>
        /// Uploads values shared by every draw with the same PassId. If drawParams changes without
        /// its PassId changing, this instance keeps the earlier values.
        /// </summary>
        public void SetGlobalParams(ref DrawParams drawParams)
        {
            // Example: three draws on this instance with PassId 5 upload only once, on the first
            // call. A later call with PassId 6 uploads again.
            if (drawParams.PassId != _lastSetGlobalParamsPassId)
            {
                _lastSetGlobalParamsPassId = drawParams.PassId;
                CamPos.SetValue(drawParams.Cam.Pos);
                CamParams.SetValue(drawParams.CamParams);
                // The sun camera's forward vector serves as the main light direction, and its
                // ViewProj as the shadow transform, so lighting and shadow lookups use the same
                // camera.
                LightDirection.SetValue(drawParams.SunCam.Forward);
                LightAmbientColour.SetValue(drawParams.AmbientCol);
                LightDiffuseColour.SetValue(drawParams.DiffuseCol);
                FillLightColour.SetValue(drawParams.FillCol);
                FillLightDirection.SetValue(drawParams.FillLightDir);
                BackLightColour.SetValue(drawParams.BackCol);
                BackLightDirection.SetValue(drawParams.BackLightDir);
                ShadowWorldViewProj.SetValue(drawParams.SunCam.ViewProj);
                ShadowMap.SetValue(drawParams.SunShadowMap);
                ShadowMapParams.SetValue(drawParams.SunShadowMapParams);
            }
        }

        /// <summary>
        /// Chooses the opaque or transparent skinned pass. fade is compared exactly, so any
        /// non-zero value, including 0.001 or a negative number, selects the transparent pass. Call
        /// SetParams and SetGlobalParams first, since values set after Apply do not reach this
        /// draw.
        /// </summary>
        public void Apply(ref DrawParams drawParams, float fade)
        {
            // The id comes from drawParams.GetNextMeshId on each call and is set before the pass
            // so that the Apply below commits it.
            MeshId.SetValue(drawParams.GetNextMeshId());

            if (fade != 0)
            {
                TransparentSkinnedModelPass.Apply();
            }
            else
            {
                SkinnedModelPass.Apply();                
            }
        }

        /// <summary>
        /// Makes the same fade-based choice as Apply, using the blended pass pair.
        /// </summary>
        public void ApplyBlended(ref DrawParams drawParams, float fade)
        {
            MeshId.SetValue(drawParams.GetNextMeshId());

            if (fade != 0)
            {                
                TransparentSkinnedModelBlendedPass.Apply();
            }
            else
            {
                SkinnedModelBlendedPass.Apply();
            }
        }

        /// <summary>
        /// Makes the same fade-based choice as Apply, using the double-blended pass pair.
        /// </summary>
        public void ApplyDoubleBlended(ref DrawParams drawParams, float fade)
        {
            MeshId.SetValue(drawParams.GetNextMeshId());

            if (fade != 0)
            {                
                TransparentSkinnedModelDoubleBlendedPass.Apply();
            }
            else
            {
                SkinnedModelDoubleBlendedPass.Apply();
            }
        }

        /// <summary>
        /// Takes the mesh id from the caller instead of from drawParams, so several draws can carry
        /// the same id.
        /// </summary>
        public void ApplyBlendedWithMeshId(ref DrawParams drawParams, float fade, float meshId)
        {
            MeshId.SetValue(meshId);

            if (fade != 0)
            {
                TransparentSkinnedModelBlendedPass.Apply();
            }
            else
            {
                SkinnedModelBlendedPass.Apply();
            }
        }
         
        /// <summary>
        /// Applies the eye passes with a caller-supplied id: EyesPass when fade is 0, and
        /// TransparentEyesPass for any other value.
        /// </summary>
        public void ApplyEyesWithMeshId(ref DrawParams drawParams, float fade, float meshId)
        {
            MeshId.SetValue(meshId);
            
            if (fade != 0)
            {
                TransparentEyesPass.Apply();
            }
            else
            {
                EyesPass.Apply();
            }
        }
    }
}
