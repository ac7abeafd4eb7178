/*
 * Handles how this part of a Character takes harm and what follows from it: keeping certain items,
 * pricing bandaging, taking damage from melee, bullets, explosions, fire and zombie bites,
 * ragdolling, dying and rising again as a zombie. Each hit entry point finds a bone and hit
 * position and passes into the long OnDamaged overload. That overload scales damage through
 * GetModifiedDamageToMe, records or merges an Injury, and applies it through ApplyBloodLoss. When
 * BloodLoss reaches 1, ApplyBloodLoss calls OnDie, and Zombify can later revive a corpse whose
 * injuries carry an infection. ApplyRagdoll decides from the damage of recent injuries whether a
 * surviving hit knocks the character down.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    public partial class Character : BasicModelObject
    {
        /// <summary>
        /// Returns WantToKeepMe when a living story character holds an item tied to them, checking
        /// one item type at a time. Some characters keep their item even when player-controlled,
        /// others only while not controllable by the player. After that, any item the character
        /// likes as a gift is kept, and giving up the best backpack is refused if the remaining
        /// load would exceed the capacity left without it. Every other case returns CanTransfer.
        /// </summary>
        public override CantTransferReason CanTransferEquipmentAway(Equipment item)
        {
            // Insulin is kept by one living character whether or not the player controls them, and
            // by three others only while they are not player-controllable.
            Insulin ins = item as Insulin;
            if (ins != null)
            {
                if (_uniqueID == UNIQUEID_AliceIvers && Alive) return CantTransferReason.WantToKeepMe;
                else if ((_uniqueID == UNIQUEID_JohnnyCasey || _uniqueID == UNIQUEID_JosephineJackson || _uniqueID == UNIQUEID_SamDeetz) &&
                    Alive && !IsControllableByPlayer())
                    return CantTransferReason.WantToKeepMe;
            }

            Toolbox tb = item as Toolbox;
            if (tb != null)
            {
                // Only the last toolbox is held back, and only until the fence quest is completed;
                // a character with two or more toolboxes can still hand one over.
                if (_uniqueID == UNIQUEID_IshamSeely && Alive && 
                    !StoryManager.Instance.IsQuestCompleted(ActiveQuest.QUEST_BuildFence) && Inventory.CountItemsOfType(GameObjectType.Toolbox) == 1)
                    return CantTransferReason.WantToKeepMe;
            }

            SilverLocket silverLocket = item as SilverLocket;
            if (silverLocket != null)
            {
                if (_uniqueID == UNIQUEID_AnnieDillinger && Alive) return CantTransferReason.WantToKeepMe;
            }

            BlackButteKey bbk = item as BlackButteKey;
            if (bbk != null)
            {
                if (_uniqueID == UNIQUEID_KitWakeman && Alive) return CantTransferReason.WantToKeepMe;
            }

            // The remaining keys are each held by one character only while alive and not
            // controllable by the player, whereas the locket and the key above are kept even under
            // player control.
            HollowRockFarmKey hrfk = item as HollowRockFarmKey;
            if (hrfk != null)
            {
                if (_uniqueID == UNIQUEID_KateBarlow && Alive && !IsControllableByPlayer()) return CantTransferReason.WantToKeepMe;
            }

            CactusSpringsPoliceStationKey cspsk = item as CactusSpringsPoliceStationKey;
            if (cspsk != null)
            {
                if (_uniqueID == UNIQUEID_RachaelScull && Alive && !IsControllableByPlayer()) return CantTransferReason.WantToKeepMe;
            }

            BuckeyeHospitalKey bhk = item as BuckeyeHospitalKey;
            if (bhk != null)
            {
                if (_uniqueID == UNIQUEID_JosephineJackson && Alive && !IsControllableByPlayer()) return CantTransferReason.WantToKeepMe;
            }

            PequenoPharmacyKey ppk = item as PequenoPharmacyKey;
            if (ppk != null)
            {
                if (_uniqueID == UNIQUEID_AmeliaMurphy && Alive && !IsControllableByPlayer()) return CantTransferReason.WantToKeepMe;
            }

            RedSandsHospitalKey rshk = item as RedSandsHospitalKey;
            if (rshk != null)
            {
                if (_uniqueID == UNIQUEID_BudAnderson && Alive && !IsControllableByPlayer()) return CantTransferReason.WantToKeepMe;
            }

            JohnnyCaseyHouseKey jchk = item as JohnnyCaseyHouseKey;
            if (jchk != null)
            {
                if (_uniqueID == UNIQUEID_JohnnyCasey && Alive && !IsControllableByPlayer()) return CantTransferReason.WantToKeepMe;
            }

            LosCerosPrisonKey lcpk = item as LosCerosPrisonKey;
            if (lcpk != null)
            {
                if (_uniqueID == UNIQUEID_FelipeEspinosa && Alive && !IsControllableByPlayer()) return CantTransferReason.WantToKeepMe;
            }

            MonkeyWrenchPharmacyKey mwpk = item as MonkeyWrenchPharmacyKey;
            if (mwpk != null)
            {
                if (_uniqueID == UNIQUEID_JuanitaBaca && Alive && !IsControllableByPlayer()) return CantTransferReason.WantToKeepMe;
            }

            // Checked after the item-specific rules, so any living character keeps a liked gift,
            // player-controlled or not.
            if (Alive && LikesGift(item.GetGameObjectType()))
                return CantTransferReason.WantToKeepMe;

            // If we're trying to give away a backpack, make sure there will still be enough space for all the other items
            if (item is Backpack && Alive && item == Inventory.GetBestBackpack(GetSkillLevelWithEffects(SkillType.Strength)))
            {
                // Only the backpack that GetBestBackpack picks at the current effective strength
                // is checked, so any other backpack can be given away freely. maxWeight is the
                // capacity computed as if this backpack were gone, and itemWeight is the weight of
                // everything else carried. For example, a capacity of 20 against 24 of other items
                // gives SourceTooHeavyWithoutMe.
                float maxWeight = GetMaxInventoryWeightIgnoringBackpack(item);
                float itemWeight = Inventory.GetWeightIgnoringItem(item);

                if (maxWeight < itemWeight)
                    return CantTransferReason.SourceTooHeavyWithoutMe;
                else
                    return CantTransferReason.CanTransfer;
            }

            return CantTransferReason.CanTransfer;
        }

        /// <summary>
        /// Prices bandaging for the given character. It is free within the same non-null community.
        /// Otherwise it is five times the lower of this character's effective Medicine skill and
        /// its best bandage level, cut by the two discounts from CalcApprovalRating treated as
        /// percentages, plus Bandages.Price, truncated to an int.
        /// </summary>
        public int GetPriceToBandage(Character character)
        {
            // We're happy to do this for free, otherwise if we end up having to pay it'll annoy the player
            if (Community != null && Community == character.Community)
                return 0;

            // Example: Medicine 3 and a best bandage level of 2 give min 2 times 5 = 10. Discounts
            // of 20 and 10 then give 10 × 0.8 × 0.9 = 7.2 before the base price is added.
            float temp = (float)Math.Min(GetSkillLevelWithEffects(SkillType.Medicine), Inventory.FindHighestBandageLevel()) * 5.0f;
            float approvalRatingMultiplier, maxMultiplier;
            CalcApprovalRating(character, out approvalRatingMultiplier, out maxMultiplier);
            temp *= (100.0f - approvalRatingMultiplier) / 100.0f;
            temp *= (100.0f - maxMultiplier) / 100.0f;
            temp += Bandages.Price;

            return (int)temp;
        }

        /// <summary>
        /// Linear scan that returns true on the first memory whose type, actor and object all match
        /// the arguments, and false for an empty list.
        /// </summary>
        public bool HasMemory(MemoryType memoryType, Character actor, Character obj)
        {
            for (int i = 0; i < Memories.Count; ++i)
            {
                if (Memories[i].Type == memoryType && Memories[i].Actor == actor && Memories[i].Object == obj) return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a living character into a corpse. Ragdollify runs while Alive is still true, so
        /// the reaction becomes Reaction.Die rather than FinalDie. Alive and TimeOfDeath are then
        /// set together under the terrain lock. After community notice and a death sound or speech,
        /// a few specific characters trigger story effects, and quest conditions are marked dirty
        /// last so they see the new count of living characters.
        /// </summary>
        public void OnDie(float hitRadius, Vector3 hitPos, Vector3 force) // Can be called with a zero hitRadius
        {
            DirectControlled = false;

            // The sparring link is cleared on both sides, so neither character keeps pointing at
            // the other.
            if (SparringPartner != null)
            {
                SparringPartner.SetSparringPartner(null);
                SparringPartner = null;
            }

            ClearVelocityXZ(false);

            Ragdollify(hitRadius, hitPos, force);
            SetRole(Role.None);
            Goal = null;
            if (SquadLeader != null) Follow(null, false);
            // Locking on Terrain.Instance makes Alive and TimeOfDeath change as one step for any
            // code that holds the same lock while reading them.
            lock(Terrain.Instance)
            {
                Alive = false;
                TimeOfDeath = Session.Instance.Time;
            }
            Fatigue = 0.0f;
            Adrenaline = 0.0f;

            if (Community != null) Community.OnMemberDied(this);

            if (Zombie)
                PlayVoiceSoundFromList(SoundManager.ZombieDieSounds);
            else
            {
                // Only non-zombies look up a death line, and SpeakingText is checked only if Speak
                // actually started the line.
                CoreLib.Speech saySpeechOnDeath = StoryManager.Instance.GetSpeechForSituation(this, null, CoreLib.SpeechSituation.Death);
                if (saySpeechOnDeath != null)
                {
                    if (Speak(saySpeechOnDeath))
                    {
                        // Hack, skip very short death lines
                        if (SpeakingText.Length <= 16)
                            SkipSpeech(true);
                    }
                }
            }

            // Shouldn't really know about these specific characters... but it'd be a hassle to add new behaviours to speechsituations for this
            if (_uniqueID == UNIQUEID_CorneliusChacon)
            {
                // The character-specific branches form one else-if chain, so at most one of these
                // story effects runs per death. One character adds a head item to its own
                // inventory, and another activates the game-over event bucket.
                CorneliusHead head = new CorneliusHead();
                head.Init();
                Inventory.Add(this, head);
            }
            else if (_uniqueID == UNIQUEID_FelipeEspinosa)
            {
                // Search Felipe for Notepad quest
                if (StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_SpyOnLosCeros) && !StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_TheValley))
                    StoryManager.Instance.DiscoverQuest(ActiveQuest.QUEST_SearchFelipeForNotepad);
            }
            else if (_uniqueID == UNIQUEID_ClaraAllison && StoryManager.Instance.GetVariable(VAR_LearnedAboutVaccine) == 0.0f && StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_TheValley))
            {
                // Search administrator quest
                StoryManager.Instance.DiscoverQuest(ActiveQuest.QUEST_SearchAdministrator);
            }
            else if (_uniqueID == UNIQUEID_JoeWheeler)
            {
                // Game over
                StoryManager.Instance.ActivateEventBucket(EVENTBUCKET_GameOver);
            }

            StoryManager.Instance.SetConditionsDirty(); // number of alive people may have changed
            // Markers are refreshed only when the current quest has a non-empty SubQuests list,
            // and the null checks let this line run with no current quest.
            if (StoryManager.Instance.CurrentQuest != null && StoryManager.Instance.CurrentQuest.Quest.SubQuests != null && StoryManager.Instance.CurrentQuest.Quest.SubQuests.Count > 0) StoryManager.Instance.RefreshQuestMarkers();
        }

        /// <summary>
        /// Leaves any building first, then hands the body to the animation player's ragdoll,
        /// passing the last frame's movement (_position - _oldPosition) as its starting motion. All
        /// animation state is reset. The reaction is Die while Alive is still true, as in OnDie and
        /// in knockdowns from OnDamaged, and FinalDie otherwise.
        /// </summary>
        public void Ragdollify(float hitRadius, Vector3 hitPos, Vector3 force) // Can be called with zero radius
        {
            if (InsideBuilding != null)
                InsideBuilding.OnCharacterLeave(this, false, true);

            _animationPlayer.Ragdollify(this, hitRadius, hitPos, force, _position - _oldPosition);

            _animation = Animation.None;
            _upperBodyAnimation = Animation.None;
            _reaction = Alive ? Reaction.Die : Reaction.FinalDie;
            _directControlledUpperBodyState = DirectControlledUpperBodyState.None;
            InteractionCharacter = null; // In case we were infected by a zombie under a building, we don't want to snap up into the building collision
        }

        /// <summary>
        /// Brings a ragdolled body back to animation by blending into a full-body GetUp and an
        /// upper-body CarryEquipment that share one picked variation. Zombify relies on this to
        /// stand a revived corpse up.
        /// </summary>
        public void RecoverFromRagdoll()
        {
            AnimationVariation variation = PickAnimationVariation(AnimationVariation.Count);
            _animationPlayer.TransitionFromRagdollToAnim(AnimationManager.Get(Animation.GetUp, variation),
                AnimationManager.Get(Animation.CarryEquipment, variation));
            _animation = Animation.GetUp;
            _upperBodyAnimation = Animation.CarryEquipment;
            _directControlledUpperBodyState = DirectControlledUpperBodyState.None;

            _reaction = Reaction.GetUp;
        }

        public bool IsRagdoll()
        {
            bool isRagdoll = (_animationPlayer.CurrentState == AnimationPlayer.State.Ragdoll);
            return isRagdoll;
        }

        /// <summary>
        /// IsRagdoll is true only in the Ragdoll state, while this is true for any animation player
        /// state other than plain Animation, the ragdoll state included.
        /// </summary>
        public bool IsRagdollOrProne()
        {
            bool isRagdollOrProne = (_animationPlayer.CurrentState != AnimationPlayer.State.Animation);
            return isRagdollOrProne;
        }

        /// <summary>
        /// Revives a dead character as a zombie if any injury carries an infection. The strain
        /// chosen is the highest InfectionType by integer value among all injuries. If there is
        /// none, the corpse stays dead and only InfectionProgression has been reset. Otherwise the
        /// zombie leaves its community, has BloodLoss cleared, gets a ZombieGoal and gets up from
        /// the ragdoll.
        /// </summary>
        public void Zombify() // Should only be called on a dead character
        {
            InfectionProgression = 0.0f;
            InfectionType infectionType = InfectionType.None;
            for (int i = 0; i < Injuries.Count; ++i)
                infectionType = (InfectionType)Math.Max((int)Injuries[i].InfectionType, (int)infectionType);
            if (infectionType == InfectionType.None)
                return;
            SetCommunity(null);
            Infection = infectionType;
            Alive = true;
            BloodLoss = 0.0f;
            Goal = new ZombieGoal();
            RecoverFromRagdoll();
            StoryManager.Instance.SetConditionsDirty();
        }

        /// <summary>
        /// Adds blood loss and returns how much was actually applied. If the total would reach 1,
        /// only the part up to 1 is counted and the character dies. For example, BloodLoss 0.8 plus
        /// a 0.5 hit returns 0.2, sets BloodLoss to 1 and calls OnDie. There is no Alive check
        /// here, and OnDamaged uses the returned amount for memories and skill progress.
        /// </summary>
        public float ApplyBloodLoss(float bloodLoss, float hitRadius, Vector3 hitPos, Vector3 force)
        {
            if (BloodLoss + bloodLoss >= 1.0f)
            {
                bloodLoss = 1.0f - BloodLoss;
                BloodLoss = 1.0f;
                OnDie(hitRadius, hitPos, force);
            }
            else BloodLoss += bloodLoss;
            return bloodLoss;
        }

        /// <summary>
        /// Healing does nothing to a dead character, so a corpse's BloodLoss stays at 1; otherwise
        /// blood loss drops and is clamped at 0.
        /// </summary>
        public void Heal(float amount)
        {
            if (Alive)
                BloodLoss = Math.Max(BloodLoss - amount, 0.0f);
        }

        /// <summary>
        /// Scales raw damage for where it landed and the victim's state. Infected characters take a
        /// fixed fraction by strain, and uninfected ones reduce non-head damage with Strength. A
        /// head hit doubles only when the head was also the aimed location, limbs take half, and a
        /// single hit is capped at 1 / DamageToVestFactor. Bullets to the torso or arms are then
        /// soaked up by vests, and bullet or melee hits to limbs are capped at 0.35. absorbedByVest
        /// is true only when the vests took the whole hit.
        /// </summary>
        private float GetModifiedDamageToMe(float damage, Bone bone, InjuryType injuryType, InjuryLocation targetBodyLocation, out bool absorbedByVest)
        {
            absorbedByVest = false;

            InjuryLocation injuryLocation = Injury.GetInjuryLocationFromBone(bone);

            switch (Infection)
            {
                case InfectionType.Green: damage *= 1.0f; break;
                case InfectionType.Blue: damage *= 0.5f; break;
                case InfectionType.Red: damage *= 0.35f; break;
                case InfectionType.Black: damage *= 0.175f; break;
                case InfectionType.Invisible: damage *= 0.175f; break;
                case InfectionType.None:
                    // Strength is treated as a 0 to 5 scale: at 5, melee is scaled to 0.35 and
                    // other types to 0.5. For example, Strength 2.5 against melee gives Lerp(1,
                    // 0.35, 0.5) = 0.675. Head hits skip this reduction.
                    if (injuryLocation != InjuryLocation.Head)
                        damage *= MathHelper.Lerp(1.0f, injuryType == InjuryType.Melee ? 0.35f : 0.5f, GetSkillLevelWithEffects(SkillType.Strength) / 5.0f);
                    break;
            }

            // injuryLocation comes from the bone actually struck and targetBodyLocation from where
            // the attacker aimed. For example, 0.3 to the left arm becomes 0.15, while 0.3 to the
            // head with the head aimed at becomes 0.6 before the cap.
            if (injuryLocation == InjuryLocation.Head)
            {
                if (targetBodyLocation == InjuryLocation.Head)
                    damage *= 2.0f;
            }
            else if (injuryLocation != InjuryLocation.Torso)
                damage *= 0.5f;

            // Cap the damage a single hit can do
            damage = Math.Min(damage, 1.0f / DamageToVestFactor);

            // Bullet resistant vest
            if ((injuryLocation == InjuryLocation.Torso || injuryLocation == InjuryLocation.RightArm || injuryLocation == InjuryLocation.LeftArm) && injuryType == InjuryType.Bullet)
            {
                // Vests are used up one at a time, and each pass fetches a vest fresh from the
                // inventory because a drained one is removed. DamageToVestFactor converts damage
                // into protection units. A vest with less protection than needed absorbs only
                // Protection / DamageToVestFactor of damage and is deleted, and the next vest
                // takes the rest. The loop ends when no damage is left or no vest remains.
                float damageLeft = damage;
                while (damageLeft > 0.0f)
                {
                    BulletResistantVest vest = Inventory.FindItemOfType(GameObjectType.BulletResistantVest) as BulletResistantVest;
                    if (vest == null) break;

                    float protectionNeeded = damageLeft * DamageToVestFactor;
                    float damageRemainder = protectionNeeded > vest.Protection ? 
                        vest.Protection / DamageToVestFactor : damageLeft;
                    vest.Protection = Math.Max(0.0f, vest.Protection - protectionNeeded);
                    if (vest.Protection == 0.0f)
                    {
                        Inventory.Remove(this, vest);
                        vest.Delete();
                    }

                    damageLeft -= damageRemainder;
                }
                // Absorbed damage is not fully cancelled: it still passes through scaled by
                // DamageAbsorbtionByVest, while unabsorbed damage passes in full. For example, a
                // 0.3 hit with 0.1 left over gives 0.1 + 0.2 × DamageAbsorbtionByVest.
                damage = damageLeft + (damage - damageLeft) * DamageAbsorbtionByVest;
                absorbedByVest = (damageLeft <= 0.0f);
            }

            // Cap limb damage from bullets and melee
            if (injuryLocation != InjuryLocation.Torso && injuryLocation != InjuryLocation.Head)
            {
                // Explosion, fire and bite damage to limbs is not limited by this cap, only by the
                // per-hit cap above.
                if (injuryType == InjuryType.Bullet || injuryType == InjuryType.Melee)
                    damage = Math.Min(damage, 0.35f);
            }

            return damage;
        }

        /// <summary>
        /// Finds where a melee swing lands, zeroes the damage if the victim blocks facing the
        /// attacker, and passes the result to OnDamaged as a Melee hit trained on Strength. The
        /// first ray follows attackDir. If it misses every hitbox, a second ray aims at the
        /// bounding-box centre at the attack's height, and if that misses too the hit uses spine2
        /// at attackPos. Blood spawns only for a positive hit that struck a hitbox.
        /// </summary>
        public void OnMeleeAttacked(Character source, TileObject intendedTarget, Vector3 attackPos, Vector3 attackDir, float damage, bool dontReact)
        {
            if (!Alive)
                return;

            Vector3 hitPos = attackPos;
            Bone bone = Bone.spine2;
            Vector3 posInBoneSpace = Vector3.Zero;
            Ray ray = new Ray(attackPos, attackDir);
            float? rayLengthToHitBox = RaycastAgainstHitBoxes(ray, ref bone, ref posInBoneSpace);
            if (rayLengthToHitBox.HasValue)
                hitPos = ray.Position + ray.Direction * rayLengthToHitBox.Value;
            else
            {
                Vector3 bbCentre = GetBoundingBoxCentre();
                bbCentre.Y = attackPos.Y;
                ray = new Ray(attackPos, MathUtil.SafeNormalize(bbCentre - attackPos, Forward));
                rayLengthToHitBox = RaycastAgainstHitBoxes(ray, ref bone, ref posInBoneSpace);
                if (rayLengthToHitBox.HasValue)
                    hitPos = ray.Position + ray.Direction * rayLengthToHitBox.Value;
            }

            if ((_animation == Animation.Block && _upperBodyAnimation == Animation.None) || _upperBodyAnimation == Animation.Block)
            {
                // A non-negative dot means the attacker is level with or in front of the facing
                // direction, so a block against an attack from behind fails. A blocked strike
                // costs a fatigue penalty from its damage and becomes a zero-damage hit. That hit
                // still reaches OnDamaged, so target tracking, the goal and reactions run without
                // an injury being recorded.
                float dot = Vector2.Dot(source.PosXZ - PosXZ, MathUtil.ToXZ(Forward));
                if (dot >= 0.0f)
                {
                    ApplyFatiguePenalty(damage);
                    damage = 0.0f;
                }
            }

            OnDamaged(source, intendedTarget, InjuryType.Melee, SkillType.Strength,
                ref damage, MeleeHitRadius, hitPos, attackDir * MeleeHitForce, bone, posInBoneSpace, dontReact, false, false);
            if (damage > 0.0f && rayLengthToHitBox.HasValue)
            {
                BloodEffect.Spawn(hitPos, -ray.Direction);
            }
        }
        
        /// <summary>
        /// Decides whether a hit knocks the character over. A threshold is picked from the
        /// infection and from movement, then lowered to 0.001 for aimed leg bullets or for a
        /// limping mover. It is compared with the summed DamageAmount of the injuries not yet
        /// marked Ragdolled, counting only leg injuries when legs is true. OnDamaged adds the new
        /// injury first, so it counts too.
        /// </summary>
        private bool ApplyRagdoll(bool legs, bool moving, Character source, InjuryType injuryType, InjuryLocation targetBodyLocation)
        {
            // An exhausted attacker's melee can't knock us over
            if (injuryType == InjuryType.Melee && source != null && source.GetFatigueMinusAdrenaline() >= ExhaustedFatigueLevel)
                return false;

            float ragdollFatigue = 0.0f;
            switch (Infection)
            {
                case InfectionType.None:
                case InfectionType.Green:
                    ragdollFatigue = moving ? 0.001f : 0.35f; // Any hit knocks over a moving character
                    break;
                case InfectionType.Blue:
                    // Speed infected can still walk if hit in the chest, but will ragdoll if moving too quickly
                    ragdollFatigue = moving ? 0.125f : 0.35f;
                    break;
                case InfectionType.Red:
                case InfectionType.Black:
                case InfectionType.Invisible:
                    ragdollFatigue = moving && legs ? 0.125f : 0.35f;
                    break;
            }

            // Aimed bullets to the legs always knock over
            if (targetBodyLocation == InjuryLocation.LeftLeg || targetBodyLocation == InjuryLocation.RightLeg)
            {
                if (injuryType == InjuryType.Bullet) ragdollFatigue = 0.001f;
            }

            if (moving)
            {
                // Limping and ragdolling is too much
                if (ShouldLimp())
                    ragdollFatigue = 0.001f;
            }

            // Accumulate fatigue of recent hits not on ragdoll
            float accumulatedFatigue = 0.0f;
            // Example: standing and uninfected, the threshold is 0.35, so two 0.2 leg hits knock
            // the character down on the second, at 0.4.
            for (int j = 0; j < Injuries.Count; j++)
            {
                if (Injuries[j].Ragdolled) continue;
                if (legs && !Injuries[j].IsLegs()) continue;
                accumulatedFatigue += Injuries[j].DamageAmount;
            }

            if (accumulatedFatigue >= ragdollFatigue)
            {
                // Go on ragdoll
                for (int j = 0; j < Injuries.Count; j++)
                {
                    if (Injuries[j].Ragdolled) continue;
                    if (legs && !Injuries[j].IsLegs()) continue;
                    // Only the injuries counted above are marked, so later checks ignore damage
                    // that has already caused a fall and the count starts again.
                    Injuries[j] = Injuries[j].ApplyRagdoll();
                }
                return true; // Went on ragdoll
            }
            return false; // Got hit again, but wasn't knocked over
        }

        /// <summary>
        /// Shorter overload for callers that don't aim at a body part. It assumes the torso was
        /// targeted, so head hits are never doubled, and it drops the vest flag.
        /// </summary>
        public void OnDamaged(Character source, TileObject intendedTarget, InjuryType injuryType, SkillType skillType,
            ref float damage, float hitRadius, Vector3 hitPos, Vector3 hitForce, Bone bone, Vector3 posInBoneSpace,
            bool dontReact, bool assassinate, bool secret)
        {
            bool absorbedByVest;
            InjuryLocation targetBodyLocation = InjuryLocation.Torso; // None of the calls to this method are just swinging their ranged weapon overhead
            OnDamaged(source, intendedTarget, injuryType, skillType, ref damage, hitRadius, hitPos, hitForce, bone, posInBoneSpace, 
                dontReact, assassinate, secret, targetBodyLocation, out absorbedByVest);
        }

        /// <summary>
        /// Applies one hit in order. It returns early for dead or God characters, then computes the
        /// final damage: assassination forces a kill and strips vests, otherwise
        /// GetModifiedDamageToMe is used. It then works out infection and the sparring limit,
        /// records the injury and applies blood loss. A survivor informs the AI, memory and speech
        /// and gets a reaction, while a kill records a kill memory. damage ends as the blood loss
        /// actually applied, which OnExplosionImpact and OnBurned return.
        /// </summary>
        public void OnDamaged(Character source, TileObject intendedTarget, InjuryType injuryType, SkillType skillType,
            ref float damage, float hitRadius, Vector3 hitPos, Vector3 hitForce, Bone bone, Vector3 posInBoneSpace, 
            bool dontReact, bool assassinate, bool secret, InjuryLocation targetBodyLocation, out bool absorbedByVest)
        {
            absorbedByVest = false;
            if (!Alive)
                return;

            if (God) return;

            // Taken before the hit, so the one-shot award can spot an unhurt target and the
            // legshot award a target that only started limping with this hit.
            float initialBloodLoss = BloodLoss;
            bool limpingBeforeHit = ShouldLimp();

            // Ignores damage modifiers and kills the target
            if (assassinate)
            {
                // 1.01 - BloodLoss makes BloodLoss + damage exceed 1 in ApplyBloodLoss, so the
                // target dies; for example, at BloodLoss 0.4 the damage is 0.61.
                damage = 1.01f - BloodLoss;

                BulletResistantVest vest;
                while ((vest = Inventory.FindItemOfType(GameObjectType.BulletResistantVest) as BulletResistantVest) != null)
                {
                    Inventory.Remove(this, vest);
                    vest.Delete(); // Get rid of it instantly since there's no time to drop it naturally
                }
            }
            else
                damage = GetModifiedDamageToMe(damage, bone, injuryType, targetBodyLocation, out absorbedByVest);

            // A hit fully stopped by vests is recorded under its own injury type, so it never
            // merges with ordinary bullet wounds below.
            if (absorbedByVest) injuryType = InjuryType.BulletAbsorbedByVest;

            InfectionType infection = InfectionType.None;
            if (injuryType == InjuryType.ZombieBite && source != null) // Infection is only spread by zombie bites
                infection = source.Infection;

            // Don't let sparring partner hurt us past knockout since GetUp isn't guaranteed to be picked as the next reaction
            bool isSparring = (source != null && (object)source == SparringPartner && injuryType == InjuryType.Melee);
            if (isSparring)
            {
                // For example, at BloodLoss 0.2 a sparring hit is cut to FisticuffsWinBloodLoss +
                // 0.01 - 0.2, and once BloodLoss passes that mark further sparring hits do
                // nothing. Sparring hits also skip the adrenaline and vignette branch.
                damage = Math.Min(Math.Max(0.0f, FisticuffsWinBloodLoss + 0.01f - BloodLoss), damage);
            }
            // Trigger damage vignette
            else if (!absorbedByVest && damage > 0.0f && !Zombie)
            {
                // Any unabsorbed positive hit on a living non-zombie maxes Adrenaline, and the
                // vignette and bite sound play only for the character the player controls.
                Adrenaline = 1.0f;
                if (this == Session.Instance.ControlledCharacter)
                {
                    Hud.Instance.TriggerDamageVignette();
                    if (injuryType == InjuryType.ZombieBite)
                        SoundManager.PlayMenuSoundFromList(SoundManager.ZombieBiteSounds);
                }
            }

            // Queue damage animation and hurt this bone
            if (damage > 0.0f)
            {
                InjuryLocation injuryLocation = Injury.GetInjuryLocationFromBone(bone);

                // Repeated hits of the same type and infection at one location are merged into one
                // injury holding the summed damage. This happens only when the location already
                // has two or more injuries, so its last injury is never removed. Among duplicates
                // the first found is kept, unless a later one is bandaged and the first is not.
                // For example, with two left-leg injuries, one of them a 0.1 melee wound, a new
                // 0.15 melee hit there replaces that wound with a 0.25 injury.
                int injuryCount = 0;
                int duplicateInjuryIndex = -1;
                float existingBloodLoss = 0.0f;
                for (int i = 0; i < Injuries.Count; ++i)
                {
                    Injury currentInjury = Injuries[i];
                    if (currentInjury.Location == injuryLocation)
                    {
                        // Count injuries at this location and pick a duplicate of the same type and infection to combine with,
                        // preferring a bandaged one over an unbandaged one
                        injuryCount++;
                        if (Injuries[i].Type == injuryType && Injuries[i].InfectionType == infection)
                        {
                            if (duplicateInjuryIndex != -1 && (!Injuries[i].Bandaged || Injuries[duplicateInjuryIndex].Bandaged))
                                continue;
                            duplicateInjuryIndex = i;
                        }
                    }
                }

                // Only remove existing duplicate if theres enough injuries there that it won't leave an empty location hole
                if (injuryCount >= 2 && duplicateInjuryIndex != -1)
                {
                    existingBloodLoss = Injuries[duplicateInjuryIndex].DamageAmount;
                    Injuries.RemoveAt(duplicateInjuryIndex);
                }
                // The stored injury includes the merged amount, but only the new damage goes to
                // ApplyBloodLoss because the earlier part was applied when that injury was made.
                Injuries.Add(new Injury(this, injuryType, bone, posInBoneSpace, damage + existingBloodLoss, infection));
                damage = ApplyBloodLoss(damage, hitRadius, hitPos, hitForce);
                // Hints and community notices run only for player-community members still alive
                // and not zombies after the blood loss.
                if (Community == Session.Instance.CommunityManager.PlayerCommunity && AliveAndNotZombie)
                {
                    Hud.Instance.HintManager.OnInjured(this);
                    Community.OnMemberInjured(this, infection != InfectionType.None);
                }
            }
            // Bullet absorbed by a vest
            else if (absorbedByVest && source != null && source.DirectControlled && Hud.Instance.LockedTargetObject == this)
            {
                // Reached when a vest took the hit and nothing reached the body, and only for a
                // directly controlled shooter whose locked target is this character.
                Hud.Instance.HintManager.OnTargetHasBulletResistantVest(source);
            }

            // Alive is read again because ApplyBloodLoss may have called OnDie above.
            if (Alive)
            {
                StoryManager.Instance.SetConditionsDirty(); // Number of alive zombies may have changed

                if (source != null)
                {
                    // Being hit makes the attacker a visible target for this character.
                    Target t = GetOrCreateTarget(source);
                    t.OnVisible();
                }

                if (Zombie)
                    PlayVoiceSoundFromList(SoundManager.ZombiePainSounds);
                else if (source != null && !isSparring)
                {
                    bool witnessed = true;
                    // In combat, a stray hit from a non-enemy aimed at someone else is recorded as
                    // AccidentallyHurt rather than IntentionallyHurt.
                    if (InCombat && intendedTarget != this && !source.IsEnemy(this)) witnessed = false;
                    // The amount passed is the blood loss actually applied, which is 0 for a
                    // blocked strike.
                    Memory.OnMemorableEvent(witnessed ? MemoryType.IntentionallyHurt : MemoryType.AccidentallyHurt, source, this, damage, secret);

                    CoreLib.Speech speechOnInjured = StoryManager.Instance.GetSpeechForSituation(this, source, CoreLib.SpeechSituation.Pain);
                    if (speechOnInjured != null)
                    {
                        if (Speak(speechOnInjured))
                        {
                            // Hack, skip the speech straight away
                            SkipSpeech(true);
                        }
                    }
                }

                InjuryLocation injuryLocation = Injury.GetInjuryLocationFromBone(bone);
                // Torso is the fallback for any location the switch doesn't list.
                Animation reactionAnim = Animation.Damaged_Torso;
                switch (injuryLocation)
                {
                    case InjuryLocation.Head: reactionAnim = Animation.Damaged_Head; break;
                    case InjuryLocation.LeftArm: reactionAnim = Animation.Damaged_LeftArm; break;
                    case InjuryLocation.RightArm: reactionAnim = Animation.Damaged_RightArm; break;
                    case InjuryLocation.LeftLeg: reactionAnim = Animation.Damaged_LeftLeg; break;
                    case InjuryLocation.RightLeg: reactionAnim = Animation.Damaged_RightLeg; break;
                }
                
                // Apply a reaction animation if we are able to do so
                if (!IsInDamageReactionAnim() && !dontReact && InTerrain)
                {
                    // Under direct control a reaction starts only if
                    // TryStartDirectControlLowerBodyAnimation allows it, and then the upper body
                    // is reset to an empty carry with its state forced to None. Sparring hits give
                    // no reaction here.
                    if (_directControlled)
                    {
                        // If a melee strike has hit us, don't interrupt our current attack
                        if (!isSparring && TryStartDirectControlLowerBodyAnimation(reactionAnim))
                        {
                            TryStartDirectControlUpperBodyAnimation(Animation.CarryEquipment, AnimationVariation.Count); // Carry null item here
                            _directControlledUpperBodyState = DirectControlledUpperBodyState.None; // Force a reaction
                        }
                    }
                    else
                    {
                        // When a zombie that is biting someone else is hit by a third party, that
                        // party is remembered as having saved the victim. This happens only if the
                        // victim is alive, not a zombie and not yet infected.
                        if (Zombie && source != null && source != InteractionCharacter && InteractionCharacter != null &&
                            InteractionCharacter.AliveAndNotZombie && !InteractionCharacter.HasAnyInfectedInjuries())
                                Memory.OnMemorableEvent(MemoryType.SavedLife, source, InteractionCharacter, 1.0f, false);

                        bool justRagdolled = false;
                        // Taken before any ragdoll below, because Ragdollify makes the character
                        // leave its building.
                        bool watchTower = (InsideBuilding is WatchTower || InsideBuilding is ConcreteWatchTower);

                        switch (_animation)
                        {
                            // If we're on a transition where we cant be interrupted, take no reaction at all or possibly go onto the ground
                            case Animation.Die:
                            case Animation.Thing:
                            case Animation.Swing:
                            case Animation.Swing_Abort:
                            case Animation.StandCheerCombo:
                                // In these moves only a leg hit can topple the character, with
                                // ApplyRagdoll treating it as moving so the lower thresholds
                                // apply; any other hit gets no reaction.
                                if (!((injuryLocation == InjuryLocation.LeftLeg || injuryLocation == InjuryLocation.RightLeg) && ApplyRagdoll(true, true, source, injuryType, targetBodyLocation)))
                                    break;
                                Ragdollify(hitRadius, hitPos, hitForce);
                                justRagdolled = true;
                                break;

                            // While climbing, vaulting or jumping any hit may knock us off
                            case Animation.ZombieJump:
                            case Animation.Vault:
                            case Animation.Climb:
                            case Animation.ClimbStruggle:
                            case Animation.ClimbDown:
                            case Animation.JumpDown:
                            case Animation.ZombieLunge:
                                // Here all recent injuries count, not just the legs, and the
                                // character is treated as moving.
                                if (!ApplyRagdoll(false, true, source, injuryType, targetBodyLocation))
                                    break;
                                Ragdollify(hitRadius, hitPos, hitForce);
                                justRagdolled = true;
                                break;

                            // No reaction
                            case Animation.ZombieBite:
                            case Animation.ZombieBiteLoop:
                                break;

                            // Otherwise go down from a leg hit or play a damage reaction, but not while sparring
                            default:
                                if (!isSparring)
                                {
                                    // A standing leg hit compares the leg injuries with the
                                    // standing threshold. If the character stays up, or the hit
                                    // landed elsewhere, a location-specific damage reaction plays
                                    // instead.
                                    if (injuryLocation == InjuryLocation.LeftLeg || injuryLocation == InjuryLocation.RightLeg)
                                    {
                                        if (ApplyRagdoll(true, false, source, injuryType, targetBodyLocation))
                                        {
                                            Ragdollify(hitRadius, hitPos, hitForce);
                                            justRagdolled = true;
                                            break;
                                        }
                                    }

                                    TryStartAnimation(reactionAnim, Animation.CarryEquipment, Reaction.Damaged, null, AnimationVariation.Count);
                                }
                                break;
                        }

                        // Legshot hints and awards when the player knocks over the locked target
                        if (justRagdolled && Hud.Instance.LockedTargetObject == this && Hud.Instance.TargetBodyLocationToAimFor == TargettableBodyLocation.Legs &&
                            source == Session.Instance.ControlledCharacter)
                        {
                            // These awards need both the HUD aim set on legs and
                            // targetBodyLocation on a leg, and the knock-down must have happened
                            // during this hit.
                            if (targetBodyLocation == InjuryLocation.LeftLeg || targetBodyLocation == InjuryLocation.RightLeg)
                            {
                                // Completes the legshot hint
                                if (Hud.Instance.HintManager.CurrentHint == Hint.Legshot)
                                    Hud.Instance.HintManager.OnLegshotSucceeded();

                                // Crippling legshot award
                                if (!limpingBeforeHit && ShouldLimp())
                                    Awardments.Instance.AddAwardmentProgress(Awardment.LegshotCripple10Zombies);

                                // Target was in a watch tower
                                if (watchTower)
                                    Awardments.Instance.AddAwardmentProgress(Awardment.WatchTowerLegshot);
                            }
                        }
                    }
                }

                // The goal hears of every hit that leaves the character alive, including a
                // zero-damage block.
                if (Goal != null)
                    Goal.OnDamaged(this, null, source);
            }
            else if (source != null)
            {
                // Killing a zombie and killing a person leave different memories, and the zombie
                // one has no object.
                if (Zombie)
                    Memory.OnMemorableEvent(MemoryType.KilledZombie, source, null, 1.0f, secret);
                else
                    Memory.OnMemorableEvent(MemoryType.Killed, source, this, 1.0f, secret);
            }

            // Give player credit for headshots and one-shot killing black strain zombies
            if (Hud.Instance.LockedTargetObject == this && Hud.Instance.TargetBodyLocationToAimFor == TargettableBodyLocation.Head &&
                source == Session.Instance.ControlledCharacter && targetBodyLocation == InjuryLocation.Head)
            {
                // Completes the headshot hint
                if (Hud.Instance.HintManager.CurrentHint == Hint.Headshot)
                    Hud.Instance.HintManager.OnHeadshotSucceeded();

                // Headshot award progress
                Awardments.Instance.AddAwardmentProgress(Awardment.Headshot10Enemies);

                // One-shot kill of an unhurt black strain zombie
                if (Infection == InfectionType.Black && initialBloodLoss <= 0.0f && BloodLoss >= 1.0f)
                    Awardments.Instance.AddAwardmentProgress(Awardment.OneShotKillWhiteStrain);
            }

            // Attacker skill grows by five times the blood loss applied, for example 1.0 for a 0.2
            // hit, so blocked hits give no progress.
            if (source != null)
                source.Skillset.AddProgress(source, skillType, 5.0f * damage);
        }

        /// <summary>
        /// Entry point for bullets. damage is passed by value, so the applied amount isn't returned
        /// and only the vest flag goes back to the caller.
        /// </summary>
        public void OnBulletHit(Character shooter, TileObject intendedTarget, 
            float damage, float hitRadius, Vector3 hitPos, Vector3 hitForce, Bone bone, Vector3 posInBoneSpace,
            bool assassinate, bool secret, InjuryLocation targetBodyLocation, out bool absorbedByVest)
        {
            absorbedByVest = false;
            if (!Alive) return;
            OnDamaged(shooter, intendedTarget, InjuryType.Bullet, SkillType.Firearms, ref damage, hitRadius, hitPos, hitForce, bone, posInBoneSpace, false, assassinate, secret, targetBodyLocation, out absorbedByVest);
        }

        /// <summary>
        /// Finds where an explosion or fire centred at centre reaches this character and scales
        /// damage by distance. The hit point is on the first hitbox along the line to the
        /// bounding-box centre, or that centre if no hitbox is struck. Returns false when terrain
        /// geometry lies nearer on the ray, or when the hit is at or beyond damageRadius. Damage
        /// falls with the square root of the remaining reach: at distance 3 of radius 4, hitVal is
        /// 0.25 and damage halves. A centre within 0.001 of the body centre skips every test, takes
        /// full damage and pushes straight up.
        /// </summary>
        private bool GetExplosionHitInfo(Vector3 centre, out Vector3 hitPos, out Vector3 dir, 
            ref float damage, float damageRadius, out Bone bone, out Vector3 hitPosInBoneSpace)
        {
            Vector3 bbCentre = GetBoundingBoxCentre();
            dir = bbCentre - centre;
            float distance = dir.Length();
            hitPos = bbCentre;
            bone = Bone.spine2;
            hitPosInBoneSpace = Vector3.Zero;
            if (distance > 0.001f)
            {
                dir /= distance;
                Ray ray = new Ray(centre, dir);
                float? rayLengthToHitBox = RaycastAgainstHitBoxes(ray, ref bone, ref hitPosInBoneSpace);
                if (rayLengthToHitBox.HasValue)
                {
                    distance = rayLengthToHitBox.Value;
                    hitPos = ray.Position + ray.Direction * distance;
                }

                RaycastResult result = Terrain.Instance.RayCast(ray, damageRadius, 8);
                if (result.HitObject != null && result.HitDist < distance)
                    return false; // Blocked by some geom

                float hitVal = 1.0f - distance / damageRadius;
                if (hitVal <= 0.0f)
                    return false;

                damage = (damage * (float)Math.Sqrt(hitVal));
            }
            else
                dir = Vector3.Up;
            return true;
        }

        /// <summary>
        /// Entry point for explosion damage. It returns the blood loss applied, or 0 for targets
        /// that are dead, hit by friendly fire, out of range or shielded. The push is strongest at
        /// the centre and falls linearly to ExplosionMinHitForce at the edge, so at half the radius
        /// it lies midway between the two.
        /// </summary>
        public override float OnExplosionImpact(Character source, TileObject intendedTarget, Vector3 centre, float damage, float damageRadius, bool fromFoundations)
        {
            if (!Alive) return 0.0f; // We must check this here in case the first instigated explosion already killed this target - otherwise we'd trigger the memory event again
            if (IsFriendlyFire(source, intendedTarget)) return 0f;

            Vector3 hitPos, dir, hitPosInBoneSpace;
            Bone bone;
            if (!GetExplosionHitInfo(centre, out hitPos, out dir, ref damage, damageRadius, out bone, out hitPosInBoneSpace))
                return 0.0f;

            Vector3 hitForce = dir * MathHelper.Lerp(ExplosionMaxHitForce, ExplosionMinHitForce, MathHelper.Clamp((centre - hitPos).Length() / damageRadius, 0.0f, 1.0f));

            OnDamaged(source, intendedTarget, InjuryType.Explosion, SkillType.Firearms,
                ref damage, ExplosionHitRadius, hitPos, hitForce, bone, hitPosInBoneSpace, false, false, false);

            return damage;
        }

        /// <summary>
        /// Takes the same path as an explosion, but the hit is recorded as Fire, credited to
        /// Strength and pushed with a fixed force whatever the distance.
        /// </summary>
        public override float OnBurned(Character source, TileObject intendedTarget, Vector3 centre, float damage, float damageRadius)
        {
            if (!Alive) return 0.0f; // We must check this here in case the first instigated explosion already killed this target - otherwise we'd trigger the memory event again
            if (IsFriendlyFire(source, intendedTarget)) return 0f;

            Vector3 hitPos, dir, hitPosInBoneSpace;
            Bone bone;
            if (!GetExplosionHitInfo(centre, out hitPos, out dir, ref damage, damageRadius, out bone, out hitPosInBoneSpace))
                return 0.0f;

            OnDamaged(source, intendedTarget, InjuryType.Fire, SkillType.Strength,
                ref damage, BurnedHitRadius, hitPos, dir * BurnedHitForce, bone, hitPosInBoneSpace, false, false, false);

            return damage;
        }

        /// <summary>
        /// Every bite deals a fixed 0.2 on spine1 at a fixed offset, with no hit radius or force,
        /// and names this character as the intended target. A victim already struggling free takes
        /// no bite damage, though the zombie's invisible-strain flag is still reset.
        /// </summary>
        public void OnZombieBite(Character zombie)
        {
            // Reset the invisible strain's activation
            zombie.InvisibleStrainJustActivated = false;

            if (_reaction == Reaction.StruggleFree)
                return; // Already struggling free

            Bone bone = Bone.spine1;
            Vector3 offsetInBoneSpace = new Vector3(-0.15f, 0.2f, 0.1f);
            Vector3 hitPos = Vector3.Transform(offsetInBoneSpace, GetBoneTransform(bone));
            
            float damage = 0.2f;
            OnDamaged(zombie, this, InjuryType.ZombieBite, SkillType.Strength,
                ref damage, 0.0f, hitPos, Vector3.Zero, bone, offsetInBoneSpace, false, false, false);
        }

        public void OnZombieBiteLoopStart(Character zombie)
        {
            // Try to escape the bite unless major AI is disabled
            if (!_directControlledMajorAIDisabled)
                TryEscapeZombieBite();
        }

        /// <summary>
        /// Escape is possible while fatigue minus adrenaline stays below ExhaustedFatigueLevel, the
        /// same cut-off that stops an exhausted attacker's melee from knocking anyone down in
        /// ApplyRagdoll.
        /// </summary>
        public bool CanEscapeZombieBite()
        {
            if (God) // God mode can always escape
                return true;

            return GetFatigueMinusAdrenaline() < ExhaustedFatigueLevel;
        }
    }
}
