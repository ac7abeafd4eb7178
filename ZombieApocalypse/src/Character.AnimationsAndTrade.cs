/*
 * Drives a character's animation and reaction state and uses it for bites, hugs and struggles; it
 * also handles entering and leaving buildings, fatigue and sleep rules, gift and trade pricing,
 * memories, and melee target choice. TryStartAnimation is the single gate for whole-body
 * animations: it compares the requested Reaction against the current one, and only when it accepts
 * does it overwrite _animation, _upperBodyAnimation, _reaction and InteractionCharacter. Bite and
 * hug handlers link two characters through InteractionCharacter, and OnStruggledFree breaks that
 * link. Trade prices and the hostage price scale with the approval and respect from
 * CalcApprovalRating, which AddMemory's stored memories feed.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;

namespace ZombieApocalypse
{
    public partial class Character : BasicModelObject
    {
        public bool TryEscapeZombieBite()
        {
            // Escape is only attempted while the Bitten reaction is active and CanEscapeZombieBite
            // allows it. The zombie stays as InteractionCharacter, so the link is only broken
            // later, when a non-bite reaction replaces StruggleFree.
            if (Reaction == Reaction.Bitten && CanEscapeZombieBite())
            {
                // Maps the current struggle animation to its matching "free" animation. Pinned and
                // front struggles have their own mapping, and any other current animation falls
                // through to the rear variant.
                Animation struggleAnim = Animation == Animation.BittenPinnedStruggle ? Animation.BittenPinnedFree :
                    Animation == Animation.BittenFrontStruggle ? Animation.BittenFrontFree : Animation.BittenRearFree;
                return TryStartAnimation(struggleAnim, Animation.CarryEquipment, Reaction.StruggleFree, InteractionCharacter, AnimationVariation.Count);
            }
            else
            {
                return false;
            }
        }

        public void OnZombieBiteLoopEnd(Character zombie)
        {
        }

        public bool IsSurrendering()
        {
            // A character's own HandsUp animation counts as surrendering, and otherwise it
            // inherits its community's state. A character with no community and no HandsUp
            // animation is not surrendering.
            if (Animation == Animation.HandsUp)
            {
                return true;
            }
            if (Community != null)
            {
                return Community.IsSurrendering();
            }
            return false;
        }

        public bool IsBeingBitten()
        {
            // Only the lower-body main animation (_animation) is checked, so an upper-body
            // animation never makes this true.
            switch (_animation)
            {
                case Animation.BittenFrontStruggle:
                case Animation.BittenFrontFree:
                case Animation.BittenRearStruggle:
                case Animation.BittenRearFree:
                case Animation.BittenPinnedStruggle:
                case Animation.BittenPinnedFree:
                    return true;
            }
            return false;
        }

        public bool IsBiting()
        {
            switch (_animation)
            {
                case Animation.ZombieBiteStart:
                case Animation.ZombieBitePrepare:
                case Animation.ZombieBiteLoop:
                case Animation.ZombieBiteFail:
                case Animation.ZombieBiteFinish:
                case Animation.ZombieJumpBiteStart:
                case Animation.ZombieJumpBitePrepare:
                case Animation.ZombieJumpBiteLoop:
                case Animation.ZombieJumpBiteFail:
                case Animation.ZombieJumpBiteFinish:
                    return true;
            }
            return false;
        }

        public bool IsInDamageReactionAnim()
        {
            switch (_animation)
            {
                case Animation.Damaged_Head:
                case Animation.Damaged_LeftArm:
                case Animation.Damaged_LeftLeg:
                case Animation.Damaged_RightArm:
                case Animation.Damaged_RightLeg:
                case Animation.Damaged_Torso:
                    return true;
            }
            return false;
        }

        public bool GetTimeTillBite(out TimeSpan remainingTime, out TimeSpan totalTime)
        {
            // Passing AnimationVariation.Count means "no override", so the variation follows
            // infection strain or equipped item, matching the clips that TryStartAnimation would
            // have chosen.
            AnimationVariation variation = PickAnimationVariation(AnimationVariation.Count);

            switch (Animation)
            {
                // While preparing, the bite lands after the rest of the prepare clip plus the bite
                // event's offset inside the loop clip. For example, a 1.0s prepare clip 0.4s in,
                // with the bite at 0.3s into the loop, gives remaining 0.9s and total 1.3s.
                case Animation.ZombieBitePrepare:
                    {
                        TimeSpan timeOfBite = AnimationManager.Instance.Get(Animation.ZombieBiteLoop, variation).GetTimeOfEvent(AnimationEventType.Bite);
                        remainingTime = _animationPlayer._mainAnim.AnimTimeRemaining + timeOfBite;
                        totalTime = _animationPlayer._mainAnim.Anim.Duration + timeOfBite;
                        return true;
                    }
                // Inside the loop, the remaining time comes straight from the bite event. Before
                // the bite point, the total is measured from the start of the prepare clip; after
                // it, the total is one loop duration.
                case Animation.ZombieBiteLoop:
                    {
                        TimeSpan timeOfBite = AnimationManager.Instance.Get(Animation.ZombieBiteLoop, variation).GetTimeOfEvent(AnimationEventType.Bite);
                        remainingTime = _animationPlayer._mainAnim.GetTimeTillEvent(AnimationEventType.Bite);
                        totalTime = _animationPlayer._mainAnim.AnimTime < timeOfBite ? AnimationManager.Instance.Get(Animation.ZombieBitePrepare, variation).Duration + timeOfBite :
                            AnimationManager.Instance.Get(Animation.ZombieBiteLoop, variation).Duration;
                        return true;
                    }
                // The jump-bite branches apply the same arithmetic as the standing bite, using the
                // jump clips.
                case Animation.ZombieJumpBitePrepare:
                    {
                        TimeSpan timeOfBite = AnimationManager.Instance.Get(Animation.ZombieJumpBiteLoop, variation).GetTimeOfEvent(AnimationEventType.Bite);
                        remainingTime = _animationPlayer._mainAnim.AnimTimeRemaining + timeOfBite;
                        totalTime = _animationPlayer._mainAnim.Anim.Duration + timeOfBite;
                        return true;
                    }
                case Animation.ZombieJumpBiteLoop:
                    {
                        TimeSpan timeOfBite = AnimationManager.Instance.Get(Animation.ZombieJumpBiteLoop, variation).GetTimeOfEvent(AnimationEventType.Bite);
                        remainingTime = _animationPlayer._mainAnim.GetTimeTillEvent(AnimationEventType.Bite);
                        totalTime = _animationPlayer._mainAnim.AnimTime < timeOfBite ? AnimationManager.Instance.Get(Animation.ZombieJumpBitePrepare, variation).Duration + timeOfBite :
                            AnimationManager.Instance.Get(Animation.ZombieJumpBiteLoop, variation).Duration;
                        return true;
                    }
            }
            // Any other animation has no pending bite, so both outputs are zero and the caller
            // gets false.
            remainingTime = TimeSpan.Zero;
            totalTime = TimeSpan.Zero;
            return false;
        }

        public bool OnHugStarted(Character hugger)
        {
            // A character already linked to another (bitten, hugged, struggling) cannot be hugged.
            // Otherwise success still depends on TryStartAnimation accepting the Hugged reaction.
            if (InteractionCharacter == null)
            {
                return TryStartAnimation(Animation.Hugged, Animation.CarryEquipment, Reaction.Hugged, hugger, AnimationVariation.Count);
            }
            else
            {
                return false;
            }
        }

        public void OnHugFinished(Character hugger)
        {
            // Only the hugger that started the hug can end it. Clearing _reaction first lets the
            // Reaction.None idle request pass TryStartAnimation's priority test.
            if (InteractionCharacter == hugger)
            {
                _reaction = Reaction.None;
                TryStartAnimation(Animation.Idle1, Animation.CarryEquipment, Reaction.None, null, AnimationVariation.Count);
            }
        }

        public bool OnZombieBiteStarted(Character zombie, bool fromJumping)
        {
            // A bite only starts on a character with no current interaction partner, so two
            // zombies cannot bite the same victim at once.
            if (InteractionCharacter == null)
            {
                // Facing is tested on the XZ plane only, with Y zeroed on both vectors. A dot of
                // zero (zombie exactly to the side) counts as front. Jump bites always use the
                // pinned animation, whatever the facing.
                Vector3 toZombie = zombie.Position - Position;
                Vector3 forward = Forward;
                forward.Y = 0;
                toZombie.Y = 0;
                float dot = Vector3.Dot(forward, toZombie);
                bool isFacingZombie = dot >= 0;

                Animation anim = fromJumping ? Animation.BittenPinnedStruggle :
                    isFacingZombie ? Animation.BittenFrontStruggle : Animation.BittenRearStruggle;
                return TryStartAnimation(anim, Animation.CarryEquipment, Reaction.Bitten, zombie, AnimationVariation.Count);
            }
            else
            {
                return false;
            }
        }

        public void OnZombieBiteCancelled(Character zombie)
        {
            // Ignored unless the cancelling zombie is still this character's partner. Unlike
            // TryEscapeZombieBite, it does not consult CanEscapeZombieBite.
            if (InteractionCharacter == zombie)
            {
                Animation struggleAnim = Animation == Animation.BittenPinnedStruggle ? Animation.BittenPinnedFree :
                    Animation == Animation.BittenFrontStruggle ? Animation.BittenFrontFree : Animation.BittenRearFree;
                TryStartAnimation(struggleAnim, Animation.CarryEquipment, Reaction.StruggleFree, InteractionCharacter, AnimationVariation.Count);
            }
        }

        /// <summary>
        /// Called on the zombie when its victim breaks free. It clears the invisible-strain flag
        /// and forwards to the zombie's goal only when that goal is a ZombieGoal.
        /// </summary>
        public void OnTargetStruggledFree(Character target)
        {
            InvisibleStrainJustActivated = false;

            ZombieGoal zombieGoal = Goal as ZombieGoal;
            if (zombieGoal != null)
            {
                zombieGoal.OnTargetStruggledFree(this, null, target);
            }
        }

        public void OnStruggledFree()
        {
            // Does nothing when no partner is linked, so repeated calls after the link is cleared
            // have no effect.
            if (InteractionCharacter != null)
            {
                // Struggling causes fatigue penalty
                switch (InteractionCharacter.Infection)
                {
                    // Stronger strains cost more fatigue: 0.15 for green up to 0.9 for black and
                    // invisible. Infection types not listed add no penalty.
                    case InfectionType.Green: ApplyFatiguePenalty(0.15f); break;
                    case InfectionType.Blue: ApplyFatiguePenalty(0.3f); break;
                    case InfectionType.Red: ApplyFatiguePenalty(0.6f); break;
                    case InfectionType.Black: ApplyFatiguePenalty(0.9f); break;
                    case InfectionType.Invisible: ApplyFatiguePenalty(0.9f); break;
                }

                // Struggling also causes injury to zombie.
                Vector3 attackerPos = GetBoneTransform(Bone.knee_L).Translation;
                // The zombie takes melee damage of 0.1 times this character's melee modifier, from
                // the left knee position along this character's facing.
                Vector3 attackDir = Forward;
                InteractionCharacter.OnMeleeAttacked(this, InteractionCharacter, attackerPos, attackDir, 0.1f * GetMeleeDamageModifier(), true);

                // The zombie is notified before the link is cleared, so it still receives this
                // character as the target that escaped.
                InteractionCharacter.OnTargetStruggledFree(this);
                InteractionCharacter = null;
            }
        }

        /// <summary>
        /// A request is accepted when its reaction ranks at or above the current one, when a
        /// lower-than-whole-body reaction's clip has finished, or when a Movement reaction has no
        /// movement type left. On refusal nothing changes and false is returned.
        /// </summary>
        public bool TryStartAnimation(Animation anim, Animation upperBodyAnim, Reaction reaction = Reaction.None, Character interactionCharacter = null, AnimationVariation variationOverride = AnimationVariation.Count)
        {
            if (reaction >= _reaction || 
                (_reaction < Reaction.FirstWholeBodyReaction && _animationPlayer.Finished) || 
                (_reaction == Reaction.Movement && _movementType == MovementType.None))
            {
                // Leaving a bite or struggle for any other reaction counts as breaking free.
                // OnStruggledFree must run here, before InteractionCharacter is overwritten below,
                // or the zombie would never be damaged or notified.
                switch (_reaction)
                {
                    case Reaction.Bitten:
                    case Reaction.StruggleFree:
                        if (InteractionCharacter != null && reaction != Reaction.Bitten && reaction != Reaction.StruggleFree)
                        {
                            // About to break free from interaction/struggle
                            OnStruggledFree();
                        }
                        break;
                }

                // The same variation is used for both body halves. Passing Animation.None for the
                // upper body plays nothing on that layer.
                AnimationVariation variation = PickAnimationVariation(variationOverride);
                _animationPlayer.Play(AnimationManager.Instance.Get(anim, variation));
                _animationPlayer.PlayUpperBodyAnim(upperBodyAnim != Animation.None ? AnimationManager.Instance.Get(upperBodyAnim, variation) : null);
                _animation = anim;
                _upperBodyAnimation = upperBodyAnim;
                // Starting a whole-body animation resets any direct-controlled upper-body state.
                _directControlledUpperBodyState = DirectControlledUpperBodyState.None;
                _reaction = reaction;
                InteractionCharacter = interactionCharacter;

                // The interaction start time is stamped only when a partner is supplied. Starting
                // without one clears InteractionCharacter but leaves the old timestamp in place.
                if (interactionCharacter != null)
                {
                    InteractionStartedTime = Session.Instance.Time;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        public void StopAnimation(Reaction reactionToStop)
        {
            // Only stops the animation if the given reaction is still the active one, so a stale
            // stop request cannot cancel a newer reaction. Resetting _reaction first lets the idle
            // request pass the priority test.
            if (_reaction == reactionToStop)
            {
                _reaction = Reaction.None;
                TryStartAnimation(Animation.Idle1, Animation.CarryEquipment, Reaction.None, null, AnimationVariation.Count);
            }
        }

        /// <summary>
        /// Swaps only the upper-body layer, with no priority check, and leaves _reaction and
        /// _animation untouched.
        /// </summary>
        public void StartUpperBodyAnimation(Animation anim)
        {
            AnimationVariation variation = PickAnimationVariation(AnimationVariation.Count);
            _animationPlayer.PlayUpperBodyAnim(AnimationManager.Instance.Get(anim, variation));
            _upperBodyAnimation = anim;
        }

        public bool TryStartDirectControlLowerBodyAnimation(Animation lowerBodyAnim)
        {
            // Direct control may replace reactions up to DirectControl, or a finished
            // non-whole-body reaction. Unlike TryStartAnimation, it never touches
            // InteractionCharacter or triggers OnStruggledFree.
            if (_reaction <= Reaction.DirectControl ||
                (_reaction < Reaction.FirstWholeBodyReaction && _animationPlayer.Finished))
            {
                // Passing Animation.None stops the lower-body layer by playing null.
                _animationPlayer.Play(lowerBodyAnim != Animation.None ? AnimationManager.Instance.Get(lowerBodyAnim, PickAnimationVariation(AnimationVariation.Count)) : null);
                _animation = lowerBodyAnim;
                _reaction = Reaction.DirectControl;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Mirrors TryStartDirectControlLowerBodyAnimation for the upper-body layer and also claims
        /// the DirectControl reaction. It accepts an explicit variation.
        /// </summary>
        public bool TryStartDirectControlUpperBodyAnimation(Animation upperBodyAnim, AnimationVariation variationOverride = AnimationVariation.Count)
        {
            if (_reaction <= Reaction.DirectControl ||
                (_reaction < Reaction.FirstWholeBodyReaction && _animationPlayer.Finished))
            {
                AnimationVariation variation = PickAnimationVariation(variationOverride);
                _animationPlayer.PlayUpperBodyAnim(upperBodyAnim != Animation.None ? AnimationManager.Instance.Get(upperBodyAnim, variation) : null);
                _upperBodyAnimation = upperBodyAnim;
                _reaction = Reaction.DirectControl;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// AnimationVariation.Count is the "no override" sentinel. Otherwise infected characters
        /// get their strain's variation, with black mapped to WhiteStrainZombie, and everyone else
        /// gets the equipped item's variation, or Default when unarmed.
        /// </summary>
        public AnimationVariation PickAnimationVariation(AnimationVariation variationOverride)
        {
            if (variationOverride != AnimationVariation.Count)
            {
                return variationOverride;
            }
            switch (Infection)
            {
                case InfectionType.Green:
                    return AnimationVariation.GreenStrainZombie;
                case InfectionType.Blue:
                    return AnimationVariation.BlueStrainZombie;
                case InfectionType.Red:
                    return AnimationVariation.RedStrainZombie;
                case InfectionType.Black:
                    return AnimationVariation.WhiteStrainZombie;
                case InfectionType.Invisible:
                    return AnimationVariation.InvisibleStrainZombie;
                default:
                    if (EquipedItem != null)
                    {
                        return EquipedItem.AnimationVariation;
                    }
                    else
                    {
                        return AnimationVariation.Default;
                    }
            }
        }

        public Animation Animation
        {
            get { return _animation; }
        }

        public Animation UpperBodyAnimation
        {
            get { return _upperBodyAnimation; }
        }

        public Reaction Reaction
        {
            get { return _reaction; }
        }

        public AnimationPlayer AnimationPlayer
        {
            get { return _animationPlayer; }
        }

        public bool AnimFinished
        {
            get
            {
                return _animationPlayer.Finished;
            }
        }

        public float MovementSpeed
        {
            get { return _movementSpeed; }
        }

        public float PickAIMovementSpeed(MovementType movementType)
        {
            // Walk uses zombie speeds, with a slower limping speed, only for visible zombies;
            // humans and invisible-strain zombies walk at WalkSpeed. Movement types not listed get
            // 0.
            switch (movementType)
            {
                case MovementType.Walk:
                    if (Zombie && Infection != InfectionType.Invisible)
                    {
                        if (!ShouldLimp())
                        {
                            return ZombieWalkSpeed;
                        }
                        else
                        {
                            return ZombieWalkInjuredSpeed;
                        }
                    }
                    else
                    {
                        return WalkSpeed;
                    }
                case MovementType.Jog:
                case MovementType.JogAndAim:
                    return JogSpeed;
                default:
                    // No AI movement speed
                    return 0f;
                case MovementType.Run:
                    // Running drops to OutOfBreathRunSpeed once fatigue, net of adrenaline,
                    // reaches 1.
                    if (GetFatigueMinusAdrenaline() < 1f)
                    {
                        return RunSpeed;
                    }
                    else
                    {
                        return OutOfBreathRunSpeed;
                    }
            }
        }

        public void ApplyFatiguePenalty(float fatigue)
        {
            // Zombies ignore fatigue penalties. For others, each penalty also feeds Strength skill
            // progress by the same amount.
            if (!Zombie)
            {
                Skillset.AddProgress(this, SkillType.Strength, fatigue);

                // Fitness effect: Characters who are fit are better at avoiding fatigue
                float fitnessFactor = GetSkillLevelWithEffects(SkillType.Strength) / 6f;
                float unfitness = 1f - fitnessFactor;
                Fatigue = System.Math.Min(Fatigue + fatigue * unfitness, 1f);
            }
        }

        public bool CanSleep()
        {
            // Sleeping requires being inside a building while not on the terrain. The thresholds
            // differ for starting and continuing sleep, so a sleeper does not flip between states
            // at one exact value.
            if (InsideBuilding != null && !InTerrain)
            {
                if (Sleeping)
                {
                    // Once asleep, a character in its own community's building sleeps until
                    // deprivation reaches 0. In another community's building it wakes as soon as
                    // deprivation falls below SleepyTime.
                    if (InsideBuilding.Community == Community)
                    {
                        return SleepDeprivation > 0;
                    }
                    else
                    {
                        return SleepDeprivation >= SleepyTime;
                    }
                }
                else
                {
                    // Falling asleep needs SleepyTime in the character's own community's building,
                    // but the higher critical deprivation level elsewhere.
                    if (InsideBuilding.Community == Community)
                    {
                        return SleepDeprivation >= SleepyTime;
                    }
                    else
                    {
                        return SleepDeprivation >= SleepDeprivationCriticalTime;
                    }
                }
            }
            return false;
        }

        public void OnEnterBuilding(Building building)
        {
            // Movement and horizontal velocity are cleared so the character does not keep drifting
            // from its slot position.
            HaltMovement();

            // Remove velocity
            if (_velocityXZ.LengthSquared() > 0)
            {
                ClearVelocityXZ();
            }

            InsideBuilding = building;
            // The slot index comes from the building's inhabitant lookup and is then used to index
            // the slot definitions. The building must therefore already resolve this character to
            // a valid slot.
            InsideBuildingSlotIndex = building.GetInhabitantIndex(this);

            // Remove from terrain
            if (!building.GetInhabitantSlotDefs()[InsideBuildingSlotIndex].External)
            {
                RemoveFromTerrain();
            }

            // InsideBuilding must be set before CanSleep is called, since CanSleep reads it.
            SetPosition(building.GetSlotPos(InsideBuildingSlotIndex));

            Sleeping = CanSleep();
        }

        public void OnLeaveBuilding(bool fromBuildingDestroyed, bool fromRagdolled)
        {
            // The exit sound is skipped for ragdoll and destroyed-building exits, and for the
            // tower and pillbox building types.
            if (!fromRagdolled && !fromBuildingDestroyed &&
                !(InsideBuilding is WatchTower) && !(InsideBuilding is WaterTower) && !(InsideBuilding is Pillbox) && !(InsideBuilding is ConcreteWatchTower))
            {
                Session.Instance.SoundManager.PlaySound3D(SoundManager.ExitBuildingSound, Position);
            }

            Sleeping = false;

            // InsideBuilding stays set until near the end because the entrance, bounding box, slot
            // definition and passability checks all read it.
            Vector3 exitPos = InsideBuilding.GetEntrancePos();
            float exitAngle = InsideBuilding.GetEntranceAngle();                    

            // Find a place for the character.
            if (!fromRagdolled)
            {
                Terrain terrain = Terrain.Instance;
                TerrainCoord exitTile = Terrain.Instance.GetTileCoordForPos(exitPos);
                bool validExitPositionFound = false;

                // When the building is destroyed, up to 10 random points inside its bounding box
                // are tried first, each with a random facing. A passability check with radius 3
                // that is given the building decides whether a point is accepted.
                if (fromBuildingDestroyed)
                {
                    const int maxRandomAttempts = 10;

                    // First of all, look for an random valid position inside exploded building, since we consider the building has been broken thru
                    for (int i = 0; i < maxRandomAttempts; ++i)
                    {
                        BoundingBox buildingExtents = InsideBuilding.GetBoundingBox();
                        float posX = buildingExtents.Min.X + (buildingExtents.Max.X - buildingExtents.Min.X) * MathUtil.RandomFloat();
                        float posZ = buildingExtents.Min.Z + (buildingExtents.Max.Z - buildingExtents.Min.Z) * MathUtil.RandomFloat();

                        float posY = Terrain.Instance.GetTileHeightAtPos(posX, posZ);
                        exitPos = new Vector3(posX, posY, posZ);
                        exitAngle = MathUtil.RandomFloat() * MathHelper.TwoPi;

                        TerrainCoord exitTileCoord = terrain.GetTileCoordForPos(exitPos);
                        if (!terrain.IsImpassable(exitTileCoord.X, exitTileCoord.Y, 3, this, InsideBuilding))
                        {
                            validExitPositionFound = true;
                            break;
                        }
                    }                    
                }

                // The fallback search runs when no random point was accepted and the entrance tile
                // itself is impassable. It tests square rings around the building's tile
                // footprint, growing by one tile per pass, until a passable tile is found.
                if (!validExitPositionFound && terrain.IsImpassable(exitTile.X, exitTile.Y, 3, this, InsideBuilding))
                {
                    // If there is no exit point for the building, find another square nearby.
                    int squareDist = 1;
                    TerrainCoord closestTile = TerrainCoord.Invalid;

                    do
                    {
                        // For a footprint from (10,10) to (12,12), the first ring runs from (9,9)
                        // to (13,13). All four edges are tested, and the passable tile nearest the
                        // entrance tile wins.
                        TerrainCoord topLeftCorner = InsideBuilding.GetMinTile() - new TerrainCoord(squareDist, squareDist);
                        TerrainCoord bottomRightCorner = InsideBuilding.GetMaxTile() + new TerrainCoord(squareDist, squareDist);

                        // The best distance resets on every ring, so a closer tile on an outer
                        // ring never competes with a hit on an inner ring.
                        float bestDistSq = float.MaxValue;
                        for (int xx = topLeftCorner.X; xx <= bottomRightCorner.X; ++xx)
                        {
                            TestTileForExitPos(exitTile, new TerrainCoord(xx, topLeftCorner.Y), ref closestTile, ref bestDistSq);
                        }
                        for (int xx = topLeftCorner.X; xx <= bottomRightCorner.X; ++xx)
                        {
                            TestTileForExitPos(exitTile, new TerrainCoord(xx, bottomRightCorner.Y), ref closestTile, ref bestDistSq);
                        }
                        for (int yy = topLeftCorner.Y; yy <= bottomRightCorner.Y; ++yy)
                        {
                            TestTileForExitPos(exitTile, new TerrainCoord(topLeftCorner.X, yy), ref closestTile, ref bestDistSq);
                        }
                        for (int yy = topLeftCorner.Y; yy <= bottomRightCorner.Y; ++yy)
                        {
                            TestTileForExitPos(exitTile, new TerrainCoord(bottomRightCorner.X, yy), ref closestTile, ref bestDistSq);
                        }
                        ++squareDist;
                    } while (closestTile == TerrainCoord.Invalid);

                    // Only the position is replaced here. The facing stays the entrance angle, or
                    // the last random angle for a destroyed building.
                    exitPos = terrain.GetTileCentrePos(closestTile);
                }
            }

            // Add to the terrain.
            if (!InsideBuilding.GetInhabitantSlotDef(this).External)
            {
                AddToTerrain();
            }

            InsideBuilding = null;
            InsideBuildingSlotIndex = -1;

            // After a ragdoll exit the position and facing are left as they are, and only the
            // building link is cleared.
            if (!fromRagdolled)
            {
                // Only X and Z are passed, so the height comes from SetPosition's own overload.
                SetPosition(exitPos.X, exitPos.Z);
                SetFacingAngle(exitAngle);
            }
        }

        /// <summary>
        /// Keeps the passable tile with the smallest squared distance to startTile. The comparison
        /// is strict, so among equal distances the first tile tested stays.
        /// </summary>
        private void TestTileForExitPos(TerrainCoord startTile, TerrainCoord tile, ref TerrainCoord bestTile, ref float bestDistSq)
        {                        
            float distSquared = tile.GetDistSquared(startTile);
            if (distSquared < bestDistSq && !Terrain.Instance.IsImpassable(tile.X, tile.Y, 3, this, InsideBuilding))
            {
                bestDistSq = distSquared;
                bestTile = tile;
            }
        }

        /// <summary>
        /// Terrain registration follows the External flag of the old and new slots, and the
        /// position is moved to the new slot's point in between.
        /// </summary>
        public void OnChangeBuildingSlot(int oldSlot, int newSlot)
        {
            // Remove from old slot
            if (InsideBuilding.GetInhabitantSlotDefs()[oldSlot].External)
            {
                RemoveFromTerrain();
            }

            InsideBuildingSlotIndex = newSlot;            
            SetPosition(InsideBuilding.GetSlotPos(newSlot));

            // Place in new slot
            if (InsideBuilding.GetInhabitantSlotDefs()[newSlot].External)
            {
                AddToTerrain();
            }
        }

        public float GetMinFatigue()
        {
            // Zombies have no fatigue floor.
            if (Zombie)
            {
                return 0.0f;
            }

            // Each need adds the fraction of its way from the critical level to the fatal level.
            // Hunger halfway between HungerCriticalTime and HungerDieTime adds 0.5. Blood sugar is
            // clamped to 0..1, lung cancer is added raw, and an encumbered player-controllable
            // character adds a full 1. The total is capped at 1.
            return System.Math.Min(1f, 
                System.Math.Max(SleepDeprivation - SleepDeprivationCriticalTime, 0f) / (SleepDeprivationDieTime - SleepDeprivationCriticalTime) +
                System.Math.Max(Hunger - HungerCriticalTime, 0f) / (HungerDieTime - HungerCriticalTime) +
                System.Math.Max(Thirst - ThirstCriticalTime, 0f) / (ThirstDieTime - ThirstCriticalTime) +
                System.Math.Max(InfectionProgression - InfectionProgressionCriticalLevel, 0f) / (1f - InfectionProgressionCriticalLevel) +
                MathHelper.Clamp((BloodSugar - BloodSugarHyperglycemiaLevel) / (BloodSugarCriticalLevel - BloodSugarHyperglycemiaLevel), 0f, 1f) +
                LungCancer +
                (Encumbered && IsControllableByPlayer() ? 1f : 0f));
        }

        public bool LikesGift(GameObjectType giftType)
        {
            if (_uniqueID == UNIQUEID_JoeWheeler)
            {
                // Joe doesn't like anything at all. He's 800 years old, he doesn't need to keep himself entertained.
                return false;
            }

            // Gift types not listed are never liked.
            switch (giftType)
            {
                case GameObjectType.Bible:
                    return HasPersonality(PersonalityType.Religious);
                case GameObjectType.ClassicNovel:
                    return HasPersonality(PersonalityType.LikesLiterature) || HasPersonality(PersonalityType.Pretentious);
                case GameObjectType.DetectiveNovel:
                    // Males like these unless they like literature. Females like them only if
                    // bullies.
                    return _appearance.Gender == GenderType.Male && !HasPersonality(PersonalityType.LikesLiterature) || 
                        _appearance.Gender == GenderType.Female && HasPersonality(PersonalityType.Bully);
                case GameObjectType.RomanceNovel:
                    return _appearance.Gender == GenderType.Female && 
                        !HasPersonality(PersonalityType.LikesLiterature) && !HasPersonality(PersonalityType.SexAddict);
                case GameObjectType.SciFiNovel:
                    return HasPersonality(PersonalityType.Nerd);
                case GameObjectType.TastefulEroticaNovel:
                    return HasPersonality(PersonalityType.Romantic);
                case GameObjectType.Cigarettes:
                    return HasPersonality(PersonalityType.Smoker);
                case GameObjectType.Wine:
                    return HasPersonality(PersonalityType.Alcoholic);
                case GameObjectType.Chocolates:
                    return HasPersonality(PersonalityType.Chocoholic);
                default:
                    return false;
            }
        }

        public bool CanSellItemToPlayerCommunity(Equipment item)
        {
            // A character refuses to sell items it depends on: what it holds, Molotov cocktails,
            // its priciest gun, its best backpack for its strength, and its tools, vest, food,
            // water, bandages and antigens when it needs them.
            if (item == EquipedItem)
            {
                return false;
            }
            if (item is MolotovCocktail)
            {
                return false;
            }
            if (item is Gun)
            {
                // The priciest gun is found with a strict comparison, so among guns of equal price
                // the first in the inventory is the one kept.
                Gun bestGun = null;
                for (int i = 0; i < Inventory.Count; ++i)
                {
                    Gun gun = Inventory.GetItem(i) as Gun;
                    if (gun != null)
                    {
                        if (bestGun == null || gun.GetPrice() > bestGun.GetPrice())
                        {
                            bestGun = gun;
                        }
                    }
                }
                if (item == bestGun)
                {
                    return false;
                }
            }
            if (item is Backpack)
            {
                if (item == Inventory.GetBestBackpack(GetSkillLevelWithEffects(SkillType.Strength)))
                {
                    return false;
                }
            }
            if (item is WateringCan && Role == Role.Farmer)
            {
                // Only the instance FindItemOfType returns is held back, so a second watering can
                // (or toolbox or vest below) can still be sold.
                if (item == Inventory.FindItemOfType(GameObjectType.WateringCan))
                {
                    return false;
                }
            }
            if (item is Toolbox && Skillset.Construction > 0)
            {
                if (item == Inventory.FindItemOfType(GameObjectType.Toolbox))
                {
                    return false;
                }
            }
            if (item is BulletResistantVest)
            {
                if (item == Inventory.FindItemOfType(GameObjectType.BulletResistantVest))
                {
                    return false;
                }
            }
            // Food is kept while the character is hungry, and drink while it is thirsty.
            if (item.GetNuitrition() > 0 && Hunger > HungryTime)
            {
                return false;
            }
            if (item.GetWater() > 0 && Thirst > ThirstyTime)
            {
                return false;
            }
            // Any item with a bandage level of 0 or more counts as a bandage and is kept while an
            // unbandaged injury exists.
            if (item.GetBandageLevel() > -1)
            {
                if (HasUnbandagedInjury(0))
                {
                    return false;
                }
            }
            if (item is Antigen)
            {
                if (HasInjuryWithInfectionType((item as Antigen).GetInfectionType()))
                {
                    return false;
                }
            }
            if (item is Insulin)
            {
                // These unique IDs keep their insulin.
                if (_uniqueID == Character.UNIQUEID_JosephineJackson ||
                    _uniqueID == Character.UNIQUEID_SamDeetz ||
                    _uniqueID == Character.UNIQUEID_JohnnyCasey)
                {
                    return false;
                }
            }
            if (item is GunFetishistMagazine)
            {
                if (_uniqueID == UNIQUEID_ElfegoArcine)
                {
                    return false;
                }
            }
            return true;
        }

        public int GetPriceForHostage(Character negotiator)
        {
            // The price is 1000 times (1 − approval/100 − respect/100), clamped to 0..2, rounded,
            // and never below 1. Approval 20 and respect 30 give 500; both at 100 give 0, raised
            // to 1.
            float price = 1000f;
            float approvalRating;
            float respectRating;
            CalcApprovalRating(negotiator, out approvalRating, out respectRating);
            price *= MathHelper.Clamp((1f - approvalRating / 100f - respectRating / 100f), 0f, 2f);
            return System.Math.Max((int)System.Math.Round(price), 1);
        }

        public float GetPriceToSell(Equipment item, Character buyer)
        {
            float price = item.GetPrice();
            float approvalRating;
            float respectRating;
            CalcApprovalRating(buyer, out approvalRating, out respectRating);
            // The sell markup runs from 1.5 at zero ratings down to a floor of 1.0 and a ceiling
            // of 2.0. An item priced 40 sells for 60 to a neutral buyer, and for 40 to a buyer
            // rated 100/100.
            float approvalRespectPriceAdjust = MathHelper.Clamp(1.5f - approvalRating / 100.0f * 0.5f - respectRating / 100.0f * 0.5f, 1.0f, 2.0f);
            return price * approvalRespectPriceAdjust;
        }

        public float GetPriceToBuy(Equipment item, Character seller)
        {
            float price = item.GetPrice();
            float approvalRating;
            float respectRating;
            CalcApprovalRating(seller, out approvalRating, out respectRating);
            // The buy multiplier starts at 0.5 for a neutral seller and rises with the ratings,
            // capped at 1.0, so buying never exceeds the base price.
            float approvalRespectPriceAdjust = MathHelper.Clamp(0.5f + approvalRating / 100.0f * 0.5f + respectRating / 100.0f * 0.5f, 0.0f, 1.0f);
            return price * approvalRespectPriceAdjust;
        }

        public float GetInventoryItemPriceAdjustedForTrade(Equipment item, Character tradingWith)
        {
            if (tradingWith != null)
            {
                // A player-controllable owner is the seller, so the price is what the partner
                // would pay to buy from it. Otherwise this character is selling to the partner at
                // its markup.
                if (IsControllableByPlayer())
                {
                    return tradingWith.GetPriceToBuy(item, this);
                }
                else
                {
                    return GetPriceToSell(item, tradingWith);
                }
            }
            else
            {
                return item.GetPrice();
            }
        }

        public void SortMemories()
        {
            // Scores are recomputed and written back before sorting. A NaN score throws, because
            // NaN comparisons would leave the sort order undefined.
            for (int i = 0; i < Memories.Count; ++i)
            {
                Memory memory = Memories[i];
                memory.Score = memory.CalcScore();
                if (float.IsNaN(memory.Score))
                {
                    throw new Exception("NaN found in memory score!");
                }
                Memories[i] = memory;
            }

            Memories.Sort(MemorySorter);
        }

        public void AddMemory(MemoryType memoryType, Character actor, GameObject obj, float quantityFactor)
        {
            // actor must be non-null, since its Zombie and Community are read. The dead, visible
            // zombies and a zero memory capacity all record nothing.
            if (MaxMemories == 0)
            {
                return;
            }
            if (!Alive)
            {
                return;
            }
            if (Zombie && Infection != InfectionType.Invisible)
            {
                return;
            }
            if (actor.Zombie && actor.Infection != InfectionType.Invisible)
            {
                // Normal zombies don't do anything interesting worth remembering.
                return;
            }
            if (actor.Community != null && actor.Community.IsAmbientCommunity())
            {
                // Ambient zombie community doesn't do anything interesting worth remembering.
                return;
            }

            Character victim = obj as Character;

            // A non-looter does not hold harm to a looter against the attacker: a kill becomes a
            // KilledLooter memory with no object, and hurting or declaring war is ignored.
            if (victim != null && victim.IsLooter() && !IsLooter())
            {
                // Attacking a looter is not so bad.
                switch (memoryType)
                {
                    case MemoryType.Killed:
                        memoryType = MemoryType.KilledLooter;
                        obj = null; // Kill memory doesn't store the object
                        victim = null;
                        break;
                    case MemoryType.AccidentallyHurt:
                    case MemoryType.IntentionallyHurt:
                    case MemoryType.DeclaredWar:
                        // Hurting looters has no effect on approval and respect.
                        return;
                }
            }
            if (victim != null && victim.Community != null && victim.Community.IsAmbientCommunity())
            {
                // Ambient zombie community doesn't do anything interesting worth remembering.
                return;
            }
            
            Memory memory = Memory.Create(memoryType, actor, obj, quantityFactor);
            memory.CalcApprovalRespectContribution(this);

            // A new memory merges into the first existing entry it matches and replaces it, then
            // returns. A merged memory is kept even if its own contributions are zero.
            for (int i = 0; i < Memories.Count; ++i)
            {
                if (memory.ShouldMerge(Memories[i]))
                {
                    memory.Merge(Memories[i]);
                    memory.CalcPriority(this);
                    Memories[i] = memory;
                    SortMemories();
                    CheckMemoryAwardment(memory.Actor);
                    return;
                }
            }
            
            // A new memory that moves neither approval nor respect is dropped.
            if (memory.ApprovalContribution == 0 && memory.RespectContribution == 0)
            {
                return;
            }

            memory.CalcPriority(this);
            Memories.Add(memory);
            SortMemories();

            // Trimming walks from the end of the sorted list and removes non-protected types until
            // the count fits MaxMemories. Protected types are skipped, so the list can stay above
            // the cap, and the new memory itself may be removed.
            for (int i = Memories.Count - 1; i >= 0 && Memories.Count > MaxMemories; --i)
            {
                switch (Memories[i].Type)
                {
                    // Never forget these (even after forgetting a bunch of memories to stay below the max)
                    case MemoryType.GaveGift:
                    case MemoryType.PositiveApprovalHistory:
                    case MemoryType.NegativeApprovalHistory:
                    case MemoryType.PositiveRespectHistory:
                    case MemoryType.NegativeRespectHistory:
                    case MemoryType.LeadershipCausedThirst:
                    case MemoryType.LeadershipCausedHunger:
                    case MemoryType.LeadershipCausedSleepDeprivation:
                    case MemoryType.LeadershipCausedHighBloodSugar:
                    case MemoryType.LeadershipGaveGift:
                    case MemoryType.LeadershipCausedLackOfSpace:
                    case MemoryType.LeadershipCausedLackOfHygiene:
                    case MemoryType.LeadershipBuiltWaterTower:
                    case MemoryType.LeadershipBuiltFridge:
                        break;
                    default:
                        Memories.RemoveAt(i);
                        break;
                }
            }

            CheckMemoryAwardment(memory.Actor);
        }

        private void CheckMemoryAwardment(Character actor)
        {
            // Awardments only count memories about the player community's leader, held by someone
            // else. Each such memory re-checks whether approval or respect has reached 100.
            Character leader = Session.Instance.CommunityManager.PlayerCommunity.Leader;
            if (this != leader && actor == leader)
            {
                float approval;
                float respect;
                CalcApprovalRating(leader, out approval, out respect);
                if (approval >= 100f)
                {
                    Awardments.Instance.AddAwardmentProgress(Awardment.Maximum_Approval);
                }
                if (respect >= 100f)
                {
                    Awardments.Instance.AddAwardmentProgress(Awardment.Maximum_Respect);
                }
            }
        }

        public void DeleteMemory(MemoryType type)
        {
            // Removes only the first memory of this type.
            for (int i = 0; i < Memories.Count; ++i)
            {
                if (Memories[i].Type == type)
                {
                    Memories.RemoveAt(i);
                    return;
                }
            }
        }

        public void DeleteMemory(MemoryType type, int uniqueID)
        {
            // Removes only the first memory of this type whose object has the given unique ID.
            // Memories with no object are skipped.
            for (int i = 0; i < Memories.Count; ++i)
            {
                if (Memories[i].Type == type && 
                    Memories[i].Object != null && 
                    Memories[i].Object.GetUniqueID() == uniqueID)
                {
                    Memories.RemoveAt(i);
                    return;
                }
            }
        }

        public void DeleteMemoriesInvolving(TileObject obj)
        {
            // Iterates backwards so RemoveAt does not skip the entry that shifts into the freed
            // index. Every memory naming obj as actor or object is removed.
            for (int i = Memories.Count - 1; i >= 0; --i)
            {
                if (Memories[i].Actor == obj || Memories[i].Object == obj)
                {
                    Memories.RemoveAt(i);
                }
            }
        }

        public bool CanMeleeAttack(TileObject target)
        {
            float score;
            return CanMeleeAttack(target, out score);
        }

        public bool CanMeleeAttack(TileObject target, out float score)
        {
            // Only characters can be melee targets. They must lie within the targetable radius on
            // the XZ plane and in front of or beside the attacker.
            Character targetCharacter = target as Character;
            if (targetCharacter != null)
            {
                Vector2 delta = targetCharacter.PosXZ - PosXZ;
                float targetableRadius = Hud.DirectControlTargetableRadius;
                float dot = Vector2.Dot(delta, MathUtil.ToXZ(Forward));

                if (delta.LengthSquared() <= targetableRadius * targetableRadius && dot >= 0)
                {
                    // The score falls with distance and rises with alignment, where dot is the
                    // unnormalized offset projected on the facing. With radius 2 and a target 1
                    // unit straight ahead on a unit facing, the score is (1 − 0.5) × 1 = 0.5.
                    score = (1f - delta.Length() / targetableRadius) * dot;
                    return true;
                }
            }

            // A target that cannot be attacked scores float.MinValue.
            score = float.MinValue;
            return false;
        }

        public void OnMeleeAttack(Bone bone, float damage)
        {
            Character bestCharacter = null;

            TerrainCoord tilePos = Tile;
            int range = (int)Math.Ceiling(Hud.DirectControlTargetableRadius);
            // The candidate search covers a square of ceil(radius) tiles around the attacker's
            // tile and fills the shared Hud._potentialTargets list, overwriting its earlier
            // contents.
            Terrain.Instance.GetObjectsInRect(tilePos - new TerrainCoord(range, range), tilePos + new TerrainCoord(range, range), Hud._potentialTargets);

            // Pick the best target based on the scoring system.
            TileObject targetObject = Hud.Instance.LockedTargetObject;
            float bestScore = float.MinValue;
            foreach (TileObject psblTarget in Hud._potentialTargets)
            {
                if (psblTarget == this)
                {
                    continue;
                }
                float score;
                if (CanMeleeAttack(psblTarget, out score))
                {
                    // This cast cannot yield null, because CanMeleeAttack only returns true for
                    // Characters.
                    Character psblTargetCharacter = psblTarget as Character;
                    if (psblTargetCharacter.IsFriendlyFire(this, targetObject))
                    {
                        continue;
                    }
                    // Enemies get +10, and the locked target gets +100 under direct control. A
                    // friendly-fire target is skipped entirely.
                    if (IsEnemy(psblTarget))
                    {
                        score += 10f;
                    }
                    if (_directControlled && psblTarget == targetObject)
                    {
                        // Always select locked target if nothing else is near it.
                        score += 100f;
                    }
                    if (score > bestScore)
                    {
                        bestCharacter = psblTargetCharacter;
                        bestScore = score;
                    }
                }
            }

            // bestCharacter is null when no candidate qualified, and the overload receives it as
            // is.
            OnMeleeAttack(bestCharacter, bone, damage);
        }
    }
}
