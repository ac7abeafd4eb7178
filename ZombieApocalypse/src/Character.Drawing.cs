/*
 * Draws a character with its skinned effect and shares the fade and squad helpers that drawing
 * needs. DrawMainPass sets bones, world and fade on the shared TerrainRenderer.SkinnedModelEffect,
 * then draws the body, hands, hair, worn items, eyes, morphed face and injury decals in turn,
 * reassigning the effect's texture and light parameters before each draw. DrawTransparentStuff,
 * used directly or through DrawAsTransparent, lays a depth-only pass from DrawZOnlyPass before the
 * main pass whenever Fade is above zero, then draws the see-through hazmat hair mesh and the
 * overhead HUD. The icon and screenshot methods render through Pip into its render target and then
 * copy it into a pooled icon target or save it as a PNG.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace ZombieApocalypse
{
    public partial class Character : BasicModelObject
    {
        /// <summary>
        /// Every part is drawn with the one shared effect, so each part sets every texture and
        /// light parameter it reads before applying a pass; parameters left from an earlier part
        /// would otherwise carry over.
        /// </summary>
        public void DrawMainPass(ref DrawParams drawParams, Pip.DrawUsage usage)
        {
            using (new ProfileMarker(_characterMainPassDrawTimer))
            {
                GraphicsDevice graphicsDevice = drawParams.GraphicsDevice;

                // Bone matrices for the current animation pose; the same set skins the body,
                // hands, hair, eyes and face.
                Matrix[] skinTransforms = _animationPlayer.GetSkinTransforms(); // Get animation data

                // The world matrix is combined with the camera's view-projection once per call,
                // and SetParams also hands the effect the bones and Fade for every draw below.
                Matrix worldViewProj = _modelWorld * drawParams.Cam.ViewProj;
                TerrainRenderer.SkinnedModelEffect.SetParams(ref _modelWorld, ref worldViewProj, skinTransforms, Fade);

                Texture2D bodyTex, zombieBlendTex, wetnessNoise;
                float zombieBlend;

                // An infected character with the Invisible infection type keeps its normal
                // textures even when Zombie is set.
                bool zombieTexture = Zombie && Infection != InfectionType.Invisible;
                bool zombieBlendTexture = false;

                SkinnedModelEffect effect = TerrainRenderer.SkinnedModelEffect;

                // Progression at or below the critical level leaves the textures as they are; 1.0
                // or above switches to the full zombie set; any value in between blends the two
                // texture sets.
                if (InfectionProgression > InfectionProgressionCriticalLevel)
                {
                    if (InfectionProgression >= 1.0f)
                        zombieTexture = true;
                    else
                    {
                        zombieBlendTexture = true;
                        // Rescales progression from the critical level up to 1 into a 0 to 1 blend
                        // amount; for example, a critical level of 0.5 and a progression of 0.75
                        // give (0.75 - 0.5) / 0.5 = 0.5.
                        float amt = (InfectionProgression - InfectionProgressionCriticalLevel) / (1f - InfectionProgressionCriticalLevel);
                        effect.TextureDoubleBlend.SetValue(amt);
                    }
                }

                // Hazmat suits get a specular colour for the body draw only; it is set back to
                // zero straight after, so the meshes drawn next with the same effect get no
                // specular.
                if (_appearance.BodyType == BodyModelType.Male_Hazmat)
                {
                    effect.LightSpecularColour.SetValue(HazmatSpecularCol);
                }

                // Body
                bodyTex = ModelManager.GetBodyTexture(_appearance);
                effect.Texture0.SetValue(bodyTex);
                effect.Apply(ref drawParams, Fade);
                ModelUtils.DrawNoParams(ModelManager.GetBodyModel(_appearance), graphicsDevice);

                if (_appearance.BodyType == BodyModelType.Male_Hazmat)
                {
                    effect.LightSpecularColour.SetValue(Vector3.Zero);
                }

                // Hands
                Model handModel = ModelManager.GetHandsModel(_appearance);
                // Hands are optional for some appearances; a null model skips both this draw and
                // the hand decals below.
                if (handModel != null)
                {
                    // The first call fetches the textures for the current state, using the zombie
                    // set when zombieTexture is true.
                    ModelManager.GetHandsTexture(_appearance, out bodyTex, out zombieBlendTex, out zombieBlend, zombieTexture);

                    effect.Texture0.SetValue(bodyTex);
                    effect.Texture1.SetValue(zombieBlendTex);
                    effect.TextureBlend.SetValue(zombieBlend);
                    // While blending, a second call with zombie forced on fills Texture01 and
                    // Texture11, and the double-blended pass mixes the two sets using the
                    // TextureDoubleBlend amount set above.
                    if (zombieBlendTexture)
                    {
                        ModelManager.GetHandsTexture(_appearance, out bodyTex, out zombieBlendTex, out zombieBlend, true);
                        effect.Texture01.SetValue(bodyTex);
                        effect.Texture11.SetValue(zombieBlendTex);
                        effect.ApplyDoubleBlended(ref drawParams, Fade);
                    }
                    else
                        effect.ApplyBlended(ref drawParams, Fade);
                    ModelUtils.DrawNoParams(handModel, graphicsDevice);
                }

                // The test depends on the DrawUsage enum order: only usages whose value is at or
                // below FullBodyIcon hide the head of a beheaded character, so other usages still
                // show it.
                bool hideFace = (Beheaded && usage <= Pip.DrawUsage.FullBodyIcon);

                // Hair
                ModelManager.GetHairTexture(_appearance, out bodyTex, out zombieBlendTex, out zombieBlend, out wetnessNoise);
                Model hairModel = ModelManager.GetHairModel(_appearance);
                if (!hideFace && hairModel != null)
                {
                    foreach (ModelMesh mesh in hairModel.Meshes)
                    {
                        // The mesh with this name is skipped in both the main and the depth pass;
                        // DrawTransparentStuff draws it alone with its own alpha.
                        if (mesh.Name.Equals(TransparentStr)) // Do not render, it's transparent and will be done separately
                            continue;

                        if (mesh.Name.Equals(HatStr))
                        {
                            if (_appearance.HairType == HairModelType.Male_Hazmat)
                            {
                                effect.LightSpecularColour.SetValue(HazmatSpecularCol);
                            }
                            // The hat mesh takes the fourth texture from GetHairTexture as its
                            // only texture and uses the unblended pass, so zombie blending never
                            // reaches it.
                            effect.Texture0.SetValue(wetnessNoise);
                            effect.Apply(ref drawParams, Fade);
                            ModelUtils.DrawNoParams(mesh, graphicsDevice);
                            if (_appearance.HairType == HairModelType.Male_Hazmat)
                            {
                                effect.LightSpecularColour.SetValue(Vector3.Zero);
                            }
                        }
                        else
                        {
                            effect.Texture0.SetValue(bodyTex);
                            effect.Texture1.SetValue(zombieBlendTex);
                            effect.TextureBlend.SetValue(zombieBlend);
                            effect.ApplyBlended(ref drawParams, Fade);
                            ModelUtils.DrawNoParams(mesh, graphicsDevice);
                        }
                    }
                }

                // Equiped Item e.g machete, backpack.
                if (usage <= Pip.DrawUsage.FullBodyIcon || usage == Pip.DrawUsage.Screenshot)
                {
                    // Worn items are drawn only for the usages at or below FullBodyIcon and for
                    // screenshots, so face icons leave them out.
                    if (_equipedItem != null && _equipedItem.EquipedModel != null)
                        _equipedItem.EquipedModel.DrawWithEffect(ref drawParams, effect, Fade);

                    // The backpack shown is whichever one the inventory picks for the character's
                    // current strength, after skill effects are applied; it can be null.
                    Equipment backpack = Inventory.GetBestBackpack(GetSkillLevelWithEffects(SkillType.Strength));
                    if (backpack != null)
                        backpack.EquipedModel.DrawWithEffect(ref drawParams, effect, Fade);
                }

                // The eye and face steps are skipped as a pair when the head is hidden.
                if (!hideFace)
                {
                    // Eyes, specular
                    if (drawParams.ViewType == ViewType.Pip)
                    {
                        ModelManager.GetEyeTexture(_appearance, out bodyTex, out zombieBlendTex, out zombieBlend);
                        effect.Texture0.SetValue(bodyTex);
                        effect.Texture1.SetValue(zombieBlendTex);
                        effect.TextureBlend.SetValue(zombieBlend);
                        // Uses the same Invisible exception as the body textures: 1 turns on the
                        // zombie eye look and 0 turns it off.
                        float zombieEye = (Zombie && Infection != InfectionType.Invisible ? 1f : 0f);
                        // These defaults apply to every usage other than face icons, which use 0.3
                        // up to the character's Radius, and screenshots, which use 100 to 200; the
                        // three values go to the shader packed in one Vector3 with the zombie
                        // amount.
                        float blackEyeDistMin = 0.5f, blackEyeDistMax = 0.8f;
                        switch (usage)
                        {
                            case Pip.DrawUsage.FaceIcon:
                                blackEyeDistMin = 0.3f;
                                blackEyeDistMax = Radius;
                                break;
                            case Pip.DrawUsage.Screenshot:
                                blackEyeDistMin = 100f;
                                blackEyeDistMax = 200f;
                                break;
                        }
                        effect.ZombieEyeAmount_BlackEyeDistMinMax.SetValue(new Vector3(zombieEye, blackEyeDistMin, blackEyeDistMax));
                        // Indexed by the infection enum's integer value, so the array needs one
                        // texture for each InfectionType value.
                        effect.ZombieEyeTexture.SetValue(ModelManager.ZombieEyeTextures[(int)Infection]);

                        // Starts from the direction that points back along the sun camera's view,
                        // then compares it with the character's facing on the horizontal XZ plane.
                        Vector3 target = -drawParams.SunCam.Forward;
                        Vector2 target2d = Vector2.Normalize(new Vector2(target.X, target.Z));
                        Vector2 forward2d = Vector2.Normalize(new Vector2(_world.Forward.X, _world.Forward.Z));
                        float dot = Vector2.Dot(target2d, forward2d);
                        // When the sun's horizontal direction and the facing give a dot product
                        // below MaxEyeSpecularHorizDot, the highlight direction becomes the facing
                        // rotated about Y by MaxEyeSpecularHorizAngle; otherwise it keeps the
                        // sun's horizontal direction.
                        if (dot < MaxEyeSpecularHorizDot)
                        {
                            // Only the sign of this dot product is used: negative rotates by the
                            // positive angle and zero or positive by the negative one.
                            float leftRight = Vector2.Dot(target2d, new Vector2(forward2d.X, -forward2d.Y));
                            target = Vector3.Transform(_world.Forward, Matrix.CreateRotationY(leftRight < 0f ? MaxEyeSpecularHorizAngle : -MaxEyeSpecularHorizAngle));
                        }
                        // The vertical part always comes from the sun, clamped to plus or minus
                        // MaxEyeSpecularVert, and the vector is normalized again after the Y
                        // change.
                        target.Y = MathHelper.Clamp(-drawParams.SunCam.Forward.Y, -MaxEyeSpecularVert, MaxEyeSpecularVert);
                        target.Normalize();

                        effect.LightSpecularColour.SetValue(EyeSpecularCol);
                        effect.SpecularLightDirection.SetValue(target);
                        effect.ApplyEyesWithMeshId(ref drawParams, Fade, 0.9882353f);
                        ModelUtils.DrawNoParams(ModelManager.Eyes, graphicsDevice);
                        // Clears the eye specular colour so the face pass that follows is drawn
                        // without it.
                        effect.LightSpecularColour.SetValue(Vector3.Zero);
                    }

                    // Face
                    ModelManager.GetFaceTexture(_appearance, out bodyTex, out zombieBlendTex, out zombieBlend, zombieTexture);
                    effect.Texture0.SetValue(bodyTex);
                    effect.Texture1.SetValue(zombieBlendTex);
                    effect.TextureBlend.SetValue(zombieBlend);
                    // Uses the same two-call scheme as the hands: the second texture set is the
                    // fully zombie one and is used only while the infection is mid-blend.
                    if (zombieBlendTexture)
                    {
                        ModelManager.GetFaceTexture(_appearance, out bodyTex, out zombieBlendTex, out zombieBlend, true);
                        effect.Texture01.SetValue(bodyTex);
                        effect.Texture11.SetValue(zombieBlendTex);
                    }

                    // Facial Hair
                    Vector4 hairCol = ModelManager.GetHairColour(_appearance.HairTone);
                    // Indexed by the facial hair type's integer value; the tint comes from the
                    // hair tone, so beard and hair share one colour.
                    Texture2D fhCol = ModelManager.FacialHairTextures[(int)_appearance.FacialHairType];
                    effect.FacialHairColour.SetValue(hairCol);
                    effect.FacialHairTexture.SetValue(fhCol);
                    effect.WrinklesBumpMap.SetValue(ModelManager.WrinkleTexture);
                    effect.WrinklesAmount.SetValue(_appearance.Wrinkles);

                    // ApplyFaceEffect takes a new mesh id and sets the morph weights before the
                    // face mesh is drawn.
                    ApplyFaceEffect(effect, ref drawParams, zombieBlendTexture);
                    DrawFaceModel(drawParams.GraphicsDevice);
                }

                // =============================================================================================================
                // DECALS
                if (Injuries.Count > 0 && usage <= Pip.DrawUsage.FullBodyIcon)
                {
                    // Decals are drawn over the finished surfaces with non-premultiplied blending,
                    // and the state goes back to Opaque after the loop.
                    graphicsDevice.BlendState = MyStateObjects.NonPremultipliedNoAlpha;

                    for (int k = 0; k < Injuries.Count; k++)
                    {
                        bool bandaged = Injuries[k].Bandaged;
                        // Bandages show only on the chest, shoulders, elbows and head bones;
                        // bandaged injuries on any other bone are skipped.
                        if (bandaged)
                        {
                            switch (Injuries[k].Bone)
                            {
                                case Bone.spine2:
                                case Bone.shoulder_L:
                                case Bone.elbow_L:
                                case Bone.head:
                                case Bone.shoulder_R:
                                case Bone.elbow_R:
                                    break;

                                default:
                                    continue;
                            }
                        }

                        // Explosion, fire and vest-stopped bullet injuries never leave a decal,
                        // whether bandaged or not.
                        switch (Injuries[k].Type)
                        {
                            case InjuryType.Explosion:
                            case InjuryType.Fire:
                            case InjuryType.BulletAbsorbedByVest:
                                continue;
                        }

                        // Each injury gets its own mesh id; the inverse decal transform places the
                        // decal texture on the surfaces drawn with the decal passes.
                        effect.MeshId.SetValue(drawParams.GetNextMeshId());
                        effect.DecalInvTransform.SetValue(Injuries[k].InvDecalTransform);
                        effect.Texture0.SetValue((bandaged ? ModelManager.BandageDecalTexture[Injuries[k].DecalTexIndex] :
                            ModelManager.BloodDecalTexture[Injuries[k].DecalTexIndex]));
                        // Injuries on the chest, shoulders or head are also drawn onto the morphed
                        // face mesh, so the decal reaches across the head as well as the body.
                        if (!hideFace)
                        {
                            switch (Injuries[k].Bone)
                            {
                                case Bone.spine2:
                                case Bone.shoulder_L:
                                case Bone.head:
                                case Bone.shoulder_R:
                                    effect.DecalHeadPass.Apply();
                                    DrawFaceModel(drawParams.GraphicsDevice);
                                    break;
                            }
                        }
                        // An open head wound is drawn onto the hair model rather than the body. A
                        // bandaged head skips the body here and is drawn only through the face
                        // pass above.
                        if (Injuries[k].Bone == Bone.head && !bandaged)
                        {
                            if (!hideFace && hairModel != null)
                            {
                                effect.DecalPass.Apply();
                                ModelUtils.DrawNoParams(hairModel, graphicsDevice);
                            }
                        }
                        else
                        {
                            // Bandaged injuries never touch the body model. For example, a
                            // bandaged left elbow draws its bandage texture only onto the hands
                            // model, and draws nothing if that model is null.
                            if (!bandaged)
                            {
                                effect.DecalPass.Apply();
                                ModelUtils.DrawNoParams(ModelManager.GetBodyModel(_appearance), graphicsDevice);
                            }

                            switch (Injuries[k].Bone)
                            {
                                case Bone.shoulder_L:
                                case Bone.elbow_L:
                                case Bone.shoulder_R:
                                case Bone.elbow_R:
                                    if (handModel != null)
                                    {
                                        effect.DecalPass.Apply();
                                        ModelUtils.DrawNoParams(handModel, graphicsDevice);
                                    }
                                    break;
                            }
                        }
                    }
                    // Restores opaque blending only when decals were drawn; without injuries the
                    // blend state is not changed here.
                    graphicsDevice.BlendState = BlendState.Opaque;
                }
                // =============================================================================================================
            }
        }

        /// <summary>
        /// Assumes FaceMorphs has at least ten entries: slots 0 to 3 become feature weights, 4 to 6
        /// expression weights and 7 to 9 speaking and blinking weights.
        /// </summary>
        private void GetFaceMorphWeightParams(out Vector4 features, out Vector3 expression, out Vector3 speakingAndBlinking)
        {
            features = new Vector4(
                Appearance.FaceMorphs[0].Amount,
                Appearance.FaceMorphs[1].Amount,
                Appearance.FaceMorphs[2].Amount,
                Appearance.FaceMorphs[3].Amount);
            expression = new Vector3(
                Appearance.FaceMorphs[4].Amount,
                Appearance.FaceMorphs[5].Amount,
                Appearance.FaceMorphs[6].Amount);
            speakingAndBlinking = new Vector3(
                Appearance.FaceMorphs[7].Amount,
                Appearance.FaceMorphs[8].Amount,
                Appearance.FaceMorphs[9].Amount);
        }

        /// <summary>
        /// Shared by the main and depth-only passes so both deform the face by the same weights and
        /// their depths match.
        /// </summary>
        private void ApplyFaceMorphWeights(SkinnedModelEffect effect)
        {
            Vector4 features;
            Vector3 expression, speakingAndBlinking;
            GetFaceMorphWeightParams(out features, out expression, out speakingAndBlinking);
            effect.FacialFeaturesWeights.SetValue(features);
            effect.ExpressionsWeights.SetValue(expression);
            effect.SpeakingAndBlinkingWeights.SetValue(speakingAndBlinking);
        }

        /// <summary>
        /// Picks one of four head passes. zombieBlend chooses the double-blended texture mix, and
        /// any Fade above zero chooses the transparent variant.
        /// </summary>
        public void ApplyFaceEffect(SkinnedModelEffect effect, ref DrawParams drawParams, bool zombieBlend)
        {
            effect.MeshId.SetValue(drawParams.GetNextMeshId());
            ApplyFaceMorphWeights(effect);
            if (zombieBlend)
            {
                if (Fade > 0f)
                    effect.TransparentHeadDoubleBlendedPass.Apply();
                else
                    effect.HeadDoubleBlendedPass.Apply();
            }
            else
            {
                if (Fade > 0f)
                    effect.TransparentHeadPass.Apply();
                else
                    effect.HeadPass.Apply();
            }
        }

        /// <summary>
        /// The face is drawn from several vertex streams instead of a Model. Slot 0 holds the base
        /// vertices and slot 1 + i holds the morph buffer for FaceMorphs[i], so the bindings array
        /// needs at least FaceMorphs.Length + 1 entries.
        /// </summary>
        public void DrawFaceModel(GraphicsDevice graphicsDevice)
        {
            FaceMorphVertexBufferBindings[0] = new VertexBufferBinding(ModelManager.FaceBaseVertexBuffer);
            for (int i = 0; i < Appearance.FaceMorphs.Length; ++i)
            {
                FaceMorphType type = Appearance.FaceMorphs[i].Type;
                // The morph's type, not its slot, picks the buffer, so the weight at slot i is
                // applied to the morph of whatever type sits there.
                FaceMorphVertexBufferBindings[1 + i] = new VertexBufferBinding(ModelManager.FaceMorphVertexBuffer[(int)type]);
            }
            graphicsDevice.SetVertexBuffers(FaceMorphVertexBufferBindings);
            graphicsDevice.Indices = ModelManager.FaceIndexBuffer;
            // A triangle list over the shared face index buffer: the primitive count is the index
            // count divided by three, and all base vertices are in range.
            graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0,
                ModelManager.FaceBaseVertexBuffer.VertexCount, 0, ModelManager.FaceIndexBuffer.IndexCount / 3);
        }

        /// <summary>
        /// Writes only depth for the same geometry and skinning as the main pass, except the
        /// transparent hair mesh and the backpack. Eyes are always drawn here, whatever the view.
        /// </summary>
        public void DrawZOnlyPass(GraphicsDevice graphicsDevice, Camera camera)
        {
            Matrix[] skinTransforms = _animationPlayer.GetSkinTransforms(); // Get animation data

            // Uses its own depth effect, so the bones and matrices are set on it separately from
            // the main skinned effect.
            _zOnlyEffect.Bones.SetValue(skinTransforms);
            _zOnlyEffect.World.SetValue(_modelWorld);
            _zOnlyEffect.WorldViewProj.SetValue(_modelWorld * camera.ViewProj);
            _zOnlyEffect.ZOnlyPass.Apply();

            ModelUtils.DrawNoParams(ModelManager.GetBodyModel(_appearance), graphicsDevice);

            // Hands
            Model handModel = ModelManager.GetHandsModel(_appearance);
            if (handModel != null)
            {
                ModelUtils.DrawNoParams(handModel, graphicsDevice);
            }

            // Hair
            Model hairModel = ModelManager.GetHairModel(_appearance);
            if (hairModel != null)
            {
                foreach (ModelMesh mesh in hairModel.Meshes)
                {
                    if (mesh.Name.Equals(TransparentStr))
                        continue;
                    ModelUtils.DrawNoParams(mesh, graphicsDevice);
                }
            }

            // Equiped Item e.g machete, backpack.
            if (_equipedItem != null && _equipedItem.EquipedModel != null)
                _equipedItem.EquipedModel.DrawNoParams(graphicsDevice);

            // Eyes
            ModelUtils.DrawNoParams(ModelManager.Eyes, graphicsDevice);

            // Face
            ApplyFaceMorphWeights(_zOnlyEffect);
            // The face needs its own head pass so the morph weights set just before are used in
            // the depth pass.
            _zOnlyEffect.ZOnlyHeadPass.Apply();
            DrawFaceModel(graphicsDevice);
        }

        /// <summary>
        /// Returns true when fog of war is off, when the character's tile is visible, or when
        /// FogOfWar.DebugFogOfWarEnabled is false.
        /// </summary>
        public bool WantDraw(bool fogOfWarEnabled)
        {
            TerrainCoord coord = Tile;
            return (!fogOfWarEnabled || Terrain.Instance.FogOfWar.IsTileVisible(coord.X, coord.Y) || !FogOfWar.DebugFogOfWarEnabled);
        }

        /// <summary>
        /// Records only the target and duration; Fade itself is not changed here.
        /// </summary>
        public void StartFade(float target, float time)
        {
            FadeTarget = target;
            FadeTime = time;
        }

        /// <summary>
        /// Jumps straight to the given fade and sets the duration to zero, so IsFadeComplete
        /// returns true at once.
        /// </summary>
        public void SetFade(float fade)
        {
            Fade = FadeTarget = fade;
            FadeTime = 0f;
        }

        /// <summary>
        /// Compares the floats exactly, so it is true only once Fade holds exactly the target
        /// value.
        /// </summary>
        public bool IsFadeComplete()
        {
            return (Fade == FadeTarget);
        }

        public float GetFade()
        {
            return Fade;
        }

        public float GetFadeTarget()
        {
            return FadeTarget;
        }

        public float GetFadeTime()
        {
            return FadeTime;
        }

        public override bool HasTransparentStuff()
        {
            return true;
        }

        /// <summary>
        /// True for the character itself, its own followers, its squad leader, and the leader's
        /// other followers; null Followers or SquadLeader just fail their test.
        /// </summary>
        public bool IsInSameSquad(Character other)
        {
            if (this != other)
            {
                if ((Followers == null || !Followers.Contains(other)) &&
                    (SquadLeader == null || SquadLeader != other) &&
                    (SquadLeader == null || SquadLeader.Followers == null || !SquadLeader.Followers.Contains(other)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tints the lighting by the colour's RGB and turns its alpha into Fade, draws the
        /// transparent passes, then restores Fade and the caller's draw parameters.
        /// </summary>
        public override void DrawAsTransparent(ref DrawParams drawParams, Vector4 col)
        {
            PreDraw();

            var oldDrawParams = drawParams;
            float oldFade = Fade;
            Vector3 colV = new Vector3(col.X, col.Y, col.Z);
            // The ambient, back, diffuse and fill colours are each scaled component by component
            // by the tint.
            drawParams.AmbientCol = drawParams.AmbientCol * colV;
            drawParams.BackCol = drawParams.BackCol * colV;
            drawParams.DiffuseCol = drawParams.DiffuseCol * colV;
            drawParams.FillCol = drawParams.FillCol * colV;
            // The large offset gives this tinted draw its own pass id.
            drawParams.PassId += 10000;
            TerrainRenderer.SkinnedModelEffect.SetGlobalParams(ref drawParams);
            // Alpha maps inversely to fade: for example, col.W of 0.25 gives Fade 0.75, and an
            // opaque colour gives Fade 0.
            Fade = 1f - col.W;
            DrawTransparentStuff(ref drawParams);
            Fade = oldFade;
            drawParams = oldDrawParams;
        }

        public override void DrawTransparentStuff(ref DrawParams drawParams)
        {
            GraphicsDevice graphicsDevice = drawParams.GraphicsDevice;

            // A faded character first writes depth only, so the blended main pass that follows
            // draws only its nearest surfaces and its hidden inner parts do not show through.
            if (Fade > 0f)
            {
                graphicsDevice.DepthStencilState = DepthStencilState.Default;
                graphicsDevice.BlendState = MyStateObjects.ZOnlyBlendState;
                DrawZOnlyPass(graphicsDevice, drawParams.Cam);
                graphicsDevice.BlendState = MyStateObjects.NonPremultipliedNoAlpha;
                DrawMainPass(ref drawParams, Pip.DrawUsage.Main);
            }

            // The hazmat hood's see-through mesh, skipped by the other passes, is drawn here on
            // its own.
            if (_appearance.HairType == HairModelType.Male_Hazmat)
            {
                graphicsDevice.DepthStencilState = DepthStencilState.Default;
                graphicsDevice.BlendState = MyStateObjects.NonPremultipliedNoAlpha;
                Matrix[] skinTransforms = _animationPlayer.GetSkinTransforms(); // Get animation data
                Texture2D bodyTex, zombieBlendTex, transparencyNoise;
                float zombieBlend;
                float matAlpha = 0.75f;
                // Mixes the material alpha with the fade: Fade 0 gives 0.25 + 0 = 0.25 and Fade 1
                // gives 0.25 + 0.75 = 1.
                float alpha = (1f - matAlpha) + (Fade * matAlpha);
                SkinnedModelEffect effect = TerrainRenderer.SkinnedModelEffect;
                Matrix worldViewProj = _modelWorld * drawParams.Cam.ViewProj;
                effect.SetParams(ref _modelWorld, ref worldViewProj, skinTransforms, alpha);
                effect.LightSpecularColour.SetValue(HazmatSpecularCol);
                ModelManager.GetHairTexture(_appearance, out bodyTex, out zombieBlendTex, out zombieBlend, out transparencyNoise);
                Model hairModel = ModelManager.GetHairModel(_appearance);
                if (hairModel != null)
                {
                    // Draws only the transparent mesh, using the fourth texture from
                    // GetHairTexture, and clears the specular colour once the loop ends.
                    foreach (ModelMesh mesh in hairModel.Meshes)
                    {
                        if (!mesh.Name.Equals(TransparentStr))
                            continue;

                        effect.Texture0.SetValue(transparencyNoise);
                        effect.Apply(ref drawParams, alpha);
                        ModelUtils.DrawNoParams(mesh, graphicsDevice);
                    }
                }
                effect.LightSpecularColour.SetValue(Vector3.Zero);
            }

            // The HUD extras appear only in the main view, never in Pip or icon renders.
            if (drawParams.ViewType == ViewType.Main)
            {
                // The follower HUD shows while the focus arrow timer runs or while the game is
                // paused, and only for members of the controlled character's squad.
                if (Hud.Instance.FocusedCharacterArrowTimeout > 0f || Session.Instance.PlaySpeed == PlaySpeed.Paused)
                {
                    if (IsInSameSquad(Session.Instance.ControlledCharacter))
                    {
                        Hud.Instance.DrawFollowerHud(ref drawParams, this);
                    }
                }

                // The overhead action icon needs a community that is the player's own, or a
                // character that can follow the player, plus a current goal and presence on the
                // terrain.
                if (this.Community != null)
                {
                    if (this.Community.CommunityType == CommunityType.Player || this.CanFollowPlayer)
                    {
                        if (this.Goal != null && InTerrain)
                        {
                            Hud.Instance.DrawOverheadActionIcon(this, drawParams.Cam);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The face-icon pool hands out a slot for this character's Id; -1 means no slot was given,
        /// and nothing is drawn.
        /// </summary>
        public void DrawForIcon(GraphicsDevice graphicsDevice)
        {
            _iconIndex = FaceIconPool.AddRenderTarget(Id);
            if (_iconIndex == -1)
                return;
            RenderTarget2D rt = FaceIconPool.GetRenderTarget(_iconIndex, Id);
            Pip.DrawCommon(graphicsDevice, Pip.DrawUsage.FaceIcon, null, this);
            // The Pip render is copied into the pooled target with a bilinear full-screen quad at
            // full fade, and the back buffer is then bound again.
            graphicsDevice.SetRenderTarget(rt);   // Copy to icon
            _copyEffect.Tex.SetValue(Pip.PipRenderTarget);
            _copyEffect.Fade.SetValue(1f);
            _copyEffect.BilinearCopy.Apply();
            GraphicsUtil.DrawFullscreenQuad(graphicsDevice);
            graphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Same steps as DrawForIcon, but with the full-body usage and the full-icon pool.
        /// </summary>
        public void DrawForFullIcon(GraphicsDevice graphicsDevice)
        {
            _fullIconIndex = FullIconPool.AddRenderTarget(Id);
            if (_fullIconIndex == -1)
                return;
            RenderTarget2D rt = FullIconPool.GetRenderTarget(_fullIconIndex, Id);
            Pip.DrawCommon(graphicsDevice, Pip.DrawUsage.FullBodyIcon, null, this);
            graphicsDevice.SetRenderTarget(rt);   // Copy to icon
            _copyEffect.Tex.SetValue(Pip.PipRenderTarget);
            _copyEffect.Fade.SetValue(1f);
            _copyEffect.BilinearCopy.Apply();
            GraphicsUtil.DrawFullscreenQuad(graphicsDevice);
            graphicsDevice.SetRenderTarget(null);
        }

        public void DrawForScreenshot(GraphicsDevice graphicsDevice)
        {
            Pip.DrawCommon(graphicsDevice, Pip.DrawUsage.Screenshot, null, this);

            graphicsDevice.SetRenderTarget(null);
            // The PNG is named after the character's display name and written at a path relative
            // to the process's working directory, at the full Pip render target size.
            using (Stream stream = File.OpenWrite(GetDisplayNameString() + ".png"))
                Pip.PipRenderTarget.SaveAsPng(stream, Pip.PipRenderTarget.Width, Pip.PipRenderTarget.Height);
        }
    }
}
