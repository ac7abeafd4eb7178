/*
 * Keeps a character's animation-timed actions, its speech lifecycle and its player-driven control
 * in step. HandleInput reads movement, weapon and attack input and only starts animations (through
 * the DirectControlled* helpers, which record _directControlledUpperBodyState) or changes
 * DesiredEquipedWeaponType. The matching effects (hits, shots, throws, reloads, equip changes)
 * happen later, when the playing animation raises events that OnAnimationEvent turns into calls
 * such as OnMeleeAttack or gun.OnFired. Speak installs Speaking and its text, and OnSpeechFinished
 * clears them and hands story events to StoryManager. QueuedSpeeches and SpokenSpeeches record
 * which speeches are pending or were said recently, and the order of push, pop and event queueing
 * across these methods matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using CoreLib;

namespace ZombieApocalypse
{
	public partial class Character : BasicModelObject
	{
		/// <summary>
		/// A hit needs a non-null target that CanMeleeAttack accepts; anything else counts as a
		/// miss. A hit costs 0.75 of the raw damage in fatigue and a miss costs 0.5, so a 20-damage
		/// punch costs 15 on a hit and 10 on a miss.
		/// </summary>
		public void OnMeleeAttack(Character targetCharacter, Bone bone, float damage)
		{
			// this function gets called for valid and invalid/miss melee attacks.

			if (targetCharacter != null && CanMeleeAttack(targetCharacter))
			{
				// Fatigue is charged on the damage before the modifier on the next lines is
				// applied, so a larger modifier does not raise the cost.
				ApplyFatiguePenalty(damage * 0.75f);
				Session.Instance.SoundManager.PlaySound3DFromList(SoundManager.PunchSounds, _position);

				damage *= GetMeleeDamageModifier();

				if (DirectControlled)
				{
					// Directly controlled characters get a hint once fatigue net of adrenaline
					// reaches ExhaustedFatigueLevel; the blow still lands.
					if (GetFatigueMinusAdrenaline() >= ExhaustedFatigueLevel)
						Hud.Instance.HintManager.OnTooTiredToFight(this);
				}

				// The striking bone's world position is where the hit is reported and where the AI
				// attack sound is placed.
				Vector3 bone_pos = GetBoneTransform(bone).Translation;
				targetCharacter.OnMeleeAttacked(this, targetCharacter, bone_pos, Forward, damage, false);

				// Blows between sparring partners add no attack sound to the AI sound manager.
				if (SparringPartner != targetCharacter)
				{
					Session.Instance.AISoundManager.AddSound(new AISound(AISoundType.Attack, bone_pos, 6.0f, this, targetCharacter));
				}
			}
			else
			{
				// missed
				ApplyFatiguePenalty(damage * 0.5f);
				// Make a whooshing sound even when the attack hits nothing
				Session.Instance.SoundManager.PlaySound3DFromList(SoundManager.PunchMissSounds, _position, 0.5f);
			}
		}

		/// <summary>
		/// The active Goal sees each event first, and if it consumes the event nothing below runs.
		/// Returns true when the event was handled by a case that returns; cases that end in break,
		/// such as the sound cues and StruggleFree, fall through to false.
		/// </summary>
		public bool OnAnimationEvent(AnimationEvent animEvent)
		{
			if (Goal != null && Goal.OnAnimationEvent(this, null, animEvent))
				return true;

			switch (animEvent.EventType)
			{
				case AnimationEventType.Fire:
				case AnimationEventType.BurstFire:
					// The gun is null when fists or a non-gun item are equipped. A target is
					// resolved only for a directly controlled character with lock-on wanted and a
					// HUD target present.
					Gun gun = EquipedItem as Gun;
					Target target = null;

					if (_directControlled && Hud.Instance.WantLockOnTarget)
					{
						TileObject target_obj = Hud.Instance.TargetObject;

						if (target_obj != null)
						{
							target = GetOrCreateTarget(target_obj);

							if (gun != null)
							{
								float gun_range = gun.GetRangeIncludingEffects(this);
								Vector2 offset = target_obj.PosXZ - PosXZ;

								// Squared XZ distance is compared to squared range, which avoids a
								// square root. With range 30 and offset (20, 25), 1025 > 900, so
								// the out-of-range hint is shown. The shot is fired either way.
								if (offset.LengthSquared() > gun_range*gun_range)
									Hud.Instance.HintManager.OnMissedTargetDueToOutOfRange(this);
							}
						}
					}
					
					if (gun != null)
					{
				        bool burst_fire = animEvent.EventType == AnimationEventType.BurstFire;
						// target stays null when no lock-on target was resolved, and that null is
						// passed on to the gun.
						gun.OnFired(this, target, burst_fire, assassinate: false, secret: false);
				    }

					return true;
				
				case AnimationEventType.ThrowMolotovCocktail:
					target = null;
					
					if (_directControlled && Hud.Instance.WantLockOnTarget)
					{
						TileObject target_obj = Hud.Instance.TargetObject;
						if (target_obj != null)
						{
							target = GetOrCreateTarget(target_obj);
						}
					}

					// Without a cocktail in hand nothing is thrown, but the event is still
					// reported as handled.
					MolotovCocktail cocktail = EquipedItem as MolotovCocktail;
					if (cocktail != null)
					{
						cocktail.OnThrown(this, target);
					}
					return true;

				case AnimationEventType.Reload:
					gun = EquipedItem as Gun;
					if (gun != null)
					{
						// The amount requested is the room left in the gun; a capacity of 12 with
						// 5 loaded asks for 7.
						int max_take_ammo = gun.GetMaxAmmo() - gun.CurrentAmmo;
				        // Player-controllable characters draw the rounds from inventory. Other
				        // characters are refilled by the full amount without touching inventory.
				        int ammo_taken = (IsControllableByPlayer()) 
                            ? Inventory.TakeAmmoOfType(this, gun.GetAmmoType(), ref max_take_ammo) :
                            max_take_ammo;

						gun.OnReload(ammo_taken);
					}
					return true;
				
				case AnimationEventType.Unequip:
					// Only guns make an unequip sound, but the hand is cleared for any item.
					if (EquipedItem is Gun)
					{
						Session.Instance.SoundManager.PlaySound3D(SoundManager.GunUnequipSound, Position);
					}

					EquipedItem = null;
					return true;

				case AnimationEventType.ForceUnequip:
					
					// Clears the hand with no sound, unlike the plain Unequip event.
					EquipedItem = null;
					return true;
					
				case AnimationEventType.Equip:
					// Equip takes effect only while a direct-control upper-body action is in
					// progress. If the desired type is no longer in inventory, nothing is
					// equipped, but the event still counts as handled.
					if (_directControlledUpperBodyState != DirectControlledUpperBodyState.None)
					{
						Equipment equip = Inventory.FindItemOfType(DesiredEquipedWeaponType);
						if (equip != null)
						{
							EquipedItem = equip;

							if (equip is Gun)
							{
								Session.Instance.SoundManager.PlaySound3D(SoundManager.GunCockSound, Position);
							}
						}
					}
					return true;
				
				case AnimationEventType.LightPunch1:
					// Light punches alternate hands and deal half of MeleeAttackDamage; heavy
					// punches and kicks below deal the full amount.
					OnMeleeAttack(Bone.hand_L, MeleeAttackDamage*0.5f);
					return true;

				case AnimationEventType.LightPunch2:
					OnMeleeAttack(Bone.hand_R, MeleeAttackDamage*0.5f);
					return true;

				case AnimationEventType.HeavyPunch:
					OnMeleeAttack(Bone.hand_L, MeleeAttackDamage);
					return true;
				
				case AnimationEventType.StruggleFree:
					// Handled here, but the case breaks instead of returning, so the method still
					// returns false.
					OnStruggledFree();
					Session.Instance.SoundManager.PlaySound3DFromList(SoundManager.PunchSounds, _position);
					break;
				
				case AnimationEventType.Kick:
					OnMeleeAttack(Bone.foot_L, MeleeAttackDamage);
					return true;

				case AnimationEventType.Die:
					// Dies with zero amount and zero vectors.
					OnDie(0.0f, Vector3.Zero, Vector3.Zero);
					return true;

				case AnimationEventType.PistolRelease:
					// Weapon handling cues play at StandardMaleEyeHeight above the character's
					// position. Like the other sound cases, they return false.
					Session.Instance.SoundManager.PlaySound3D(SoundManager.PistolReleaseSound, _position + new Vector3(0.0f, StandardMaleEyeHeight, 0.0f));
					break;

				case AnimationEventType.PistolInsert:
					Session.Instance.SoundManager.PlaySound3D(SoundManager.PistolInsertSound, _position + new Vector3(0.0f, StandardMaleEyeHeight, 0.0f));
					break;
					
				case AnimationEventType.PistolSlide:
					Session.Instance.SoundManager.PlaySound3D(SoundManager.PistolSlideSound, _position + new Vector3(0.0f, StandardMaleEyeHeight, 0.0f));
					break;

				case AnimationEventType.ShotgunPump:
					Session.Instance.SoundManager.PlaySound3D(SoundManager.ShotgunPumpSound, _position + new Vector3(0.0f, StandardMaleEyeHeight, 0.0f));
					break;

				case AnimationEventType.AssaultRifleRelease:
					Session.Instance.SoundManager.PlaySound3D(SoundManager.AssaultRifleReleaseSound, _position + new Vector3(0.0f, StandardMaleEyeHeight, 0.0f));
					break;

				case AnimationEventType.AssaultRifleInsert:
					Session.Instance.SoundManager.PlaySound3D(SoundManager.AssaultRifleInsertSound, _position + new Vector3(0.0f, StandardMaleEyeHeight, 0.0f));
					break;

				case AnimationEventType.AssaultRifleSlide:
					Session.Instance.SoundManager.PlaySound3D(SoundManager.AssaultRifleSlideSound, _position + new Vector3(0.0f, StandardMaleEyeHeight, 0.0f));
					break;

				case AnimationEventType.RPGLoad:
					Session.Instance.SoundManager.PlaySound3D(SoundManager.RPGLoadSound, _position + new Vector3(0.0f, StandardMaleEyeHeight, 0.0f));
					break;

				case AnimationEventType.SniperRifleRelease:
					Session.Instance.SoundManager.PlaySound3D(SoundManager.SniperRifleReleaseSound, _position + new Vector3(0.0f, StandardMaleEyeHeight, 0.0f));
					break;

				case AnimationEventType.SniperRifleInsert:
					Session.Instance.SoundManager.PlaySound3D(SoundManager.SniperRifleInsertSound, _position + new Vector3(0.0f, StandardMaleEyeHeight, 0.0f));
					break;

				case AnimationEventType.Footstep:
					// Footsteps are played only while the character is visible in some view.
					if (IsVisibleInAnyView())
                        Session.Instance.SoundManager.PlaySound3DFromList(SoundManager.FootstepSounds, _position, MinBlinkTime);
					break;

				// These events need no action here; they matter only if the Goal already consumed
				// them above.
				case AnimationEventType.BiteLoopStart:
				case AnimationEventType.Bite:
				case AnimationEventType.BiteLoopEnd:
				case AnimationEventType.WaterPlantsStart:
				case AnimationEventType.WaterPlantsEnd:
				case AnimationEventType.FillWateringCan:
				case AnimationEventType.PlantCrops:
				case AnimationEventType.HarvestCrops:
				case AnimationEventType.Take:
				case AnimationEventType.ApplyBandage:
				case AnimationEventType.StartApplyBandageToSelf:
				case AnimationEventType.FinishApplyBandageToSelf:
				case AnimationEventType.AdministerInjection:
				case AnimationEventType.AdministerInjectionToSelf:
				case AnimationEventType.HammerSound:
				case AnimationEventType.Build:
				case AnimationEventType.Eat:
					break;
				
				case AnimationEventType.StartDrink:
					break;
				
				case AnimationEventType.FinishDrink:
					break;
				
				case AnimationEventType.FillWaterBottle:
					break;
				
				case AnimationEventType.EatCorpse:
					break;
			}

			// Reached by every case that breaks and by event types with no case.
			return false;
		}

		public bool IsLooter()
		{
			// A character with a community takes the community's answer. One without counts as a
			// looter when either name hash is zero.
			if (Community != null)
				return Community.IsLooterCommunity();
			
			return FirstNameHash == 0 || SurnameHash == 0;
		}

		public bool IsAmbient()
		{
			// Characters with no community are never ambient or hunters.
			return Community != null && Community.IsAmbientCommunity();
		}
		
		public bool IsHunter()
		{
			return Community != null && Community.IsHunterCommunity();
		}

		/// <summary>
		/// Dereferences the current speech, so it needs Speaking to be set. The listener is read
		/// from the active SpeakToTarget goal before any state is cleared.
		/// </summary>
		public void OnSpeechFinished(bool interrupted)
		{
			SpeakToTarget stt = FindActiveGoal(GoalType.SpeakToTarget) as SpeakToTarget;
			Character listener = (stt != null) ? stt.GetTargetCharacter() : null;

			// The speech is captured before Speaking is cleared, because everything below reads
			// it.
			Speech speech = Speaking;

			Speaking = null;
			SpeakingText = null;
			SpeakingEmoticons.Clear();
			_speechAnimStarted = 0;

			// Unset speaking must come before queued speeches are called, as sometimes queued speeches
			// need to "take over" and immediately speak.

			if (speech.Interestingness > 0)
				StoryManager.Instance.OnInterestingSpeechFinished(this);

			if (!interrupted)
			{
				// Once-only speeches are recorded as spoken only when they ran to the end.
				if (speech.Once)
				{
					StoryManager.Instance.RememberSpokenOnce(speech);
				}

				// Normal events fire only for a finished speech; an interrupted speech still fires
				// its uninterruptible events below.
				StoryManager.QueueEvents(speech.Events, this, listener);
			}
			
			// Uninterruptible events are executed regardless of whether speech was fine or aborted
			StoryManager.QueueEvents(speech.UninterruptibleEvents, this, listener);

			if (!interrupted)
			{
				// Non-interrupted speeches are popped from the speech queue after the events have queued,
				// to allow for self-locking speeches (like goodbye to single target)
				PopQueuedSpeech(speech, listener);
			}

			// A continuation is looked up only after an uninterrupted finish. The Goal receives
			// null for it when the speech was cut off.
			Speech cont = (!interrupted) ? StoryManager.Instance.GetContinue(this, listener, speech) : null;

			if (Goal != null)
                Goal.OnSpeechFinished(this, null, speech, interrupted, cont);
		}
		
		public void OnSpokenToStarted(Character character, Speech speech)
		{
			// Being spoken to refreshes what this character knows about the speaker.
			Target target = GetOrCreateTarget(character);

			target.UpdateLastKnownInfo();

			if (Goal != null)
                Goal.OnSpokenToStarted(this, null, character, speech);
		}

		public bool OnSpokenToFinished(Character speaker, Speech speech, bool interrupted, Speech cont)
		{
			// False when there is no Goal.
			return Goal != null && Goal.OnSpokenToFinished(this, null, speaker, speech, interrupted, cont);
		}

		public bool Speak(Speech speech)
		{
			return Speak(speech, null, 0);
		}

		public bool Speak(Speech speech, Character listener)
		{
			return Speak(speech, listener, 0);
		}

		/// <summary>
		/// A null speech is rejected. MustFinish speeches are queued first, so they stay queued
		/// even when the priority check below refuses them. A current speech with a higher
		/// Situation value blocks the new one, while an equal or lower one is finished as
		/// interrupted before the new speech starts.
		/// </summary>
		public bool Speak(Speech speech, Character listener, int param)
		{
			if (speech == null)
				return false;

			if (speech.MustFinish)
			{
				PushQueuedSpeech(speech, listener);
			}

			if (Speaking != null)
			{
				if (Speaking.Situation > speech.Situation)
					return false;

				OnSpeechFinished(true);
			}

			Speaking = speech;
			SpeechStartTime = Session.Instance.Time;

			// Fills SpeakingText and the SpeakingEmoticons list for this speech, listener and
			// param.
			SpeechBubble.BuildSpeechText(speech, this, listener, out SpeakingText, SpeakingEmoticons, param);

			if (speech.AnimationHash != 0)
			{
				// Positions in AnimationNameHashes run one ahead of Animation enum values, so a
				// hash found at position 5 maps to enum value 4.
				Animation anim = (Animation)(AnimationManager.AnimationNameHashes.IndexOf(speech.AnimationHash) - 1);

				// BlockEars and HeartAttack return to Idle1 afterwards. All other speech
				// animations return to CarryEquipment.
				Animation end = (anim == Animation.BlockEars || anim == Animation.HeartAttack) ? Animation.Idle1 : Animation.CarryEquipment;
				// _speechAnimStarted records whether the speech animation actually started, as 1
				// or 0.
				_speechAnimStarted = TryStartAnimation(anim, end, Reaction.SpeechAnim) ? 1 : 0;
			}

			if (speech.Interestingness > 0)
				StoryManager.Instance.OnInterestingSpeechStarted(this, speech.Interestingness);

			if (Zombie)
			{
				// Zombies play a random attack sound each time they speak.
				PlayVoiceSoundFromList(SoundManager.ZombieAttackSounds);
			}

			if (!speech.MustFinish)
			{
				// Non must-finish speeches are popped from the speech queue before events queue,
				// to avoid self locking via speech queue
				PopQueuedSpeech(speech, listener);
			}

			return true;
		}
		
		/// <summary>
		/// The first skip while the lips are still moving moves SpeechStartTime back so the lip
		/// time counts as elapsed, then returns. With 3 s of lip time and 1 s elapsed, the start
		/// moves to now minus 3 s. A later call finishes the speech as uninterrupted, unless
		/// onlySkipLipsMoving is set.
		/// </summary>
		public void SkipSpeech(bool onlySkipLipsMoving)
		{
			if (Speaking != null)
			{
				TimeSpan elapsed = Session.Instance.Time - SpeechStartTime;
				TimeSpan lipsTime = TimeSpan.FromSeconds(StoryManager.GetSpeechLipsMoveTime(SpeakingText));
				if (elapsed < lipsTime)
				{
					SpeechStartTime = Session.Instance.Time - lipsTime;
					return;
				}

				if (!onlySkipLipsMoving)
				{
					OnSpeechFinished(false);
				}
			}
		}

		/// <summary>
		/// No speech is never skippable; Important and OpenerToSelf speeches never are. UnderAttack
		/// speeches are skippable only when they carry no animation, and every other situation is
		/// skippable.
		/// </summary>
		public bool IsSpeechSkippable()
		{
			if (Speaking == null)
				return false;

			switch (Speaking.Situation)
			{
				case SpeechSituation.Important:
				case SpeechSituation.OpenerToSelf:
					return false;
				case SpeechSituation.UnderAttack:
					return Speaking.AnimationHash == 0;

				default:
					return true;
			}
		}

		/// <summary>
		/// An entry matches on the speech hash plus the same target reference, with null matching
		/// null. Returns -1 when there is no match.
		/// </summary>
		private int GetQueuedSpeechIndex(Speech speech, Character target)
		{
			for (int i = 0; i < QueuedSpeeches.Count; ++i)
			{
				if (QueuedSpeeches[i].Speech.Hash == speech.Hash && QueuedSpeeches[i].Target == target)
					return i;
			}

			return -1;
		}
		
		public void PushQueuedSpeech(Speech speech, Character target)
		{
			int index = GetQueuedSpeechIndex(speech, target);

			// Duplicates are not added, so each speech and target pair appears at most once; the
			// think bucket is updated either way.
			if (index == -1)
				QueuedSpeeches.Add(QueuedSpeech.Create(speech, target, TimeSpan.Zero));

			UpdateThinkBucket();
		}

		public void PopQueuedSpeech(Speech speech, Character target)
		{
			int index = GetQueuedSpeechIndex(speech, target);

			// NOTE: The speech is allowed to be missing here! As we can re-push the same speech multiple times
			//		Consider: player speaks to zombie, zombie runs away, player speaks again.
			//		Both speeches push the same speech to the same target (the zombie)
			//		first speech continues until zombie gets away, then pops (success)
			//		second speech continues until plays finishes and pops (second time its already popped)
			if (index != -1)
				QueuedSpeeches.RemoveAt(index);
		}

		public bool HasQueuedSpeechOfType(SpeechSituation sit)
		{
			if (Speaking != null && Speaking.Situation == sit)
				return true;

			for (int i = 0; i < QueuedSpeeches.Count; ++i)
			{
				if (QueuedSpeeches[i].Speech.Situation == sit)
					return true;
			}
			
			return false;
		}

		/// <summary>
		/// Rebuilds the entry in place with the new time, keeping its queue position. An unknown
		/// pair is ignored.
		/// </summary>
		public void SetQueuedSpeechLastFailedAttemptTime(Speech speech, Character target, TimeSpan time)
		{
			int index = GetQueuedSpeechIndex(speech, target);

			if (index != -1)
				QueuedSpeeches[index] = QueuedSpeech.Create(speech, target, time);
		}

		/// <summary>
		/// time is in seconds. A speech said at 100 s with time 30 counts as recent until 130 s.
		/// </summary>
		public bool HasSpokenSpeechRecently(Speech speech, Character target, int time)
		{
			int index = GetSpokenSpeechIndex(speech, target);
			
			return index != -1 && Session.Instance.Time < SpokenSpeeches[index].SpokenTime + TimeSpan.FromSeconds(time);
		}

		public int GetSpokenSpeechIndex(Speech speech, Character target)
		{
			// A null target is stored and matched as id 0.
			int target_id = (target != null) ? target.Id : 0;

			for (int i = 0; i < SpokenSpeeches.Count; ++i)
			{
				if (SpokenSpeeches[i].Speech.Hash == speech.Hash && SpokenSpeeches[i].TargetId == target_id)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Speeches with RepeatTime 0 are never remembered. Otherwise an existing entry for the
		/// pair is replaced, so there is at most one per pair. Each call marks story conditions
		/// dirty.
		/// </summary>
		public void RememberSpokenSpeech(Speech speech, Character target)
		{
			if (speech.RepeatTime == 0)
				return;

			int index = GetSpokenSpeechIndex(speech, target);

			if (index != -1)
				SpokenSpeeches[index] = SpeechMemory.Create(speech, target);
			else
				SpokenSpeeches.Add(SpeechMemory.Create(speech, target));

			StoryManager.Instance.SetConditionsDirty();
		}

		public Character GetListener()
		{
			SpeakToTarget stt = FindActiveGoal(GoalType.SpeakToTarget) as SpeakToTarget;

			if (stt != null)
				return stt.GetTargetCharacter();

			return null;
		}

		public void PlayVoiceSoundFromList(List<SoundEffect> soundEffects)
		{
			// Picks uniformly at random; an empty list plays nothing.
			if (soundEffects.Count > 0)
			{
				int ind = MathUtil.Rand.Next(soundEffects.Count);
				PlayVoiceSound(soundEffects[ind]);
			}
		}
		
		/// <summary>
		/// Plays nothing for a null sound or when the eyes are too far from the listeners to be
		/// heard. The emitter is created once and reused.
		/// </summary>
		public void PlayVoiceSound(SoundEffect soundEffect)
		{
			Session session = Session.Instance;

			if (soundEffect == null)
				return;
			
			if (session.SoundManager.IsTooFarAwayToHearSound(EyePosition))
				return;
			
			if (_voiceEmitter == null)
				_voiceEmitter = new AudioEmitter();
			
			// Apply position
			_voiceEmitter.Position = EyePosition * SoundManager.WorldScale;

			// Any voice still playing is stopped first, so a character has at most one voice
			// instance.
			StopVoiceSound();

			try
			{
				_voiceSoundInstance = soundEffect.CreateInstance();
				_voiceSoundInstance.Apply3D(session.SoundManager.Listeners, _voiceEmitter);
				// Volume scales with the settings value divided by 10, so SoundFXVolume 7 gives
				// 0.7 of WorldSoundVolume.
				_voiceSoundInstance.Volume = SoundManager.WorldSoundVolume * GameImpl.Instance.SoundFXVolume / 10.0f;
				// Hitting the platform's instance limit is swallowed, and the voice simply does
				// not play.
				_voiceSoundInstance.Play();
			}
			catch (InstancePlayLimitException)
			{
			}
		}

		public void StopVoiceSound()
		{
			if (_voiceSoundInstance != null)
			{
				// Stopped, disposed and dropped, so IsVoiceSoundPlaying reports false afterward.
				_voiceSoundInstance.Stop(); 
				_voiceSoundInstance.Dispose();
				_voiceSoundInstance = null;
			}
		}
		
		public bool IsVoiceSoundPlaying()
		{
			return _voiceSoundInstance != null && _voiceSoundInstance.State != SoundState.Stopped;
		}

		public bool IsControllableByPlayer()
		{
            // Dead characters and zombies are never controllable, even in the player community.
            if (!AliveAndNotZombie)
                return false;

			CommunityManager cm = Session.Instance.CommunityManager;
            return Community == cm.PlayerCommunity;
		}

		public bool HasMolotovCocktail()
		{
			return (Inventory.FindItemOfType(GameObjectType.MolotovCocktail) != null);
		}

		public bool HasRPGAndAmmo()
		{
			RPG rpg = Inventory.FindItemOfType(GameObjectType.RPG) as RPG;
			if (rpg == null)
				return false;

			// Only the player community also needs ammo, either loaded or spare in inventory.
			// Other characters qualify with the launcher alone.
			if (Community == Session.Instance.CommunityManager.PlayerCommunity)
			{
				if (rpg.CurrentAmmo <= 0 && Inventory.FindItemOfType(GameObjectType.RPGAmmo) == null)
					return false;
			}

			return true;
		}

		// HandleInput does the following:
		//  - Attack instigation
		//  - Throw instigation
		//  - Change weapon (into character's hand) instigation
		//  - Toggle flashlight instigation
		//  - Sprinting
		//  - Input-directed character movement (stealthy and non-stealthy walking and running)
		// The actual equipping/unequipping, throwing and attacking is handled by animation triggers.
		public void HandleInput(Input input)
		{
			// Reset on every call, so each early return leaves the character reported as not
			// moving.
			_movementSpeed = 0.0f;

			if (!Alive)
				return;

			if (Zombie)
				return;
			
			if (IsInsideBuildingUnderConstruction())
				return;

			if (InteractionCharacter != null)
				return;

			if (IsBeingBitten())
				return;
			
			if (AIOverridesControl())
			{
				// When AI takes over, direct control is dropped for this character.
				DirectControlled = false;
				return;
			}

			bool assultRifle = (EquipedItem != null && EquipedItem.GetGameObjectType() == GameObjectType.AssaultRifle);

			// Get direction of intended movement
			Vector2 dir = new Vector2(input.GetAnalogueState(InputFunction.MoveRight) - input.GetAnalogueState(InputFunction.MoveLeft),
									  input.GetAnalogueState(InputFunction.MoveForward) - input.GetAnalogueState(InputFunction.MoveBackward));
			
			// Some weapons have buffered attacks (only fire once per keypress)
			// whereas others have automatic attacks (fire as long as key is held)
			bool attack_button_pressed = assultRifle ? input.IsPressed(InputFunction.Fire) : input.IsJustPressed(InputFunction.Fire);
			// The HUD cursor can suppress an attack press entirely.
			if (Hud.Instance.Cursor.PreventAccidentalAttacks())
				attack_button_pressed = false;
			bool switch_to_previous = input.IsJustPressed(InputFunction.EquipPrevious);
			bool switch_to_next = input.IsJustPressed(InputFunction.EquipNext);

			Hud hud = Hud.Instance;
			Session session = Session.Instance;

			// MOVEMENT

			if (dir.LengthSquared() > 0.0f && _animation != Animation.Kick)
			{
				// Input is normalised only past unit length, which keeps partial stick tilt. A
				// keyboard diagonal (1,1) of length 1.41 is normalised, while a stick at (0.3,0.4)
				// keeps its length of 0.5.
				if (dir.LengthSquared() > 1.0f)
					dir.Normalize();

				// Set the angular intent to move
				DirectControlled = true;
				MarkPlayerControlled();

				Camera camera = session.GameCamera.Camera;
				// Movement is relative to the camera, flattened onto the XZ plane.
				Vector2 cam_dir_forwards = MathUtil.SafeNormalize(MathUtil.ToXZ(camera.Forward), Vector2.Zero);
				Vector2 cam_dir_right = MathUtil.SafeNormalize(MathUtil.ToXZ(camera.Right), Vector2.Zero);

				float run_speed = RunSpeed;

                // walk_speed is the cap. It is jog speed while locked on; otherwise, when
                // sprinting is allowed, it is run speed, or the out-of-breath speed once fatigue
                // net of adrenaline reaches 1.
                float walk_speed = JogSpeed;
                if (!hud.WantLockOnTarget)
                {
                    if (session.CanSprint())
                    {
                        walk_speed = (GetFatigueMinusAdrenaline() >= 1.0f) ? OutOfBreathRunSpeed : RunSpeed;
                    }
                }

				// Make long diagonals not much faster
				Vector2 motionXZ = cam_dir_right * dir.X * run_speed + cam_dir_forwards * dir.Y * run_speed;
				float mvt_speed = motionXZ.Length();
				// Motion is built at run speed and then scaled down to the cap. With RunSpeed 6
				// and JogSpeed 3, straight-ahead input gives 6, which is cut to 3.
				if (mvt_speed > walk_speed)
				{
					motionXZ *= walk_speed / mvt_speed;
					mvt_speed = walk_speed;
				}

				if (session.CanSprint())
				{
					session.EnableSprint();
				}

				// Faces the direction of motion, falling back to the current forward when the
				// motion is zero.
				DesiredFacingAngle = MathUtil.GetAngleFromNormalizedDir(MathUtil.SafeNormalize(motionXZ, MathUtil.ToXZ(Forward)));

				if (InsideBuilding == null)
				{
					// Velocity is added only outside buildings, scaled by frame time times frames
					// per frame; inside, _movementSpeed stays 0.
					float speed_scale = GameImpl.FrameTime * Session.Instance.GetFramesPerFrame();
					AddVelocityXZ(motionXZ * speed_scale, true);
					_movementSpeed = mvt_speed;
				}
			}

			// While sprinting is not yet allowed, holding Sprint or having any visible character
			// in combat enables it.
			if (!session.CanSprint())
			{
			    if (input.IsPressed(InputFunction.Sprint))
			    {
			        session.EnableSprint();
			    }

				foreach (Character other in Session.TerrainRenderer.VisibleCharacters)
				{
					if (other.InCombat)
					{
						session.EnableSprint();
						break;
					}
				}
			}
			
			// ORIENTATION

			// Other case where we rotate to face enemy
			if (hud.WantLockOnTarget || _animation == Animation.Kick ||
				(EquipedItem == null && _directControlledUpperBodyState == DirectControlledUpperBodyState.Attack))
			{
				// Set the angular intent to move
				DirectControlled = true;
				MarkPlayerControlled();

				// Change facing angle
				if (hud.TargetObject != null)
				{
					// Turns to face the centre of the target's bounding box on the XZ plane,
					// falling back to the current forward.
					DesiredFacingAngle = MathUtil.GetAngleFromNormalizedDir(MathUtil.SafeNormalize(MathUtil.ToXZ(hud.TargetObject.GetBoundingBoxCentre() - _position), MathUtil.ToXZ(Forward)));
				}
			}

			// CHANGE WEAPON INSTIGATION

			Gun gun = EquipedItem as Gun;

			if (attack_button_pressed)
			{
				if (EquipedItem == null || (EquipedItem is Weapon))
				{
					// Attacks start only in terrain and only when no weapon switch is pending.
					if (InTerrain && CurrentEquipedWeaponType == DesiredEquipedWeaponType)
					{
						// An empty gun reloads if spare ammo exists. Otherwise it switches to the
						// best idle gun, then to a Molotov; failing both, it dry-fires and
						// captures Fire until release, so the sound does not repeat while the
						// button is held.
						if (gun != null && gun.CurrentAmmo == 0)
						{
							if (Inventory.GetAmmoOfType(gun.GetAmmoType()) != null)
							{
								DirectControlledReload();
							}
							else
							{
								Gun new_gun = Inventory.GetBestGunForIdle(this);
								if (new_gun != null)
								{
									DesiredEquipedWeaponType = new_gun.GetGameObjectType();
								}
								else
								{
									if (Inventory.FindItemOfType(GameObjectType.MolotovCocktail) != null)
									{
										DesiredEquipedWeaponType = GameObjectType.MolotovCocktail;
									}
									else
									{
										session.SoundManager.PlaySound3D(SoundManager.GunDryFireSound, Position);
										input.Capture(InputFunction.Fire, Input.Captured.UntilReleased);
									}
								}
							}
						}
						else
						{
							// An assault rifle does not restart an attack already in progress;
							// other weapons only see presses, so each press starts a new attack.
							if (_directControlledUpperBodyState != DirectControlledUpperBodyState.Attack || !assultRifle) // attack not in progress
							{
								DirectControlledAttack();
							}
						}
					}
				}
			}

			if (switch_to_previous)
			{
                // -1 and +1 step backward or forward through the carried weapon types.
                DesiredEquipedWeaponType = Inventory.GetNextWeaponType(this, DesiredEquipedWeaponType, -1);
				DirectControlled = true;
				MarkPlayerControlled();
			}

			if (switch_to_next)
			{
                DesiredEquipedWeaponType = Inventory.GetNextWeaponType(this, DesiredEquipedWeaponType, +1);
				DirectControlled = true;
				MarkPlayerControlled();
			}

			if (input.IsJustPressed(InputFunction.Weapon_Fists))
			{
				// Invalid stands for bare fists.
				EquipWeaponType(GameObjectType.Invalid);
			}

			if (input.IsJustPressed(InputFunction.Weapon_Pistol))
			{
				EquipWeaponType(GameObjectType.Pistol);
			}

			if (input.IsJustPressed(InputFunction.Weapon_Shotgun))
			{
				EquipWeaponType(GameObjectType.Shotgun);
			}

			if (input.IsJustPressed(InputFunction.Weapon_AssaultRifle))
			{
				EquipWeaponType(GameObjectType.AssaultRifle);
			}

			if (input.IsJustPressed(InputFunction.Weapon_SniperRifle))
			{
				EquipWeaponType(GameObjectType.SniperRifle);
			}
			
			if (input.IsJustPressed(InputFunction.Weapon_RPG))
			{
			    EquipWeaponType(GameObjectType.RPG);
			}
			
			if (input.IsJustPressed(InputFunction.Weapon_MolotovCocktail))
			{
			    EquipWeaponType(GameObjectType.MolotovCocktail);
			}

			if (input.IsJustPressed(InputFunction.Weapon_Toolbox))
			{
				EquipWeaponType(GameObjectType.Toolbox);
			}

			if (input.IsJustPressed(InputFunction.Weapon_WateringCan))
			{
			    EquipWeaponType(GameObjectType.WateringCan);
			}

			if (input.IsJustPressed(InputFunction.Weapon_Corn))
			{
			    EquipWeaponType(GameObjectType.EarOfCorn);
			}

			if (input.IsJustPressed(InputFunction.Weapon_BrainScanner))
			{
				EquipWeaponType(GameObjectType.BrainScanner);
			}

			// An equip change is started only under direct control.
			if (DesiredEquipedWeaponType != CurrentEquipedWeaponType && DirectControlled)
			{
                DirectControlledEquip();
			}

			// An empty gun with spare ammo reloads automatically. DirectControlledReload does
			// nothing while another upper-body action runs, so this repeats until it starts.
			if (gun != null && gun.CurrentAmmo == 0 &&
				Inventory.GetAmmoOfType(gun.GetAmmoType()) != null)
			{
				DirectControlledReload();
			}
		}

		public void EquipWeaponType(GameObjectType obj_type)
		{

		    // Invalid is always accepted; any other type must be in inventory, or the deny sound
		    // plays.
		    if (obj_type == GameObjectType.Invalid || Inventory.FindItemOfType(obj_type) != null)
			{
			    DesiredEquipedWeaponType = obj_type;
			    DirectControlled = true;
			    MarkPlayerControlled();
			}
			else
			{
				SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
			}
		}

		public void DirectControlledAttack()
		{
			Animation anim = Animation.Attack;
			
			// Bare hands choose Attack2 half of the time.
			if (EquipedItem == null && MathUtil.RandomChoice(0.5f))
			{
				anim = Animation.Attack2;
			}

			if (TryStartDirectControlUpperBodyAnimation(anim, AnimationVariation.Count))
			{
				// The legs join the attack only when standing idle.
				if (_animation == Animation.Idle1)
				{
					TryStartDirectControlLowerBodyAnimation(anim);
				}

				DirectControlled = true;
				MarkPlayerControlled();
				_directControlledUpperBodyState = DirectControlledUpperBodyState.Attack;
			}
		}

		public void DirectControlledKick()
		{
			// A kick needs a free upper body and a successful Kick start on the lower body.
			if (_directControlledUpperBodyState == DirectControlledUpperBodyState.None &&
				TryStartDirectControlLowerBodyAnimation(Animation.Kick))
			{
				TryStartDirectControlUpperBodyAnimation(Animation.CarryEquipment, AnimationVariation.Count);

				DirectControlled = true;
				MarkPlayerControlled();
				_directControlledUpperBodyState = DirectControlledUpperBodyState.Kick;
			}
		}

		public void DirectControlledReload()
		{
			// A reload starts only when no other upper-body action is in progress.
			if (_directControlledUpperBodyState == DirectControlledUpperBodyState.None &&
				TryStartDirectControlUpperBodyAnimation(Animation.Reload, AnimationVariation.Count))
			{
				DirectControlled = true;
				MarkPlayerControlled();
				_directControlledUpperBodyState = DirectControlledUpperBodyState.Reload;
			}
		}

		/// <summary>
		/// Switching between two items takes two passes. While something is held an Unequip is
		/// played, and its animation event clears EquipedItem; a later call then sees empty hands
		/// and plays Equip.
		/// </summary>
		public void DirectControlledEquip()
		{
			if (_directControlledUpperBodyState == DirectControlledUpperBodyState.None)
			{
				Equipment new_item = Inventory.FindItemOfType(DesiredEquipedWeaponType);
				// Also returns when both are null, for example fists wanted while already
				// barehanded.
				if (new_item == EquipedItem)
					return;

				Animation anim = (EquipedItem == null) ? Animation.Equip : Animation.Unequip;
				// On Equip, EquipedItem is null and differs from new_item, so new_item is non-null
				// here.
				AnimationVariation var = (anim == Animation.Equip) ? new_item.AnimationVariation : AnimationVariation.Count;

				if (TryStartDirectControlUpperBodyAnimation(anim, var))
				{
					DirectControlled = true;
					MarkPlayerControlled();
					// A null new_item means the desired type is not in inventory or is fists, so
					// the state records Unequip.
					_directControlledUpperBodyState = (new_item != null) ? DirectControlledUpperBodyState.Equip : DirectControlledUpperBodyState.Unequip;
				}
			}
		}
		
		public void OnStartDirectControl()
		{
		}

		public void OnStopDirectControl()
		{
			// Clears both direct control and the major-AI-disabled flag.
			DirectControlled = false;
			_directControlledMajorAIDisabled = false;
		}
	}
}
