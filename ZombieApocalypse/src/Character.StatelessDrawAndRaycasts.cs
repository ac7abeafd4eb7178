/*
 * Draws a character on its own, away from the world, for picture-in-picture views, full-body icons
 * and portrait screenshots, and also holds its debug drawing, name picking and ray tests.
 * DrawStateless overwrites the character's transform, eye and head pose, face morphs, equipped
 * item and bone pose, and picks an animation frame, camera and lighting for the usage. It then
 * draws an optional background quad, fills DrawParams and hands off to DrawForShadowMap or
 * DrawMainPass, and afterwards writes most of that state back. Raycast filters hits by flag bits
 * and uses RaycastAgainstHitBoxes for per-bone tests and IsFriendlyFire to ignore protected shots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using CoreLib;

namespace ZombieApocalypse {
	public partial class Character : BasicModelObject {
		#region StatelessRender
		/// <summary>
		/// drawParams is assigned on every path. When forShadowMap is true the character is drawn
		/// from sunCam with the shadow effect; otherwise the main pass runs with the filled
		/// drawParams. Callers can run this between live updates because the bone pose and the
		/// listed attributes are copied aside first and copied back last.
		/// </summary>
		public void DrawStateless(GraphicsDevice graphicsDevice, Texture2D bgTex, out DrawParams drawParams,
			Pip.DrawUsage usage, bool forShadowMap) {
			// Only used to choose the Fade value below; FullBodyIcon and Screenshot count as
			// screenshots, Pip and Interior do not.
			bool doingScreenshot = (usage == Pip.DrawUsage.FullBodyIcon || usage == Pip.DrawUsage.Screenshot);

			// backup all character attributes we'll be changing for the PiP
			float oldFade = Fade;
			// World is reset to identity below, so cameras and focus points can be built around
			// the origin; the live transforms must come back afterwards or the character would
			// jump.
			Matrix oldWorld = _world, oldModelWorld = _modelWorld;
			float oldEyeRotVert = _animationPlayer.EyeRotVert, oldEyeRotHoriz = _animationPlayer.EyeRotHoriz;
			Vector3 oldHeadAngles = _animationPlayer.HeadAngles;
			// Face morph slots 4 to 9, the slot 5 to 9 amounts and the equipped item are saved and
			// written back at the end. Any other per-character state changed below is not restored
			// by this method.
			for (int i = 5; i <= 9; i++) { oldFaceMorphAmounts[i] = Appearance.FaceMorphs[i].Amount; }
			for (int i = 4; i <= 9; i++) { oldFaceMorphs[i] = Appearance.FaceMorphs[i]; }
			// Screenshot branches clear this or put in a fresh weapon, so the real item is kept to
			// be put back.
			var oldEquipedItem = _equipedItem;
			
			// modify the character
			Fade = doingScreenshot ? 0.001f : 0f;
			_world = Matrix.Identity;
			// With identity world this is just FBXToModelSpaceTransform.
			_modelWorld = FBXToModelSpaceTransform * _world;
			_animationPlayer.EyeRotVert = _statelessEyeRotVert;
			_animationPlayer.EyeRotHoriz = 0f;
			_animationPlayer.HeadAngles = _statelessHeadAngles;
			// Clears the live amounts of slots 5 to 9 so the character's current morph values
			// don't show; screenshot branches may then set new morphs in slots 5 and 6.
			for (int i = 5; i <= 9; i++) { Appearance.FaceMorphs[i].Amount = 0f; }

			// choose camera, animation and set the camera to look at focus point
			Animation anim = (usage == Pip.DrawUsage.FullBodyIcon ? 
				Animation.Pose_Shotgun : Animation.Idle1);
			// Frame offset passed to SetToAnimFrame; only one screenshot branch sets it (to 11).
			int animTimeOffset = 0;
			AnimationVariation variation = AnimationVariation.Default;
			// Default framing is a close shot: focus at scaled eye height, camera 0.45 away.
			Vector3 focusPoint = new Vector3(0f, StandardMaleEyeHeight * Appearance.Scale, 0f);
			float distFromFocusPoint = 0.45f;
			// Orthographic view 1.9 × scale in both directions aimed at half the scaled height, so
			// the whole body fits; at scale 1.1 the view is 2.09 units square.
			if (usage == Pip.DrawUsage.FullBodyIcon) {
				const float DistFromFocusPoint = 1.9f;
				FullBodyCam.SetOrtho(DistFromFocusPoint * Appearance.Scale, DistFromFocusPoint * Appearance.Scale,
					0.1f, 10f);
				focusPoint = new Vector3(0f, StandardMaleHeight * Appearance.Scale * 0.5f, 0f);
			}
			// The item is cleared first, so characters that match no branch are shown idle and
			// unarmed. The chain is tested in order and the first matching ID wins; the zombie
			// fallback is only reached when no ID matches.
			if (usage == Pip.DrawUsage.Screenshot) {
				anim = Animation.Idle1;
				variation = AnimationVariation.Default;
				_equipedItem = null;

				if (_uniqueID == UNIQUEID_JoeWheeler) {
					anim = Animation.AdjustTie;
					_equipedItem = new Pistol();
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsAngry, JoeWheelerScreenshotEyebrows);
					Appearance.FaceMorphs[5] = new FaceMorph(FaceMorphType.MouthSmile, JoeWheelerScreenshotMouth);
					_animationPlayer.HeadAngles = new Vector3(JoeWheelerScreenshotHeadAngle, 0f, 0f);
					_animationPlayer.EyeRotVert = JoeWheelerScreenshotEyeRot;
				}
				else if (_uniqueID == UNIQUEID_AliceIvers) {
					Appearance.FaceMorphs[4] = new FaceMorph(FaceMorphType.Flat, 0f);
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsAngry, Character.MinBlinkTime);
					_animationPlayer.EyeRotVert = -0.05f;

					anim = Animation.Pose_Pistol;
					_equipedItem = new Pistol();
				}
				else if (_uniqueID == UNIQUEID_IshamSeely) {
					anim = Animation.Pose_Shotgun2;
					_equipedItem = new Shotgun();
				}
				else if (_uniqueID == "UNIQUEID_ChrisKane".JenkinsHash()) {
					Appearance.FaceMorphs[5] = new FaceMorph(FaceMorphType.MouthSmile, 0.5f);
					anim = Animation.Pose_Shotgun2;
					_equipedItem = new Shotgun();
				}
				else if (_uniqueID == "UNIQUEID_WyattIngalls".JenkinsHash()) {
					anim = Animation.Pose_ArmsFolded;
				}
				else if (_uniqueID == UNIQUEID_FelipeEspinosa) {
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsAngry, 0.75f);
					Appearance.FaceMorphs[5] = new FaceMorph(FaceMorphType.MouthSmile, 0.5f);
					anim = Animation.Pose_SniperRifle;
					_equipedItem = new SniperRifle();
				}
				else if (_uniqueID == "UNIQUEID_MikeDoolin".JenkinsHash()) {
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsAngry, 1f);
					Appearance.FaceMorphs[5] = new FaceMorph(FaceMorphType.MouthSneer, 0.5f);
					anim = Animation.Pose_ArmsFolded;
				}
				else if (_uniqueID == "UNIQUEID_RachaelScull".JenkinsHash()) {
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsAngry, 0.5f);
					anim = Animation.Pose_AssaultRifle;
					_equipedItem = new AssaultRifle();
				}
				else if (_uniqueID == "UNIQUEID_BudAnderson".JenkinsHash()) {
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsAngry, 1f);
					anim = Animation.WalkForward;
					// Unlike the pose animations, this walk cycle is sampled 11 frames in rather
					// than at its start.
					animTimeOffset = 11;
				}
				else if (_uniqueID == "UNIQUEID_IdaMarchbanks".JenkinsHash()) {
					anim = Animation.Pose_SniperRifle;
					_equipedItem = new SniperRifle();
				}
				else if (_uniqueID == UNIQUEID_ConnieReed) {
					anim = Animation.Pose_Shotgun;
					_equipedItem = new Shotgun();
				}
				else if (_uniqueID == "UNIQUEID_TobyReed".JenkinsHash()) {
					anim = Animation.Pose_Pistol;
					_equipedItem = new Pistol();
				}
				else if (_uniqueID == UNIQUEID_JuanitaBaca) {
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsSurprised, Character.MinBlinkTime);
					Appearance.FaceMorphs[5] = new FaceMorph(FaceMorphType.MouthSad, Character.MinBlinkTime);
					anim = Animation.Aim;
					variation = AnimationVariation.Pistol;
					_equipedItem = new Pistol();
				}
				else if (_uniqueID == "UNIQUEID_JaneLeroy".JenkinsHash()) {
					anim = Animation.Pose_Shotgun;
					_equipedItem = new Shotgun();
				}
				else if (_uniqueID == "UNIQUEID_DorcasLongabaugh".JenkinsHash()) {
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsAngry, 1f);
					anim = Animation.Pose_ArmsFolded;
				}
				else if (_uniqueID == "UNIQUEID_JosephineJackson".JenkinsHash()) {
					anim = Animation.Pose_Pistol;
					_equipedItem = new Pistol();
				}
				else if (_uniqueID == "UNIQUEID_FelipeHutchinson".JenkinsHash()) {
					anim = Animation.Pose_Shotgun;
					_equipedItem = new Shotgun();
				}
				else if (_uniqueID == "UNIQUEID_CamilaAird".JenkinsHash()) {
					anim = Animation.Pose_AssaultRifle;
					_equipedItem = new AssaultRifle();
				}
				else if (_uniqueID == "UNIQUEID_JohnnyCasey".JenkinsHash()) {
					anim = Animation.Pose_Shotgun2;
					_equipedItem = new Shotgun();
				}
				else if (_uniqueID == "UNIQUEID_AmeliaMurphy".JenkinsHash()) {
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsAngry, 1f);
					anim = Animation.Pose_ArmsFolded;
				}
				else if (_uniqueID == "UNIQUEID_JackVermillion".JenkinsHash()) {
					anim = Animation.Pose_Shotgun2;
					_equipedItem = new Shotgun();
				}
				else if (_uniqueID == "UNIQUEID_MaudGilbert".JenkinsHash()) {
					anim = Animation.Pose_SniperRifle;
					_equipedItem = new SniperRifle();
				}
				else if (_uniqueID == "UNIQUEID_SarahSlaughter".JenkinsHash()) {
					Appearance.FaceMorphs[5] = new FaceMorph(FaceMorphType.MouthSmile, 0.75f);
					anim = Animation.Pose_Shotgun2;
					_equipedItem = new Shotgun();
				}
				else if (_uniqueID == "UNIQUEID_ClayParker".JenkinsHash()) {
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsAngry, Character.MinBlinkTime);
					Appearance.FaceMorphs[5] = new FaceMorph(FaceMorphType.MouthSmile, Character.MinBlinkTime);
					anim = Animation.Pose_ArmsFolded;
				}
				else if (_uniqueID == "UNIQUEID_CharlieCashman".JenkinsHash()) {
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsAngry, 0.5f);
					anim = Animation.Pose_AssaultRifle;
					_equipedItem = new AssaultRifle();
				}
				else if (_uniqueID == "UNIQUEID_EmArcine".JenkinsHash()) {
					_equipedItem = new RPG();
					anim = Animation.Aim;
					variation = AnimationVariation.RPG;
				}
				else if (_uniqueID == "UNIQUEID_KateBarlow".JenkinsHash()) {
					anim = Animation.Pose_ArmsFolded;
				}
				else if (_uniqueID == "UNIQUEID_CorneliusChacon".JenkinsHash()) {
					_equipedItem = new AssaultRifle();
					anim = Animation.Pose_AssaultRifle;
				}
				else if (_uniqueID == "UNIQUEID_ElfegoArcine".JenkinsHash()) {
					anim = Animation.Pose_Shotgun;
					_equipedItem = new Shotgun();
				}
				else if (_uniqueID == "UNIQUEID_TomCatt".JenkinsHash()) {
					anim = Animation.Aim;
					variation = AnimationVariation.Pistol;
					_equipedItem = new Pistol();
				}
				else if (_uniqueID == "UNIQUEID_ButchBillington".JenkinsHash()) {
					anim = Animation.Pose_Pistol;
					_equipedItem = new Pistol();
				}
				else if (Zombie) {
					// snarling zombie
					variation = AnimationVariation.Zombie;
					// Zombies keep Idle1 but take the zombie variation, with snarl morphs at full
					// strength.
					Appearance.FaceMorphs[6] = new FaceMorph(FaceMorphType.EyebrowsSnarl, 1f);
					Appearance.FaceMorphs[5] = new FaceMorph(FaceMorphType.MouthSnarl, 1f);
				}

				// Set after the chain, so every screenshot uses the same camera height and
				// distance whatever branch ran.
				focusPoint = new Vector3(0f, Character.ScreenshotCamTargetHeight * Appearance.Scale, 0f);
				distFromFocusPoint = Character.ScreenshotCamTargetDist;
			}
			Matrix bgWorld;
			bgWorld = Matrix.Identity;
			// Only the Interior usage of a sleeping character takes this path. The focus point is
			// shifted sideways and the background quad is moved by SleepBgOffset to match.
			if(usage == Pip.DrawUsage.Interior && Sleeping) {
				anim = Animation.Sleep;
				focusPoint = new Vector3(SleepCamTargetOffsetX,
					SleepCamTargetHeight * Appearance.Scale, 0f);
				distFromFocusPoint = SleepCamTargetDist;

				bgWorld = Matrix.CreateTranslation(SleepBgOffset);
			}
			// The live bone pose is saved before SetToAnimFrame overwrites it; it is copied back
			// at the end and the world and skin transforms are rebuilt from it.
			_animationPlayer.GetBoneTransforms().CopyTo(_tempBoneTransforms, 0);
			_animationPlayer.SetToAnimFrame(this, AnimationManager.Get(anim, variation), animTimeOffset);
			// Refreshes cached effect values after the morph changes above; this call is not
			// undone at the end.
			CacheAppearanceEffectParams();
			Camera cam = _statelessCam;
			// Screenshots use an off-centre frustum whose vertical bounds at the 0.1 near plane
			// are -0.1·tan12.5° ≈ -0.02217 and 0.1·tan7.5° ≈ 0.01317. One bound is moved to their
			// midpoint (≈ -0.00450), so BottomHalf renders -0.02217..-0.00450 and the other half
			// renders -0.00450..0.01317. Each half spans 0.01767, and the width is that span times
			// the render target aspect, centred on zero.
			if(usage == Pip.DrawUsage.Screenshot) {
				var nearClip = 0.1f;
				var camFOVUp = MathHelper.ToRadians(12.5f);
				var camFOVDown = MathHelper.ToRadians(7.5f);
				var offCentreClipFromScreenCentre = -nearClip*(float)Math.Tan(camFOVUp);
				var offCentreClipFromScreenCentreOther = nearClip*(float)Math.Tan(camFOVDown);
				if(PortraitGallery.BottomHalf) {
					offCentreClipFromScreenCentreOther = MathHelper.Lerp(offCentreClipFromScreenCentre,
						offCentreClipFromScreenCentreOther, 0.5f);
				} else {
					offCentreClipFromScreenCentre = MathHelper.Lerp(offCentreClipFromScreenCentre,
						offCentreClipFromScreenCentreOther, 0.5f);
				}
				var aspect = (float)Pip._pipRenderTarget.Width/Pip._pipRenderTarget.Height;
				var newWidth = (offCentreClipFromScreenCentreOther - offCentreClipFromScreenCentre)*aspect;
				cam = new OffCentrePerspectiveCamera(-newWidth*0.5f, newWidth*0.5f,
					offCentreClipFromScreenCentre, offCentreClipFromScreenCentreOther, nearClip, 5f);
			}
			if(usage == Pip.DrawUsage.FullBodyIcon) {
				cam = FullBodyCam;
			}
			// The camera sits distFromFocusPoint along Forward from the focus point and looks back
			// at it.
			cam.LookAt(
				focusPoint + Forward * distFromFocusPoint,
				focusPoint,
				Vector3.Up);
			Camera sunCam = _statelessSunCam;
			// Chiaroscuro portraits place the sun at a fixed offset from the focus point; every
			// other case puts it at Forward plus _statelessSunOffset.
			if(usage == Pip.DrawUsage.Screenshot && Portrait.Chiaroscuro) {
				sunCam.LookAt(
					focusPoint + GameOfThronesSunOffset,
					focusPoint,
					Vector3.Up);
			} else {
				sunCam.LookAt(
					focusPoint + Forward + _statelessSunOffset,
					focusPoint,
					Vector3.Up);
			}

			// White texture at 1024 is the default shadow map; only shadowed portraits sample the
			// session's real sun shadow map, with its true width as the resolution.
			var sunShadowMap = Widget.White;
			int sunShadowMapRes = 1024;
			if(usage == Pip.DrawUsage.Screenshot && Portrait.Shadow) {
				sunShadowMap = Session.SunShadowMap;
				sunShadowMapRes = sunShadowMap.Width;
			}

			// set graphics state
			graphicsDevice.BlendState = BlendState.Opaque;
			graphicsDevice.DepthStencilState = DepthStencilState.Default;

			// draw background
			if(bgTex != null) {
				// A two-triangle strip with bgWorld applied, so the sleep case can move it while
				// other cases leave it at identity.
				DynamicGeometry.Effect.WorldViewProj.SetValue(bgWorld * cam.ViewProj);
				DynamicGeometry.Effect.Tex.SetValue(bgTex);
				DynamicGeometry.Effect.Pass.Apply();
				graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, BgVertices,
					0, 2);
			}

			// set draw params
			drawParams = new DrawParams();
			drawParams.ViewType = ViewType.Pip;
			drawParams.SetPassId();
			drawParams.GraphicsDevice = graphicsDevice;
			drawParams.Cam = cam;
			drawParams.SunCam = sunCam;
			// Chiaroscuro portraits have no ambient or back light, only a warm key and a blue
			// fill, both scaled by 1.25. Otherwise daylight colours are used with a fill lit at
			// right angles to the sun and horizontal, from the cross product with Up.
			if(usage == Pip.DrawUsage.Screenshot && Portrait.Chiaroscuro) {
				drawParams.AmbientCol = Vector3.Zero;
				drawParams.DiffuseCol = new Color(222, 209, 179).ToVector3() * 1.25f;
				drawParams.FillCol = new Color(0, 121, 179).ToVector3() * 1.25f;
				drawParams.FillLightDir = Vector3.Normalize(-GameOfThronesFillOffset);
				drawParams.BackCol = Vector3.Zero;
				// Back light points opposite the camera's forward, from the camera side toward the
				// character.
				drawParams.BackLightDir = -cam.Forward;
			} else {
				drawParams.AmbientCol = Sun.DayLight.Ambient.ToVector3();
				drawParams.DiffuseCol = Sun.DayLight.Diffuse.ToVector3();
				drawParams.FillCol = Sun.DayLight.Fill.ToVector3();
				drawParams.FillLightDir = Vector3.Normalize(Vector3.Cross(sunCam.Forward, Vector3.Up));
				drawParams.BackCol = Sun.DayLight.Back.ToVector3();
				drawParams.BackLightDir = -cam.Forward;
			}
			drawParams.SunShadowMap = sunShadowMap;
			// Packed as resolution, variance clamp, light bleed rescale and 1.
			drawParams.SunShadowMapParams = new Vector4(sunShadowMapRes,
				Sun.ShadowMapVarianceClampOnCharacters,
				Sun.ShadowMapLightBleedRescale,
				1f);
			// Global effect values must be set before either draw below reads them.
			TerrainRenderer.SkinnedModelEffect.SetGlobalParams(ref drawParams);

			// draw character
			if(forShadowMap) {
				DrawForShadowMap(graphicsDevice, sunCam);
			} else {
				DrawMainPass(ref drawParams, usage);
			}

			// restore character
			for(int i = 4; i <= 9; i++) { Appearance.FaceMorphs[i] = oldFaceMorphs[i]; }
			for(int i = 5; i <= 9; i++) { Appearance.FaceMorphs[i].Amount = oldFaceMorphAmounts[i]; }
			_equipedItem = oldEquipedItem;
			_animationPlayer.EyeRotVert = oldEyeRotVert;
			_animationPlayer.EyeRotHoriz = oldEyeRotHoriz;
			_animationPlayer.HeadAngles = oldHeadAngles;

			_modelWorld = oldModelWorld;
			_world = oldWorld;
			Fade = oldFade;
			// Putting back the saved bones alone is not enough; world and skin transforms are
			// derived from them and must be recomputed for the live draw.
			_tempBoneTransforms.CopyTo(_animationPlayer.GetBoneTransforms(), 0);
			_animationPlayer.UpdateWorldTransforms();
			_animationPlayer.UpdateSkinTransforms();
		}

		/// <summary>
		/// Bones and WorldViewProj are set once for all parts; body, hands, hair, equipped item and
		/// eyes use ShadowMapPass. The head is drawn last with HeadShadowMapPass, after the face
		/// morph weights are loaded so its shadow follows the morphed face. Hands, hair and the
		/// item model are drawn only when present; body and eyes are not checked.
		/// </summary>
		public override void DrawForShadowMap(GraphicsDevice graphicsDevice, Camera camera) {
			// shadow pass

			// cache and set up model world transform for skinning
			Matrix[] skinTransforms = _animationPlayer.GetSkinTransforms();
			_shadowEffect.Bones.SetValue(skinTransforms);
			
			_shadowEffect.WorldViewProj.SetValue(_modelWorld * camera.ViewProj);
			
			// body
			_shadowEffect.ShadowMapPass.Apply();
			ModelUtils.DrawNoParams(ModelManager.BodyModels[(int)Appearance.BodyType].Model, graphicsDevice);

			// hands
			Model hands = ModelManager.BodyModels[(int)Appearance.BodyType].Hands.Model;
			if(hands != null) { ModelUtils.DrawNoParams(hands, graphicsDevice); }

			// hair
			Model hair = ModelManager.HairModels[(int)Appearance.HairType].Model;
			if(hair != null) { ModelUtils.DrawNoParams(hair, graphicsDevice); }

			// equiped item
			if(_equipedItem != null && _equipedItem.EquipedModel != null) {
				_equipedItem.EquipedModel.DrawNoParams(graphicsDevice);
			}

			// eyes
			ModelUtils.DrawNoParams(ModelManager.Eyes, graphicsDevice);
			
			// head
			Vector4 weightsA;
			Vector3 weightsB, weightsC;
			GetFaceMorphWeightParams(out weightsA, out weightsB, out weightsC);
			_shadowEffect.FacialFeaturesWeights.SetValue(weightsA);
			_shadowEffect.ExpressionsWeights.SetValue(weightsB);
			_shadowEffect.SpeakingAndBlinkingWeights.SetValue(weightsC);
			
			_shadowEffect.HeadShadowMapPass.Apply();
			DrawFaceModel(graphicsDevice);
		}
		#endregion

		#region debug
		/// <summary>
		/// n is shared across all characters in a debug frame and counts routes drawn; the first
		/// five get red, blue, green, cyan and yellow, and later ones keep the red default.
		/// </summary>
		public void DebugDraw(GraphicsDevice graphicsDevice,
			Camera camera, ref int n) {
			if(DrawSkeletons) {
				DrawSkeleton(graphicsDevice, camera);
			}
			if(DrawHitBoxes) {
				DebugDrawHitBoxes(graphicsDevice, camera);
			}
			if(DebugDisplayGoals && _route.Count > 0) {
				Color col = Color.Red;
				switch(n++) {
					case 0: col = Color.Red; break;
					case 1: col = Color.Blue; break;
					case 2: col = Color.Green; break;
					case 3: col = Color.Cyan; break;
					case 4: col = Color.Yellow; break;
				}
				DebugGraphics.StartDrawLines(graphicsDevice, camera.ViewProj, DepthStencilState.DepthRead);
				Terrain terrain = Terrain.Instance;
				// Each route line starts at the character and joins tile centres in order, all
				// lifted 0.2 so they sit above the ground.
				Vector3 prevPos = _position + new Vector3(0, 0.2f, 0);
				for(int i = 0; i < _route.Count; ++i) {
					Vector3 pos = terrain.GetTileCentrePos(_route[i]) +
						new Vector3(0, 0.2f, 0);
					DebugGraphics.DrawLine(graphicsDevice, prevPos, pos, col);
					prevPos = pos;
				}
				DebugGraphics.EndDrawLines(graphicsDevice);
			}
		}

		/// <summary>
		/// Labels stack 16 pixels apart below the character's screen position: the first one found
		/// is anchored there and any later one moves down.
		/// </summary>
		public void DebugDrawText(GraphicsDevice graphicsDevice,
			Camera camera, SpriteBatch spriteBatch) {
			bool first = true;
			var screenPos = Vector2.Zero;
			if(_animation != Animation.None && _animationPlayer.Anim != null
				&& _animationPlayer.Anim.PlaceHolder) {
				screenPos = first ? camera.GetScreenPos(_position) : screenPos + new Vector2(0f, 16f);
				first = false;
				GameStringUtil.DrawString(spriteBatch, GameImpl.Instance.Miramonte,
					_animationPlayer.Anim.Name, float.MaxValue,
					screenPos, Color.White, GameStringUtil.Justify.Left, 1f);
			}
			if(DebugDisplayGoals && _goal != null) {
				screenPos = first ? camera.GetScreenPos(_position) : screenPos + new Vector2(0f, 16f);
				first = false;
				// The shared goal buffer is emptied by setting Length to 0 before the goal writes
				// into it.
				GoalString.Length = 0;
				_goal.BuildDebugString(GoalString);
				GameStringUtil.DrawString(spriteBatch, GameImpl.Instance.Miramonte,
					GoalString, float.MaxValue,
					screenPos, Color.White, GameStringUtil.Justify.Left, 1f);
			}
		}

		/// <summary>
		/// The picture-in-picture focus character is drawn too, but set to null if already visible
		/// so it isn't drawn twice. Geometry for every character is drawn before any text, and all
		/// text goes through one SpriteBatch Begin/End pair.
		/// </summary>
		public static void DebugDraw(GraphicsDevice graphicsDevice,
			Camera camera, List<Character> visibleCharacters) {
			Character debugHud = Session.Instance.Hud.Pip.FocusObject as Character;
			if(debugHud != null && visibleCharacters.Contains(debugHud)) {
				debugHud = null;
			}

			int n = 0;
			foreach(var ch in visibleCharacters) {
				ch.DebugDraw(graphicsDevice, camera, ref n);
			}
			if(debugHud != null) {
				debugHud.DebugDraw(graphicsDevice, camera, ref n);
			}

			SpriteBatch spriteBatch = GameImpl.Instance.SpriteBatch;
			spriteBatch.Begin();
			foreach(var ch in visibleCharacters) {
				ch.DebugDrawText(graphicsDevice, camera, spriteBatch);
			}
			if(debugHud != null) {
				debugHud.DebugDrawText(graphicsDevice, camera, spriteBatch);
			}
			spriteBatch.End();
		}
		#endregion

		#region collisions
		public void SetRandomName() {
			// Gender 0 picks from MaleNames and every other value from FemaleNames; the same list
			// gives the random index bound. Only hashes of the names are stored.
			FirstNameHash = StringUtil.JenkinsHash(((int)Appearance.Gender == 0 ? MaleNames : FemaleNames)
				[MathUtil.Rand.Next(((int)Appearance.Gender == 0 ? MaleNames : FemaleNames).Length)]);
			SurnameHash = StringUtil.JenkinsHash(Surnames[MathUtil.Rand.Next(Surnames.Length)]);
		}

		#region raycasts
		/// <summary>
		/// Bone transforms are brought up to date, the ray is moved into model space by inverting
		/// _modelWorld, and each hit box is tested as an oriented box in its bone's transform. The
		/// nearest distance is kept. bone and hitPosInBoneSpace are written only on a hit; on a
		/// miss both are left as passed and null is returned.
		/// </summary>
		public float? RaycastAgainstHitBoxes(Ray ray, ref Bone bone, ref Vector3 hitPosInBoneSpace) {
			CalcBoneTransformsInUpdate();
			Matrix[] boneTransforms = _animationPlayer.GetWorldTransforms();
			Ray boneSpaceRay = MathUtil.InverseTransform(ray, ref _modelWorld);
			float minDist = float.MaxValue;
			for(int i = 0; i < _hitBoxes.Length; i++) {
				float? dist = MathUtil.IntersectsOBB(boneSpaceRay,
					ref boneTransforms[(int)_hitBoxes[i].Bone],
					_hitBoxes[i].Box);
				if(dist != null && dist.Value < minDist) {
					minDist = dist.Value;
					bone = _hitBoxes[i].Bone;
				}
			}
			// float.MaxValue is the no-hit marker. The distance is applied to the original ray,
			// and the point is then carried into the hit bone's space through the inverse of bone
			// × model world.
			if(minDist != float.MaxValue) {
				Vector3 ourSpaceHitPos = ray.Position + ray.Direction*minDist;
				Matrix boneTransform = boneTransforms[(int)bone]*_modelWorld;
				hitPosInBoneSpace = MathUtil.InverseTransform(ourSpaceHitPos,
					ref boneTransform);
				return minDist;
			} else {
				return null;
			}
		}

		/// <summary>
		/// Only alive, non-zombie characters with a known source can be protected. True means the
		/// shot is ignored: shared non-null community, follower and player-community pairings, a
		/// non-enemy shooter aiming at someone else, or a surrender pose against the player
		/// community.
		/// </summary>
		public bool IsFriendlyFire(Character source, TileObject target) {
			if(AliveAndNotZombie && source != null) {
				if(Community != null && Community == source.Community) { return true; }
				if(CanFollowPlayer && source.Community ==
					Session.Instance.CommunityManager.PlayerCommunity) { return true; }
				if(source.CanFollowPlayer && Community ==
					Session.Instance.CommunityManager.PlayerCommunity) { return true; }
				// NPC prevented from killing boxing partner (focus is player)
				bool boxingFriendlyNPCvsPlayerPunch =
					source == SparringPartner && !HasQueuedSpeechOfType(SpeechSituation.FisticuffsYouRanAway) &&
					!HasQueuedSpeechOfType(SpeechSituation.FisticuffsYouWin) &&
					!HasQueuedSpeechOfType(SpeechSituation.FisticuffsIWin) &&
					!StoryManager.Instance.HasQueuedBoxingMatchEvents(this);
				// Shots aimed at this character fall through here. A sparring partner is not
				// covered by this check while no boxing-result speech or boxing match event is
				// queued.
				if(target != this && !boxingFriendlyNPCvsPlayerPunch && !source.IsEnemy(this)) {
					return true;
				}
				// NPC prevented from killing surrendering player
				if(_animation == Animation.HandsUp && source.Community ==
					Session.Instance.CommunityManager.PlayerCommunity) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Axis-aligned box from the feet up to ForgivingHeight, extending ForgivingRadius each
		/// side in X and Z.
		/// </summary>
		BoundingBox GetForgivingBoundingBoxForProjectiles() {
			return new BoundingBox(_position - new Vector3(ForgivingRadius, 0, ForgivingRadius),
				_position + new Vector3(ForgivingRadius, ForgivingHeight, ForgivingRadius));
		}

		/// <summary>
		/// Checks run in order and the first that returns decides: bit 512 is needed to hit a
		/// character inside a building, bit 1024 enables the friendly-fire filter, and bit 1 tests
		/// only the standing box. Bit 2 tests the broad box and then the hit boxes. Bit 4096 lets
		/// the intended target be hit by its forgiving box when the hit boxes miss. For example,
		/// flags 2|4096 with target == this and no hit-box hit returns the forgiving box distance.
		/// normal is never written.
		/// </summary>
		public override float? Raycast(Ray ray, int flags, ref Vector3 normal,
			ref Bone bone, ref Vector3 hitPosInBoneSpace,
			Character source, TileObject target) {
			if(InsideBuilding != null && (flags & 512) == 0) {
				return null;
			}
			if((flags & 1024) != 0 && IsFriendlyFire(source, target)) {
				return null;
			}
			if((flags & 1) != 0) {
				return ray.Intersects(GetStandingBoundingBox());
			}
			if((flags & 2) != 0) {
				float? afterBroadPhase = ray.Intersects(GetBoundingBox());
				if(afterBroadPhase != null) {
					float? hb = RaycastAgainstHitBoxes(ray, ref bone, ref hitPosInBoneSpace);
					if(hb != null) {
						return hb;
					}
				}
				// target is forgiving about shots that just miss this character
				if((flags & 4096) != 0 && target == this) {
					return ray.Intersects(GetForgivingBoundingBoxForProjectiles());
				}
			}
			return null;
		}
		#endregion
		#endregion
	}

}
