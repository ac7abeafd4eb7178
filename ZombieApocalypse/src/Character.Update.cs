/*
 * Runs the per-frame simulation of a character: fading, survival needs, injuries, infection,
 * movement along a route, animation choice, aiming, fire effects, speech and fog-of-war reveal.
 * Update is the entry point. It fades the model, calls UpdateAlive for the living and handles
 * zombification or cleanup for the dead, then advances speech, voice sound, the visible-tiles
 * cache and the think bucket. UpdateAlive calls UpdateDirectControlled for player-steered
 * characters and otherwise walks the character along _route. Both movement paths end in
 * UpdateBlendedMoveAnim, which sets the walk/jog/run blend and steps animation time by hand.
 * LastUpdateTime links frames: each call's dt is measured from the previous call's end.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using CoreLib;
using EasyPak;

namespace ZombieApocalypse
{
    public partial class Character : BasicModelObject
    {
        /// <summary>
        /// Picks the lower-body and upper-body animations for a character steered through the Hud,
        /// from the Hud's block and lock-on wishes and from what is already playing. Lower-body
        /// choice runs first, then the upper-body state machine in _directControlledUpperBodyState,
        /// then the aim blend.
        /// </summary>
        public void UpdateDirectControlled(float dts)
        {
            Hud hud = Hud.Instance;

            // Baseline lower-body pose: Block if blocking is wanted, otherwise Idle1. Later checks
            // may replace it.
            Animation wantedAnim = hud.WantBlock ? Animation.Block : Animation.Idle1;
            Target lockOnTarget = null;
            if (hud.WantLockOnTarget)
            {
                wantedAnim = hud.WantBlock ? Animation.Block : Animation.Aim;

                TileObject targetObject = hud.TargetObject;
                if (targetObject != null)
                {
                    // A lock-on target is only built when the Hud reports an object. Otherwise
                    // lockOnTarget stays null, and GetAimBlendAmount below receives null.
                    lockOnTarget = GetOrCreateTarget(targetObject);
                    lockOnTarget.OnVisible();
                }
            }

            // An unfinished damage reaction or attack keeps the current animation so it is not cut
            // short. The movement branch further down can still replace these choices, because
            // only an unfinished Kick is shielded from it.
            if (IsInDamageReactionAnim() && !AnimationPlayer.Finished)
            {
                wantedAnim = Animation;
            }

            if (Animation == Animation.Attack || Animation == Animation.Attack2)
            {
                if (!AnimationPlayer.Finished)
                {
                    wantedAnim = Animation;
                }
            }

            if (Animation == Animation.Kick && !AnimationPlayer.Finished)
            {
                wantedAnim = Animation.Kick;
            }
            else if (_movementSpeed > 0.01f)
            {
                wantedAnim = Animation.MoveForward;
                // When strafing is possible (locked on or facing a target), the move animation
                // depends on the angle between the travel direction and the facing. A diff in
                // [-45°, 45°] gives MoveForward, [-135°, -45°) gives MoveRight, (45°, 135°] gives
                // MoveLeft, and anything else gives MoveBackward. Example: facing north and moving
                // east gives a diff of about ±90°, which picks a sideways animation.
                if (hud.WantLockOnTarget || FaceTarget != null)
                {
                    float moveAngle = MathUtil.GetAngleFromDir(_velocityXZ, _facingAngle);
                    float diff = MathUtil.SignedAngleDiff(moveAngle, DesiredFacingAngle);
                    if (diff >= -MathHelper.PiOver4 && diff <= MathHelper.PiOver4)
                    {
                        wantedAnim = Animation.MoveForward;
                    }
                    else if (diff >= -MathHelper.PiOver4 * 3f && diff < -MathHelper.PiOver4)
                    {
                        wantedAnim = Animation.MoveRight;
                    }
                    else if (diff <= MathHelper.PiOver4 * 3f && diff > MathHelper.PiOver4)
                    {
                        wantedAnim = Animation.MoveLeft;
                    }
                    else
                    {
                        wantedAnim = Animation.MoveBackward;
                    }
                }
            }

            // The blend is only updated when the wanted animation is already playing or was
            // started successfully. If the start is refused, the previous animation keeps its
            // blend untouched.
            if (Animation == wantedAnim || TryStartDirectControlLowerBodyAnimation(wantedAnim))
            {
                UpdateBlendedMoveAnim(dts);
            }

            // Upper-body state machine. None follows the Hud's block and aim wishes. Kick, Attack,
            // Reload, Unequip and Equip wait for their animation to finish, then return to the
            // Block, Aim or CarryEquipment pose and reset the state to None.
            switch (_directControlledUpperBodyState)
            {
            case DirectControlledUpperBodyState.None:
                // During a damage reaction the upper body is only restarted once the reaction
                // finishes. Until then the reaction plays on both layers.
                if (IsInDamageReactionAnim())
                {
                    if( AnimationPlayer.Finished )
                        TryStartDirectControlUpperBodyAnimation(hud.WantLockOnTarget ? (hud.WantBlock ? Animation.Block : Animation.Aim) : Animation.CarryEquipment);
                }
                else if (UpperBodyAnimation == Animation.Aim && (!hud.WantLockOnTarget || hud.WantBlock) ||
                    UpperBodyAnimation == Animation.Block && (!hud.WantLockOnTarget || !hud.WantBlock) ||
                    (UpperBodyAnimation == Animation.CarryEquipment || UpperBodyAnimation == Animation.None) && (hud.WantLockOnTarget || hud.WantBlock))
                {
                    TryStartDirectControlUpperBodyAnimation(hud.WantBlock ? Animation.Block : hud.WantLockOnTarget ? Animation.Aim : Animation.CarryEquipment);
                }
                break;
            case DirectControlledUpperBodyState.Kick:
                // The kick state ends when the lower body has left the Kick animation, not when an
                // upper-body clip finishes.
                if (Animation != Animation.Kick)
                {
                    TryStartDirectControlUpperBodyAnimation(hud.WantBlock ? Animation.Block : hud.WantLockOnTarget ? Animation.Aim : Animation.CarryEquipment);
                    _directControlledUpperBodyState = DirectControlledUpperBodyState.None;
                }
                break;
            case DirectControlledUpperBodyState.Attack:
            case DirectControlledUpperBodyState.Reload:
            case DirectControlledUpperBodyState.Unequip:
                if (AnimationPlayer.UpperBodyFinished)
                {
                    // After a Molotov throw, if another Molotov cocktail is still in the
                    // inventory, an equip animation for it follows at once. The state moves to
                    // Equip instead of returning to None.
                    if (_directControlledUpperBodyState == DirectControlledUpperBodyState.Attack
                        && AnimationPlayer.UpperBodyAnim == AnimationManager.Instance.Get(Animation.Attack, AnimationVariation.MolotovCocktail))
                    {
                        Equipment molotovCocktail = Inventory.FindItemOfType(GameObjectType.MolotovCocktail);
                        if (molotovCocktail != null)
                        {
                            TryStartDirectControlUpperBodyAnimation(Animation.Equip, AnimationVariation.MolotovCocktail);
                            _directControlledUpperBodyState = DirectControlledUpperBodyState.Equip;
                            break;
                        }
                    }

                    // Finished attacking or reloading
                    TryStartDirectControlUpperBodyAnimation(hud.WantBlock ? Animation.Block : hud.WantLockOnTarget ? Animation.Aim : Animation.CarryEquipment);
                    _directControlledUpperBodyState = DirectControlledUpperBodyState.None;
                }
                break;
            case DirectControlledUpperBodyState.Equip:
                if (AnimationPlayer.UpperBodyFinished)
                {
                    // An Unequip that finishes inside the Equip state is followed by equipping
                    // DesiredEquipedItem, and the state stays Equip. The second completion (the
                    // Equip itself) falls through and returns to None. With no desired item, the
                    // state returns to None straight after the unequip.
                    if (UpperBodyAnimation == Animation.Unequip)
                    {
                        Equipment equipItem = DesiredEquipedItem;
                        if (equipItem != null)
                        {
                            TryStartDirectControlUpperBodyAnimation(Animation.Equip, equipItem.AnimationVariation);
                            break;
                        }
                    }

                    // Finished unequipping or equipping
                    TryStartDirectControlUpperBodyAnimation(hud.WantBlock ? Animation.Block : hud.WantLockOnTarget ? Animation.Aim : Animation.CarryEquipment);
                    _directControlledUpperBodyState = DirectControlledUpperBodyState.None;
                }
                break;
            }

            // Aim, Block and Attack upper bodies get a blend amount from AimAnim. That amount
            // depends on the lock-on target chosen above, which may be null.
            switch (UpperBodyAnimation)
            {
            case Animation.Aim:
            case Animation.Block:
            case Animation.Attack:
                float aimBlend = AimAnim.GetAimBlendAmount(this, lockOnTarget);
                AnimationPlayer.UpperBodyBlendAmount = aimBlend;
                break;
            }
        }

        /// <summary>
        /// Sets the walk/jog/run blend for the four directional move animations and advances their
        /// frame time by hand, scaled by speed. Any other animation is left alone.
        /// </summary>
        private void UpdateBlendedMoveAnim(float dts)
        {
            switch (Animation)
            {
            case Animation.MoveForward:
            case Animation.MoveBackward:
            case Animation.MoveRight:
            case Animation.MoveLeft:
                float blendAmount = 0f;
                float animSpeedMult = 1f;

                // The blend runs from -1 (walk) through 0 (jog) to 1 (run). Below WalkSpeed the
                // blend stays at -1 and playback slows instead: half of WalkSpeed plays the walk
                // at half rate. Example: if WalkSpeed were 2 and JogSpeed 4, a speed of 3 gives
                // (3-2)/(4-2)-1 = -0.5. Above RunSpeed the value goes past 1.
                if (_movementSpeed <= WalkSpeed)
                {
                    blendAmount = -1f;
                    animSpeedMult = _movementSpeed / WalkSpeed;
                }
                else if (_movementSpeed <= JogSpeed)
                {
                    blendAmount = (_movementSpeed - WalkSpeed) / (JogSpeed - WalkSpeed) - 1f;
                }
                else
                {
                    blendAmount = (_movementSpeed - JogSpeed) / (RunSpeed - JogSpeed);
                }

                AnimationPlayer.BlendAmount = blendAmount;

                // A HackyFrameOverride of float.MaxValue starts the manual clock at 0. After that,
                // time advances each frame by dts times the speed multiplier.
                if (AnimationPlayer.HackyFrameOverride == float.MaxValue)
                {
                    AnimationPlayer.HackyFrameOverride = 0f;
                }
                else
                {
                    float prevTime = AnimationPlayer.HackyFrameOverride;
                    float deltaTime = dts * animSpeedMult;
                    AnimationPlayer.HackyFrameOverride += deltaTime;

                    // Events are fired over the span just advanced, starting at the previous
                    // manual time, so that events tied to frames still trigger while time is
                    // driven by hand.
                    AnimationWrapper wrapper = AnimationPlayer._mainAnim.Anim;
                    wrapper.TriggerEvents(this,
                        System.TimeSpan.FromSeconds(prevTime),
                        System.TimeSpan.FromSeconds(deltaTime),
                        true,
                        false);
                }

                // Setting -1 forces the bone transforms to be recalculated after the blend or
                // frame time changes.
                _boneTransformsLastCalculatedInUpdateFrame = -1;
                break;
            }
        }

        /// <summary>
        /// Returns the object type of the first building queued in this survivor's build sub-goal.
        /// Returns Invalid when the goal is not a SurvivorGoal, there is no build sub-goal, or
        /// nothing is queued.
        /// </summary>
        public GameObjectType IsBuildingSomething()
        {
            SurvivorGoal goal = _goal as SurvivorGoal;
            if (goal != null)
            {
                BuildGoal buildGoal = goal.FindSubGoalByType(GoalType.BuildGoal) as BuildGoal;
                if (buildGoal != null && buildGoal.Buildings.Count > 0)
                {
                    return buildGoal.Buildings[0].GetGameObjectType();
                }
            }
            return GameObjectType.Invalid;
        }

        /// <summary>
        /// Counts the buildings queued in the survivor's build sub-goal, the same lookup as
        /// IsBuildingSomething. Returns 0 when any link in that lookup is missing.
        /// </summary>
        public int GetNumberOfQueuedBuildings()
        {
            SurvivorGoal goal = _goal as SurvivorGoal;
            if (goal != null)
            {
                BuildGoal buildGoal = goal.FindSubGoalByType(GoalType.BuildGoal) as BuildGoal;
                if (buildGoal != null && buildGoal.Buildings.Count > 0)
                {
                    return buildGoal.Buildings.Count;
                }
            }
            return 0;
        }

        /// <summary>
        /// Unlike the two methods above, this uses FindActiveGoal, so it only reports true while a
        /// build goal is active and places this character inside its building.
        /// </summary>
        public bool IsInsideBuildingUnderConstruction()
        {
            BuildGoal buildGoal = FindActiveGoal(GoalType.BuildGoal) as BuildGoal;
            if (buildGoal != null && buildGoal.IsInsideBuilding(this))
                return true;

            return false;
        }

        /// <summary>
        /// Being in combat always counts as important. Otherwise the current goal decides, and
        /// having no goal means false.
        /// </summary>
        public bool IsDoingSomethingTerriblyImportant()
        {
            if( InCombat )
                return true;

            if( _goal != null )
                return _goal.IsDoingSomethingTerriblyImportant();

            return false;
        }

        /// <summary>
        /// Guarding means being inside a building while also placed in the terrain.
        /// </summary>
        public bool IsGuarding()
        {
            return InsideBuilding != null && InTerrain;
        }

        public static bool GetVisibleThinkBucketDebug()
        {
            return VisibleThinkBucketDebug;
        }

        public static void SetVisibleThinkBucketDebug(bool on)
        {
            VisibleThinkBucketDebug = on;
        }

        /// <summary>
        /// Moves the character between the CharacterManager think-bucket lists according to its
        /// state. Dead applies when not alive, Visible when visible for update, InCombat when
        /// fighting, under attack or with queued speech, and Idle otherwise.
        /// </summary>
        private void UpdateThinkBucket()
        {
            ThinkPriority newThinkPriority = ThinkPriority.Dead;
            if (Alive)
            {
                if (IsVisibleForUpdate())
                {
                    newThinkPriority = ThinkPriority.Visible;
                }
                else if (InCombat || UnderAttackRefCount > 0 || QueuedSpeeches.Count > 0)
                {
                    newThinkPriority = ThinkPriority.InCombat;
                }
                else
                {
                    newThinkPriority = ThinkPriority.Idle;
                }
            }

            // Nothing changes when the bucket is already correct, so list membership stays stable
            // from frame to frame.
            if (newThinkPriority == ThinkPriorityBucket)
                return;

            Session session = Session.Instance;

            // Hysteresis
            // Delay moving to a higher priority bucket
            if (newThinkPriority < ThinkPriorityBucket && newThinkPriority != ThinkPriority.Dead
                && (session.Time - ThinkPriorityBucketTime) <= MinDropThinkPriorityBucketTime)
            {
                return;
            }

            // Only non-negative bucket values index a list. A negative value keeps the character
            // out of every list, so both Remove and Add are skipped for it.
            if ((int)ThinkPriorityBucket >= 0)
            {
                session.CharacterManager.ThinkBuckets[(int)ThinkPriorityBucket].Remove(this);
            }

            ThinkPriorityBucket = newThinkPriority;

            if ((int)ThinkPriorityBucket >= 0)
            {
                session.CharacterManager.ThinkBuckets[(int)ThinkPriorityBucket].Add(this);
            }
        }

        /// <summary>
        /// Per-frame entry point. dt is the session time since the previous Update, so the fade,
        /// survival and infection rates all scale with real elapsed game time rather than a fixed
        /// step.
        /// </summary>
        public void Update()
        {
            Session session = Session.Instance;

            TimeSpan dt = session.Time - LastUpdateTime;

            if (Fade != FadeTarget)
            {
                // A FadeTime of zero or less snaps Fade straight to FadeTarget. Otherwise
                // MathUtil.Delt moves Fade toward it with a step of dt/FadeTime.
                Fade = FadeTime > 0f ? MathUtil.Delt(Fade, FadeTarget, (float)dt.TotalSeconds / FadeTime) : FadeTarget;
            }

            if (Alive)
            {
                UpdateAlive(dt);
            }
            else if (InfectionProgression > 0f)
            {
                InfectionProgression += ZombificationRate * (float)dt.TotalSeconds;
                if (InfectionProgression >= 1f && (session.Time - TimeOfDeath) >= MinZombificationTime)
                {
                    Zombify();
                }
            }
            else if (SpawnedByCheatMenu && !IsVisibleInFogOfWar()
                && (session.Time - TimeOfDeath) >= TimeSpan.FromSeconds(60.0))
            {
                CheatMenu.DeleteObjectStatic(this);
            }

            if (Speaking != null)
            {
                if (Speaking.AnimationHash != 0)
                {
                    // The speech's animation hash is turned into an Animation by its index in
                    // AnimationNameHashes, minus one.
                    Animation speechAnim = (Animation)(AnimationManager.AnimationNameHashes.IndexOf(Speaking.AnimationHash) - 1);
                    // _speechAnimStarted goes 0 (not started), 1 (playing), 2 (finished). If
                    // something replaces the speech animation while it is at 1, it drops back to 0
                    // so the animation is retried. Reaching 2 needs the animation to have finished
                    // while still current.
                    if (_speechAnimStarted == 1 && Animation != speechAnim)
                        _speechAnimStarted = 0;

                    if (_speechAnimStarted == 0)
                        _speechAnimStarted = TryStartAnimation(speechAnim, Animation.CarryEquipment, Reaction.SpeechAnim) ? 1 : 0;

                    if (_speechAnimStarted == 1 && AnimFinished)
                        _speechAnimStarted = 2;
                }

                // A speech ends when its text time has elapsed and, if it has an animation, that
                // animation has also completed. A long animation therefore extends the speech.
                if ((session.Time - SpeechStartTime) >= StoryManager.GetSpeechTime(SpeakingText))
                {
                    if( Speaking.AnimationHash == 0 || _speechAnimStarted == 2 )
                        OnSpeechFinished(false);
                }
            }

            if (_voiceSoundInstance != null)
            {
                // A stopped voice instance is disposed and cleared. A playing one has its emitter
                // follow the eyes, converted by SoundManager.WorldScale.
                if (_voiceSoundInstance.State == SoundState.Stopped)
                {
                    _voiceSoundInstance.Dispose();
                    _voiceSoundInstance = null;
                }
                else
                {
                    _voiceEmitter.Position = EyePosition * SoundManager.WorldScale;
                }
            }

            UpdateVisibleTilesCache();

            // _oldPosition is taken after this frame's movement, so it holds the position reached
            // at the end of this Update.
            _oldPosition = _position;

            UpdateThinkBucket();

            // Stored last, so the next Update's dt covers the whole gap between the two calls.
            LastUpdateTime = session.Time;
        }

        /// <summary>
        /// Falls back to the current DesiredFacingAngle when there is no FaceTarget. Otherwise it
        /// uses the angle from Position to the target's aim point, with DesiredFacingAngle passed
        /// as the third argument.
        /// </summary>
        public float CalcDesiredFacingAngleFromFaceTarget()
        {
            if (FaceTarget == null)
            {
                return DesiredFacingAngle;
            }

            return MathUtil.GetAngleTo(Position, GetTargetAimPos(FaceTarget, true), DesiredFacingAngle);
        }

        /// <summary>
        /// Living-character simulation for one frame: survival factors and injuries first (any may
        /// kill and return early), then facing, movement, fatigue, aiming, fire effects and
        /// sparring checks.
        /// </summary>
        private void UpdateAlive(TimeSpan dt)
        {
            TimeSpan gameTime = Session.Instance.Time;

            float dts = (float)dt.TotalSeconds;

            // Survival factors are frozen until the character's tile is visible in the fog of war.
            // The frame on which it becomes visible still skips them, because this is an if/else
            // chain.
            if (DontSimulateSurvivalFactorsUntilDiscovered)
            {
                TerrainCoord tc = Tile;
                if (Terrain.Instance.FogOfWar.IsTileVisible(tc.X, tc.Y))
                {
                    DontSimulateSurvivalFactorsUntilDiscovered = false;
                }
            }
            else if (!Disappeared)
            {
                float bloodLossRate = 0f;
                float infectionRate = 0f;

                int bandageTotalSkillLevel = 0;
                int bandageEffectiveCount = 0;

                // Every burning injury adds burn damage, for zombies too, at the rate for their
                // kind. Non-burning injuries matter only for the living: the infection rate is the
                // highest of any injury, not the sum. Each unbandaged non-melee wound bleeds at
                // BloodLossRate, so two such wounds bleed at twice that rate.
                for (int i = 0; i < Injuries.Count; ++i)
                {
                    if (Injuries[i].Burning)
                    {
                        bloodLossRate += Zombie ? ZombieBurningDamageRate : BurningDamageRate;

                        // Fire particles are spawned only when someone can see the character. The
                        // burn position is stored in bone space and carried into the world by the
                        // bone's current transform.
                        if (IsVisibleInAnyView())
                        {
                            if (_fireEffect == null)
                            {
                                _fireEffect = FireEffect.Spawn(GetBoundingBoxCentre());
                            }

                            Matrix boneMatrix = GetBoneTransform(Injuries[i].Bone);
                            Vector3 burningWorldPos = Vector3.Transform(Injuries[i].PosInBoneSpace, boneMatrix);
                            _fireEffect.AddFireParticle(gameTime, burningWorldPos);
                        }

                        // A burning injury stops burning once BurnoutTime has passed since
                        // InjuryTime. Injuries holds values, so the result of Burnout is written
                        // back into the list.
                        if (gameTime - Injuries[i].InjuryTime >= BurnoutTime)
                        {
                            Injuries[i] = Injuries[i].Burnout();
                        }
                    }
                    else if (!Zombie)
                    {
                        infectionRate = Math.Max(infectionRate, Injuries[i].GetInfectionProgressionRate());

                        if (Injuries[i].Bandaged)
                        {
                            // A bandaged injury is removed once its heal time has passed and its
                            // InfectionType converts to 0. The index is stepped back so the
                            // element shifted into slot i is not skipped.
                            if (gameTime >= Injuries[i].BandagedHealTime && ((int)Injuries[i].InfectionType == 0))
                            {
                                Injuries.RemoveAt(i);
                                --i;
                                continue;
                            }

                            bandageTotalSkillLevel += Injuries[i].BandagedSkillLevel;
                            ++bandageEffectiveCount;
                        }
                        else if (Injuries[i].Type != InjuryType.Melee)
                        {
                            bloodLossRate += BloodLossRate;
                        }
                    }
                }

                if (bloodLossRate == 0f)
                {
                    if (BloodLoss > 0f)
                    {
                        // Blood recovers only while nothing bleeds or burns. The rate scales with
                        // the average skill of the effective bandages, or 5 when none apply.
                        // Example: bandages applied at skill 3 and 5 give 4, so recovery runs at 4
                        // times BloodLossRecoverRate.
                        float skillLevel = bandageEffectiveCount > 0 ? ((float)bandageTotalSkillLevel / (float)bandageEffectiveCount) : 5f;
                        BloodLoss = Math.Max(BloodLoss - BloodLossRecoverRate * skillLevel * dts, 0f);
                    }
                }
                else
                {
                    // The player's own character gets at least the blood-loss vignette while
                    // losing blood.
                    if (this == Session.Instance.ControlledCharacter)
                        Hud.Instance.VignetteAmount = Math.Max(Hud.Instance.VignetteAmount, Hud.DamageVignetteAmountWhenLosingBlood);

                    ApplyBloodLoss(bloodLossRate * dts, 0f, Vector3.Zero, Vector3.Zero);

                    // ApplyBloodLoss can kill. The rest of the frame is skipped for a character
                    // that just died.
                    if (!Alive)
                        return;
                }

                InfectionProgression += infectionRate * dts;
                // Infection is clamped at 1 and kills. This path does not return, so the rest of
                // the frame still runs.
                if (InfectionProgression >= 1f)
                {
                    InfectionProgression = 1f;
                    OnDie(0f, Vector3.Zero, Vector3.Zero);
                }

                // Hunger, thirst and sleep run only for a living non-zombie that has joined a
                // community and has no scripted marker. A follower whose squad leader is
                // player-controllable skips them, unless it is player-controllable itself.
                if (!Zombie && !DontSimulateSurvivalFactorsUntilJoinCommunity && ScriptedGoalMarker == null
                    && (!CanFollowPlayer || IsControllableByPlayer() || SquadLeader == null || !SquadLeader.IsControllableByPlayer()))
                {
                    float metabolism = 1f;
                    // High blood sugar speeds up hunger and thirst: metabolism rises linearly from
                    // 1 at the hyperglycemia level to 1.5 at the die level.
                    if (BloodSugar >= BloodSugarHyperglycemiaLevel)
                        metabolism += 0.5f * (BloodSugar - BloodSugarHyperglycemiaLevel) / (BloodSugarDieLevel - BloodSugarHyperglycemiaLevel);

                    Hunger += dts * metabolism;
                    if (Hunger >= HungerDieTime)
                    {
                        Hunger = HungerDieTime;
                        OnDie(0f, Vector3.Zero, Vector3.Zero);
                        return;
                    }

                    Thirst += dts * metabolism;
                    if (Thirst >= ThirstDieTime)
                    {
                        Thirst = ThirstDieTime;
                        OnDie(0f, Vector3.Zero, Vector3.Zero);
                        return;
                    }

                    bool wantSleep = CanSleep();
                    // A change in sleep state marks the story conditions dirty, so conditions that
                    // depend on sleeping are re-evaluated.
                    if (Sleeping != wantSleep)
                        StoryManager.Instance.SetConditionsDirty();

                    Sleeping = wantSleep;
                    if (Sleeping)
                    {
                        SleepDeprivation = Math.Max(0f, SleepDeprivation - dts * SleepRecoverRate);
                    }
                    else
                    {
                        SleepDeprivation += dts;
                        if (SleepDeprivation >= SleepDeprivationDieTime)
                        {
                            SleepDeprivation = SleepDeprivationDieTime;
                            OnDie(0f, Vector3.Zero, Vector3.Zero);
                            return;
                        }
                    }
                }
            }

            // Walking, jogging or running while carrying more than MaxInventoryWeightAtMaxStrength
            // builds Strength in proportion to the excess weight and the time. Bitten and hugged
            // animations keep facing locked to the partner: face to face for front and pinned
            // bites, the same direction for rear bites.
            switch (Animation)
            {
            case Animation.WalkForward:
            case Animation.WalkBackward:
            case Animation.WalkLeft:
            case Animation.WalkRight:
            case Animation.JogForward:
            case Animation.JogBackward:
            case Animation.JogLeft:
            case Animation.JogRight:
            case Animation.Run:
                Skillset.AddProgress(this, SkillType.Strength, Math.Max(0f, CachedInventoryWeight - MaxInventoryWeightAtMaxStrength) * FitnessProgressionRateForEachExtraPoundCarriedPerSecond * dts);
                break;
            case Animation.BittenFrontStruggle:
            case Animation.BittenFrontFree:
            case Animation.BittenPinnedStruggle:
            case Animation.BittenPinnedFree:
            case Animation.Hugged:
                if (InteractionCharacter != null)
                    DesiredFacingAngle = InteractionCharacter.DesiredFacingAngle + MathHelper.Pi;
                break;
            case Animation.BittenRearStruggle:
            case Animation.BittenRearFree:
                if (InteractionCharacter != null)
                    DesiredFacingAngle = InteractionCharacter.DesiredFacingAngle;
                break;
            }

            // A FaceTarget overrides any facing set above.
            if (FaceTarget != null)
            {
                DesiredFacingAngle = CalcDesiredFacingAngleFromFaceTarget();
            }

            if (_directControlled)
            {
                UpdateDirectControlled(dts);
            }
            else
            {
                // Characters not under direct control have their speed reset here. The route code
                // below sets it again when a movement type is active.
                _movementSpeed = 0f;
            }

            if (_facingAngle != DesiredFacingAngle)
            {
                // Turning is limited to RotSpeed radians per second. The world transform and
                // bounds are rebuilt only on frames when the facing actually changed.
                _facingAngle = MathUtil.AngleStep(_facingAngle, DesiredFacingAngle, RotSpeed * dts);
                UpdateWorldTransformAndBounds();
            }

            AnimationPlayer.TriggerEvents(this, dt);

            // Route following toward _route[0], the next tile centre. The movement type picks the
            // animation. Run falls back to jog once fatigue minus adrenaline reaches 1, and
            // JogAndAim strafes relative to FaceTarget.
            if (_movementType != MovementType.None)
            {
                Terrain terrain = Terrain.Instance;

                _movementSpeed = PickAIMovementSpeed(_movementType);
                // waypointSpeed is the distance covered this frame. When the waypoint is no
                // farther than that, moveDir keeps the current forward direction.
                float waypointSpeed = _movementSpeed * dts;

                Vector3 targetPos = terrain.GetTileCentrePos(_route[0]);
                Vector2 diff = new Vector2(targetPos.X - _position.X, targetPos.Z - _position.Z);
                float distSqrd = diff.Length();
                Vector2 moveDir = MathUtil.ToXZ(Forward);
                if (distSqrd > waypointSpeed)
                {
                    moveDir = diff / distSqrd;
                }

                // Heading angle for the move direction, with both components negated. It becomes
                // DesiredFacingAngle when moving without strafing.
                float moveAngle = (float)Math.Atan2(-moveDir.X, -moveDir.Y);

                Animation anim = Animation.WalkForward;
                Animation upperBodyAnim = Animation.CarryEquipment;

                switch (_movementType)
                {
                    case MovementType.Walk:
                        anim = GetWalkInjuredAnim();
                        break;
                    case MovementType.Jog:
                        anim = Animation.JogForward;
                        break;
                    case MovementType.Run:
                        anim = GetFatigueMinusAdrenaline() < 1f ? Animation.Run : Animation.JogForward;
                        break;
                    case MovementType.JogAndAim:
                        if (FaceTarget != null)
                        {
                            // Same ±45° and ±135° bands as the direct-control code, but a negative
                            // diff maps to JogLeft and a positive one to JogRight. An upper-body
                            // Attack is kept, otherwise the upper body aims.
                            float diff2 = MathUtil.SignedAngleDiff(moveAngle, DesiredFacingAngle);
                            if (diff2 >= -MathHelper.PiOver4 && diff2 <= MathHelper.PiOver4)
                            {
                                anim = Animation.JogForward;
                            }
                            else if (diff2 >= -MathHelper.PiOver4 * 3f && diff2 < -MathHelper.PiOver4)
                            {
                                anim = Animation.JogLeft;
                            }
                            else if (diff2 <= MathHelper.PiOver4 * 3f && diff2 > MathHelper.PiOver4)
                            {
                                anim = Animation.JogRight;
                            }
                            else
                            {
                                anim = Animation.JogBackward;
                            }
                            upperBodyAnim = _upperBodyAnimation == Animation.Attack ? Animation.Attack : Animation.Aim;
                        }
                        else
                        {
                            anim = Animation.JogForward;
                        }
                        break;
                }

                // Position only advances when the wanted animation pair is already playing or
                // starts successfully. A refused start leaves the character in place for that
                // frame.
                if ((Animation == anim && _upperBodyAnimation == upperBodyAnim) || TryStartAnimation(anim, upperBodyAnim, Reaction.Movement))
                {
                    if (distSqrd > waypointSpeed)
                    {
                        if (_movementType != MovementType.JogAndAim || FaceTarget == null)
                        {
                            DesiredFacingAngle = moveAngle;
                        }

                        // Avoidance adds the direction rotated 90° to the side, (y, -x), and
                        // renormalises, so the path bends 45° for one frame. The flag is consumed
                        // here.
                        if (WantAvoidance)
                        {
                            moveDir += new Vector2(moveDir.Y, -moveDir.X);
                            moveDir.Normalize();
                            WantAvoidance = false;
                        }

                        AddVelocityXZ(waypointSpeed * moveDir, true);
                    }
                    else if (distSqrd > 0.01f)
                    {
                        AddVelocityXZ(diff, true);
                    }
                    else
                    {
                        // Close enough: the character snaps to the tile centre and the waypoint is
                        // popped. The pop holds the terrain object's monitor, so it is serialised
                        // with other code that locks Terrain.Instance. haveTerrain ensures Exit
                        // runs only if Enter succeeded.
                        SetPosition(targetPos.X, targetPos.Z);
                        bool haveTerrain = false;
                        try
                        {
                            Monitor.Enter(terrain, ref haveTerrain);
                            _route.RemoveAt(0);
                        }
                        finally
                        {
                            if (haveTerrain)
                                Monitor.Exit(terrain);
                        }

                        if (IsFinishedRoute())
                        {
                            Animation idleAnim = Animation.Idle1;
                            Animation combatHold = Animation.CarryEquipment;
                            // At the end of a JogAndAim route with a target, the character settles
                            // into Aim with an empty upper layer instead of Idle1 with
                            // CarryEquipment.
                            if (_movementType == MovementType.JogAndAim && FaceTarget != null)
                            {
                                idleAnim = Animation.Aim;
                                combatHold = Animation.None;
                            }

                            _movementType = MovementType.None;

                            TryStartAnimation(idleAnim, combatHold, Reaction.None);
                        }
                    }
                }

                // Called on every frame with a movement type, but it only acts on the Move
                // animations.
                UpdateBlendedMoveAnim(dts);
            }

            // Adrenaline decays linearly and reaches 0 after AdrenalineTimeout seconds from full
            // (1).
            Adrenaline = Math.Max(Adrenaline - dts / AdrenalineTimeout, 0f);

            float minFatigue = GetMinFatigue();
            // Fatigue never drops below GetMinFatigue(). Every recovery branch below clamps to
            // that floor.
            Fatigue = Math.Max(Fatigue, minFatigue);

            switch (Animation)
            {
            case Animation.Run:
                ApplyFatiguePenalty(RunningFatigueRate * dts);
                break;
            case Animation.MoveForward:
            case Animation.MoveBackward:
            case Animation.MoveLeft:
            case Animation.MoveRight:
                // Direct-control movement tires the character only above jog speed. The 0.001
                // margin lets exactly jog speed count as recovering.
                if (_movementSpeed < JogSpeed + 0.001f)
                {
                    Fatigue = Math.Max(Fatigue - FatigueRecoverRate * dts, minFatigue);
                }
                else
                {
                    ApplyFatiguePenalty(RunningFatigueRate * dts);
                }
                break;
            case Animation.BittenFrontStruggle:
            case Animation.BittenFrontFree:
            case Animation.BittenRearStruggle:
            case Animation.BittenRearFree:
            case Animation.BittenPinnedStruggle:
            case Animation.BittenPinnedFree:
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
                // Bite and bitten animations neither tire nor rest the character. Fatigue is
                // frozen during them.
                break;
            default:
                Fatigue = Math.Max(Fatigue - FatigueRecoverRate * dts, minFatigue);
                break;
            }

            // Aiming counts if either the full-body or the upper-body animation is Aim or Attack.
            bool isAiming = false;
            switch (Animation)
            {
            case Animation.Aim:
            case Animation.Attack:
                isAiming = true;
                break;
            }

            switch (UpperBodyAnimation)
            {
            case Animation.Aim:
            case Animation.Attack:
                isAiming = true;
                break;
            }

            if (isAiming && EquipedItem is Gun)
            {
                Gun gun = EquipedItem as Gun;
                if (Hud.Instance.HintManager.CurrentHint == Hint.ShootSignLowAccuracy)
                {
                    // While this hint shows, accuracy is pinned at 0.
                    AimingAccuracy = 0f;
                }
                else if (_movementSpeed == 0f)
                {
                    // Accuracy builds only while standing still with the target in gun range. Out
                    // of range it neither rises nor resets.
                    float aimRange = gun.GetRangeIncludingEffects(this);
                    TileObject tgtObject = null;
                    if (DirectControlled)
                    {
                        tgtObject = Hud.Instance.WantLockOnTarget ? Hud.Instance.TargetObject : null;
                    }
                    else if (FaceTarget != null)
                    {
                        tgtObject = FaceTarget.Object;
                    }

                    if (tgtObject != null)
                    {
                        Vector2 aimDiff = tgtObject.PosXZ - PosXZ;
                        if (aimDiff.LengthSquared() <= aimRange * aimRange)
                        {
                            // Firearms skill on a 0–5 scale maps linearly from the gun's max aim
                            // time to its min aim time. Aiming for the head, or at a character
                            // inside a building, each double it. Example: an aim time of 2 s with
                            // both apply becomes 8 s, so accuracy gains dts/8 per frame.
                            float skillLevel = GetSkillLevelWithEffects(SkillType.Firearms) / 5f;
                            float aimTime = MathHelper.Lerp(gun.GetMaxAimTime(), gun.GetMinAimTime(), skillLevel);
                            if (DirectControlled && Hud.Instance.TargetBodyLocationToAimFor == TargettableBodyLocation.Head)
                                aimTime *= 2f;
                            Character tgtChar = tgtObject as Character;

                            if (tgtChar != null)
                            {
                                if (tgtChar.InsideBuilding != null)
                                {
                                    aimTime *= 2f;
                                }
                            }
                            AimingAccuracy = Math.Min(1f, AimingAccuracy + dts / aimTime);
                        }
                    }
                }
                else
                {
                    // Moving while aiming a gun lowers accuracy through ApplyAimingPenalty.
                    ApplyAimingPenalty(gun.GetAimPenaltyWhenMoving() * dts);
                }
            }
            else
            {
                // Not aiming a gun resets accuracy, so each new aim starts from 0.
                AimingAccuracy = 0f;
            }

            // A held Molotov cocktail burns at the hand. The position comes from
            // Gun.GetWorldMuzzlePos with a fixed local offset, and it shares _fireEffect with
            // burning injuries.
            MolotovCocktail activeMc = EquipedItem as MolotovCocktail;
            if (activeMc != null && InTerrain && IsVisibleInAnyView())
            {
                if (_fireEffect == null)
                {
                    _fireEffect = FireEffect.Spawn(GetBoundingBoxCentre());
                }

                Vector3 fireHandPos = Gun.GetWorldMuzzlePos(this, new Vector3(-0.8f, -0.05f, 1.5f));
                _fireEffect.AddFireParticle(gameTime, fireHandPos);
            }

            // The effect's source follows the character each frame. The reference is dropped once
            // the effect is no longer in the terrain, so a later frame spawns a fresh one.
            if (_fireEffect != null)
            {
                _fireEffect.SetSourcePos(GetBoundingBoxCentre());
                if (!_fireEffect.InTerrain)
                {
                    _fireEffect = null;
                }
            }

            // Sparring is judged only for AI characters with no fisticuffs outcome already queued
            // and no pending boxing-match events, so an outcome is announced once.
            if (SparringPartner != null && !IsControllableByPlayer()
                && !HasQueuedSpeechOfType(SpeechSituation.FisticuffsYouRanAway)
                && !HasQueuedSpeechOfType(SpeechSituation.FisticuffsYouWin)
                && !HasQueuedSpeechOfType(SpeechSituation.FisticuffsIWin)
                && !StoryManager.Instance.HasQueuedBoxingMatchEvents(this))
            {
                // Only the first matching outcome is checked. Running out of FisticuffsCancelDist
                // comes first, then this character's blood loss reaching the threshold while at
                // least the partner's, then the reverse. When a speech is found it is queued with
                // the partner and the frame ends. If none is found, nothing else happens this
                // frame.
                if ((SparringPartner.PosXZ - PosXZ).LengthSquared() >= FisticuffsCancelDist * FisticuffsCancelDist)
                {
                    Speech speech = StoryManager.Instance.GetSpeechForSituation(this, SparringPartner, SpeechSituation.FisticuffsYouRanAway);
                    if (speech != null)
                    {
                        PushQueuedSpeech(speech, SparringPartner);
                        return;
                    }
                }
                else if (BloodLoss >= FisticuffsWinBloodLoss && BloodLoss >= SparringPartner.GetBloodLoss())
                {
                    Speech speech = StoryManager.Instance.GetSpeechForSituation(this, SparringPartner, SpeechSituation.FisticuffsYouWin);
                    if (speech != null)
                    {
                        PushQueuedSpeech(speech, SparringPartner);
                        return;
                    }
                }
                else if (SparringPartner.BloodLoss >= FisticuffsWinBloodLoss && SparringPartner.GetBloodLoss() >= BloodLoss)
                {
                    Speech speech = StoryManager.Instance.GetSpeechForSituation(this, SparringPartner, SpeechSituation.FisticuffsIWin);
                    if (speech != null)
                    {
                        PushQueuedSpeech(speech, SparringPartner);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Creates, releases or refreshes the character's fog-of-war visibility cache each frame. A
        /// new cache is registered with Terrain.Instance.FogOfWar.VisibleTilesCaches so its tiles
        /// count as revealed.
        /// </summary>
        public void UpdateVisibleTilesCache()
        {
            // Only non-zombie members of the Player community reveal map tiles. The dead keep
            // revealing for LoseFogOfWarAfterDeathTime after death.
            bool wantCache = Community != null && Community.CommunityType == CommunityType.Player && !Zombie
                && (Alive || (Session.Instance.Time - TimeOfDeath) < LoseFogOfWarAfterDeathTime);

            if (VisibleTilesCache == null && wantCache)
            {
                VisibleTilesCache = new VisibleTilesCache();
                Terrain.Instance.FogOfWar.VisibleTilesCaches.Add(VisibleTilesCache);
            }
            else if (VisibleTilesCache != null && !wantCache && !VisibleTilesCache.Recalculating)
            {
                Terrain.Instance.FogOfWar.VisibleTilesCaches.Remove(VisibleTilesCache);
                VisibleTilesCache.RemoveRefs();
                VisibleTilesCache = null;
            }

            // A dirty cache starts a threaded recalculation from the current tile and sight range.
            // The Recalculating check keeps it to one recalculation at a time.
            if (VisibleTilesCache != null && VisibleTilesCache.Dirty && !VisibleTilesCache.Recalculating)
            {
                VisibleTilesCache.StartThreadedReCalculate(Tile, GetSightRange());
            }
        }
    }
}
