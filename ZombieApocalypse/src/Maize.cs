/*
 * Models one maize plant on a single terrain tile. On each MaizeManager step it dries out and,
 * while it still has moisture, grows. It records the best farming skill applied at each growth
 * stage and turns that record into an ear count when it ripens. Watering, tending and harvesting
 * are called from outside. Taking the last ear, decaying from dryness or burning down deletes it,
 * which unregisters it from MaizeManager and BuildingManager. Rendering picks a model per stage,
 * uses a dead mesh when dry and bends the stalk when a character pushes through.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ZombieApocalypse
{
    public class Maize : SingleTileProp
    {
        /// <summary>
        /// Six models, stages 0 to 5; stage 5 is the ripe one.
        /// </summary>
        public const int NumStages = 6;
        public const int MaxStage = NumStages - 1;
        public const float MaxStageFloat = (float)MaxStage;

        public const int MaxYield = 10;

        /// <summary>
        /// 1.0 is fully watered; the value goes below zero while dry, reaching -1 (dead) and then
        /// -2 (decayed).
        /// </summary>
        public float Moisture;            // % of required water this maize trunk has
        public float GrowthStage;         // 0 to 5

        /// <summary>
        /// Set by Ripen and reduced by Harvest; reaching zero on a ripe plant counts as decayed.
        /// </summary>
        private Byte EarsOfCornToHarvest; // 0 to 10

        /// <summary>
        /// Best farming skill recorded by Tend for each of stages 0 to 4, with no entry for the
        /// ripe stage; Ripen sums it into the yield.
        /// </summary>
        private byte[] FarmerSkillLevelAtGrowthStage = new byte[MaxStage];

        public int CommunityId;

        public static TimeSpan GrowthTime = TimeSpan.FromTicks(Sun.DayLength.Ticks * 5);
        public static TimeSpan WateringFrequency = Sun.DayLength;

        public static float GrowthTimeInSeconds = (float)GrowthTime.TotalSeconds;

        /// <summary>
        /// Fraction of full moisture lost per MaizeManager step, so a plant watered to 1.0 reaches
        /// 0 after one WateringFrequency of steps.
        /// </summary>
        private static readonly float MoistureReduceAmount = (float)(MaizeManager.TimeBetweenUpdates.TotalSeconds / WateringFrequency.TotalSeconds);
        /// <summary>
        /// Once dry it loses moisture at a quarter of the normal rate. Going from 0 to dead (-1)
        /// takes four WateringFrequency periods, and reaching decayed (-2) takes another four.
        /// </summary>
        private static readonly float DehydratedMoistureReduceAmount = MoistureReduceAmount * 0.25f;
        /// <summary>
        /// Stage gain per step; with five stages to cross, a plant that stays watered goes from 0
        /// to 5 in GrowthTime.
        /// </summary>
        private static readonly float GrowthAmount = (float)MaizeManager.TimeBetweenUpdates.TotalSeconds * 5 / (float)GrowthTime.TotalSeconds;

        public static float CriticalDehydrationLevel = -1f;
        public static float DecayDehydrationLevel = -2f;

        public static BasicModelWrapper[] MaizeModel = new BasicModelWrapper[NumStages];
        public static BasicModelWrapper SafflowerModel;

        /// <summary>
        /// Variation selector passed to Draw for dead plants; filled in LoadMaizeContent.
        /// </summary>
        public static Dictionary<string, int> DeadVariation = new Dictionary<string, int>();

        private static float MaxPushAngle = 30;

        private bool _deleted;
        private FireEffect _fireEffect;
        private float BurnTimeout;

        /// <summary>
        /// Hashed translation keys used by BuildDisplayName.
        /// </summary>
        static int PROP_Maize = StringUtil.JenkinsHash("PROP_Maize");
        static int PROP_MaizeRipe = StringUtil.JenkinsHash("PROP_MaizeRipe");
        static int PROP_MaizeDead = StringUtil.JenkinsHash("PROP_MaizeDead");

        /// <summary>
        /// Must run before any maize is drawn. It loads one model per stage and adds the dead mesh
        /// variation for stages 1 to 5 only, which is why Draw never asks stage 0 for it.
        /// </summary>
        public static void LoadMaizeContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            DeadVariation["Mesh"] = 1;

            for (int i = 0; i < NumStages; ++i)
            {
                MaizeModel[i] = new BasicModelWrapper(graphicsDevice, content, "Models\\Vegetation\\Maize_Stage" + i, false);

                if (i != 0)
                {
                    MaizeModel[i].AddVariation(graphicsDevice, content, "Mesh", "Models\\Vegetation\\Maize_Dead");
                }
            }

            SafflowerModel = new BasicModelWrapper(graphicsDevice, content, "Models\\Vegetation\\Safflower", false);
        }

        public static void UnloadMaizeContent()
        {
        }

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Maize;
        }

        public override BasicModelWrapper Model
        {
            get
            {
                // The fractional GrowthStage is truncated, so a stage of 2.9 still draws the stage
                // 2 model.
                return MaizeModel[GetStage()];
            }
        }

        public override float GetHeight()
        {
            return 1.6f;
        }

        public int GetStage()
        {
            return (int)GrowthStage;
        }

        public float GetTimeTillGrownInSeconds()
        {
            // A GrowthStage of 2.5 gives (1 - 0.5) * GrowthTimeInSeconds, half the full growth
            // time; at 5 it gives 0. Time spent dry is not counted.
            return (1.0f - (GrowthStage / 5.0f)) * GrowthTimeInSeconds;
        }

        public bool CanBeHarvested()
        {
            // Ripe plants whose ears have all been taken return false here and also count as
            // decayed.
            return IsRipe() && EarsOfCornToHarvest > 0;
        }

        public bool IsRipe()
        {
            return GetStage() == 5;
        }

        public bool IsDead()
        {
            // Dead plants still exist and ignore watering; MaizeManager removes them only once
            // they have decayed.
            return Moisture <= CriticalDehydrationLevel;
        }

        public bool IsDecayed()
        {
            // True when moisture has dropped to -2, or when the plant is ripe with no ears left,
            // either all harvested or ripened with a yield of zero.
            return Moisture <= DecayDehydrationLevel || (GrowthStage >= 5 && EarsOfCornToHarvest == 0);
        }

        public float GetMoisture()
        {
            // Clamped so callers never see a value below the dead threshold.
            return Math.Max(Moisture, CriticalDehydrationLevel);
        }

        public override int GetCommunityId()
        {
            return CommunityId;
        }

        public override Community GetCommunity()
        {
            // Id 0 means no community.
            if (CommunityId == 0)
            {
                return null;
            }
            else
            {
                return GameObjectManager.Instance.FindGameObjectByID(CommunityId) as Community;
            }
        }

        public void SetCommunity(Community community)
        {
            this.CommunityId = (community != null) ? community.Id : 0;
        }

        public override bool Deleted
        {
            get { return _deleted; }
        }

        public override bool IsDestroyed()
        {
            return _deleted;
        }

        public override bool IsFlammable()
        {
            return true;
        }

        public override bool IsExplosionProof()
        {
            return false;
        }

        public override bool IsTargetable()
        {
            // With debug fog of war on, only plants on explored tiles can be targeted.
            if (FogOfWar.DebugFogOfWarEnabled)
            {
                return Terrain.Instance.FogOfWar.IsTileExplored(_tile.X, _tile.Y);
            }
            else
            {
                return true;
            }
        }

        public Maize()
        {
        }

        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);

            // The order of these Add calls is the saved layout and must be the same for saving and
            // loading.
            reflector.Add(ref Moisture);
            reflector.Add(ref GrowthStage);
            reflector.Add(ref CommunityId);
            for (int i = 0; i < FarmerSkillLevelAtGrowthStage.Length; ++i)
            {
                reflector.Add(ref FarmerSkillLevelAtGrowthStage[i]);
            }
            reflector.Add(ref EarsOfCornToHarvest);
            if (reflector.IsDeserialising && Session.Instance.Frame == 0 && !Session.Instance.Editor) // backwards compatibility, keep hax.
            {
                // Overwrites the loaded skill record with 2 for every stage already passed and
                // recomputes the ears if ripe. A ripe plant gets a sum of 10, which gives 10 * 10
                // / 25 = 4 ears.
                int stage = GetStage();
                for (int i = 0; i < stage; ++i)
                {
                    FarmerSkillLevelAtGrowthStage[i] = 2;
                }
                if (stage == 5)
                {
                    Ripen();
                }
            }

            // The save file no longer stores grass_0... but we do need to pass it back to Terrain, so that
            // old maps still behave the same
            if (reflector.IsDeserialising)
            {
                Terrain.Instance.ClearGrass_Unsafe(_tile, _tile);
            }
            reflector.Add<FireEffect>(ref _fireEffect);
            reflector.Add(ref BurnTimeout);
            reflector.Add(ref _deleted);
        }

        public override void Init()
        {
            base.Init();

            // Registration files the plant into a community patch by tile, so Spawn sets the tile
            // and community before calling this.
            Session.Instance.MaizeManager.Add(this);

            // A plant loaded while burning needs PropUpdate again to finish burning.
            if (BurnTimeout > 0)
            {
                Session.Instance.BuildingManager.AddToObjectsThatNeedUpdating(this);
            }
        }

        public override void Delete()
        {
            // Unregistering from MaizeManager is what takes the plant out of AllMaize during
            // MaizeManager.Update's loop.
            Session.Instance.BuildingManager.RemoveFromObjectsThatNeedUpdating(this);
            Session.Instance.MaizeManager.Remove(this);
            base.Delete();

            // Grants StarveThemOut when this was the last crop of a non-player community that is
            // hostile to the player; the check runs after the plant has been unregistered.
            Community community = GetCommunity();
            if (community != null &&
                community.CommunityType != CommunityType.Player &&
                community.GetCurrentMaizeCropCount() == 0 &&
                (Session.Instance.CommunityManager.GetRelationship(community, Session.Instance.CommunityManager.PlayerCommunity) == CommunityRelationshipType.Hostile))
            {
                Awardments.Instance.AddAwardmentProgress(Awardment.StarveThemOut);
            }

            _deleted = true;
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            // Dead is checked before ripe, so a dried-out ripe plant is named as dead.
            if (IsDead())
            {
                sb.Append(GameImpl.Translate(PROP_MaizeDead));
            }
            else if (IsRipe())
            {
                sb.Append(GameImpl.Translate(PROP_MaizeRipe));
            }
            else
            {
                sb.Append(GameImpl.Translate(PROP_Maize));
            }
        }

        public static Maize Spawn(TerrainCoord tile, float growthStage, Community community)
        {
            Maize maize = new Maize();
            maize._tile = tile;
            maize.GrowthStage = growthStage;
            // Stages already passed are marked with skill 1. A plant spawned at stage 3 has a sum
            // of 3 and, if never tended, ripens to 10 * 3 / 25 = 1 ear.
            for (int i = 0; i < (int)growthStage; ++i)
            {
                maize.FarmerSkillLevelAtGrowthStage[i] = 1;
            }
            maize.CommunityId = (community != null) ? community.Id : 0;
            maize.Init();
            return maize;
        }

        /// <summary>
        /// Called once per MaizeManager step. Growth needs positive moisture. Reaching MaxStage
        /// clamps the stage and computes the yield once, because later steps skip the growth
        /// branch.
        /// </summary>
        public void Update()
        {
            if (Moisture > 0)
            {
                Moisture -= MoistureReduceAmount;
                if (GrowthStage < MaxStage)
                {
                    GrowthStage += GrowthAmount;
                    if (GrowthStage >= MaxStage)
                    {
                        GrowthStage = MaxStage;
                        Ripen();
                    }
                }
            }
            else
            {
                Moisture -= DehydratedMoistureReduceAmount;
            }
        }

        private void Ripen()
        {
            int sum = 0;
            for (int i = 0; i < FarmerSkillLevelAtGrowthStage.Length; ++i)
            {
                sum += FarmerSkillLevelAtGrowthStage[i];
            }
            // Yield scales with the average recorded skill as 10 * sum / (5 entries * 5), rounded
            // down by integer division. Skill 5 at every stage gives 10 ears, and skill 2
            // everywhere gives 4.
            EarsOfCornToHarvest = (byte)(MaxYield * sum / (FarmerSkillLevelAtGrowthStage.Length * 5));
        }

        public EarOfCorn Harvest(float maxWeight)
        {
            // Ears are limited by carrying capacity: with 7 ears left and room for 3, it returns 3
            // and leaves 4. Returns null when nothing fits or nothing is left.
            int maxEars = (int)(maxWeight / EarOfCorn.Weight);
            int ears = Math.Min(maxEars, (int)EarsOfCornToHarvest);
            if (ears <= 0)
            {
                return null;
            }

            EarsOfCornToHarvest -= (byte)ears;
            if (EarsOfCornToHarvest == 0)
            {
                // Taking the last ear removes the plant.
                Delete();
            }

            EarOfCorn corn = new EarOfCorn();
            corn.SetNewAmount(ears);
            return corn;
        }

        public void Water(float amount)
        {
            if (!IsDead())
            {
                // Capped at 1.0, so overwatering stores nothing extra.
                Moisture = Math.Min(Moisture + amount, 1.0f);
            }
        }

        public void Tend(Character character)
        {
            int skillLevel = character.GetSkillLevelWithEffects(SkillType.Farming);
            int stage = GetStage();
            // Only a skill higher than the one already recorded for this stage replaces it and
            // gives the character farming progress, so tending again at the same skill earns
            // nothing.
            if (stage < MaxStage && (byte)skillLevel > FarmerSkillLevelAtGrowthStage[stage])
            {
                FarmerSkillLevelAtGrowthStage[stage] = (byte)skillLevel;
                character.Skillset.AddProgress(character, SkillType.Farming, 2.0f);
            }
        }

        public bool HasBeenTendedAtCurrentStage()
        {
            return FarmerSkillLevelAtGrowthStage[GetStage()] != 0;
        }

        public override Matrix ModelWorld
        {
            get
            {
                Vector3 pos = Position;

                Vector2 dir;
                float force;
                // Seedlings at stage 0 never bend. The stalk tilts by force * 30 degrees about the
                // horizontal axis perpendicular to the push direction, applied after the scale,
                // model-space and facing transforms and before translation.
                if (GetStage() > 0 && Terrain.Instance.GetForceFromOverlappingVisibleCharacter(Tile, pos, out dir, out force))
                {
                    return (Matrix.CreateScale(GetScale()) * BasicModelObject.FBXToModelSpaceTransform * Matrix.CreateRotationY(GetFacingAngleRad()) * Matrix.CreateFromAxisAngle(MathUtil.ToX0Y(MathUtil.RightNormal(dir)), force * MathHelper.ToRadians(MaxPushAngle))) * Matrix.CreateTranslation(pos);
                }

                return base.ModelWorld;
            }
        }

        public override void Draw(ref DrawParams drawParams)
        {
            // Culling is set back afterwards because the device state is shared with later draws.
            drawParams.GraphicsDevice.RasterizerState = RasterizerState.CullNone;    // allow 2 sided rendering
            Matrix world = ModelWorld;
            Model.Draw(ref drawParams, ref world, (IsDead() && GetStage() > 0 ? DeadVariation : null));
            drawParams.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        public override void DrawForShadowMap(GraphicsDevice graphicsDevice, Camera camera)
        {
            graphicsDevice.RasterizerState = RasterizerState.CullNone;    // allow 2 sided rendering
            Matrix world = ModelWorld;
            Model.DrawModelForShadowMap(graphicsDevice, camera, ref world);
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        public override void PropUpdate(TimeSpan dt, ref bool stillNeedUpdating)
        {
            base.PropUpdate(dt, ref stillNeedUpdating);
            // While burning, it reports that updates are still needed. The fire effect is created
            // on the first burning update, so IsBurning turns true one update after ignition.
            if (BurnTimeout > 0)
            {
                stillNeedUpdating = true;
                if (_fireEffect == null)
                {
                    _fireEffect = FireEffect.Spawn(Position);
                }

                const int FireEmissionRate = 1;
                for (int i = 0, n = FireEmissionRate; i < n; ++i)
                {
                    // Particles appear within 0.25 of a point 0.25 above the plant.
                    Vector3 randomOffset = MathUtil.SafeNormalize(MathUtil.RandomVec3(), Vector3.Zero) * MathUtil.RandomFloat() * 0.25f;
                    Vector3 particlePosition = Position + new Vector3(0, 0.25f, 0) + randomOffset;
                    _fireEffect.AddFireParticle(Session.Instance.Time, particlePosition);
                }

                // Counts down in seconds; at zero the fire effect is dropped and the plant is
                // deleted.
                BurnTimeout -= (float)dt.TotalSeconds;
                if (BurnTimeout <= 0)
                {
                    _fireEffect = null;
                    Delete();
                }
            }
        }

        public override float OnExplosionImpact(Character source, TileObject intendedTarget, Vector3 centre, float damage, float damageRadius, bool fromFoundations)
        {
            // Only a hit whose sphere touches the plant's bounds ignites it. An already burning
            // plant keeps its current timer rather than restarting at 5 seconds. Returns 1 when in
            // range and 0 otherwise.
            if (!GetBoundingBox().Intersects(new BoundingSphere(centre, damageRadius)))
            {
                return 0;
            }

            if (BurnTimeout == 0)
            {
                BurnTimeout = 5;
                Session.Instance.BuildingManager.AddToObjectsThatNeedUpdating(this);
            }

            return 1; // burn weighting
        }

        public override float OnBurned(Character source, TileObject intendedTarget, Vector3 centre, float damage, float damageRadius)
        {
            // Same ignition rule as OnExplosionImpact.
            if (!GetBoundingBox().Intersects(new BoundingSphere(centre, damageRadius)))
            {
                return 0;
            }

            if (BurnTimeout == 0)
            {
                BurnTimeout = 5;
                Session.Instance.BuildingManager.AddToObjectsThatNeedUpdating(this);
            }

            return 1; // burn weighting
        }

        public override bool IsBurningEnoughToDestroy()
        {
            return BurnTimeout > 0;
        }

        public override bool IsBurning()
        {
            return _fireEffect != null;
        }

        public override bool IsImpassable(Character requester, int options, TerrainCoord tile, CompressedTerrainCoord from)
        {
            // Blocks movement only for requests whose options have bit 64 set.
            return (options & 64) != 0;
        }

        public override float? Raycast(Ray ray, int flags, ref Vector3 normal, ref Bone bone, ref Vector3 hitPosInBoneSpace, Character source, TileObject target)
        {
            // Hit-tested against its bounding box only when the IgoreAllScenery flag is set;
            // otherwise raycasts pass through it.
            if ((flags & (int)RaycastFlags.IgoreAllScenery) != 0)
            {
                return ray.Intersects(GetBoundingBox());
            }
            else
            {
                return null;
            }
        }
    }
}
