/*
 * An AI goal that sends a character to fetch ammunition for the guns it carries; it applies only
 * to characters that can be player-controlled but haven't been recently. IsPossible and
 * CalcPriority decide whether the goal can run and how strongly it competes with other goals.
 * OnActivate picks the nearest explored source within walking range and pushes a MoveToAndTake
 * sub-goal for one ammo type. GetNextSubGoal ends the goal once something has been taken.
 * _lastSearchedTime is set whenever a search or retrieval comes up empty, is kept through Reflect,
 * and limits attempts to one per MinTimeBetweenSearches.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CoreLib;
using EasyPak;
using ZombieApocalypse.Properties;

namespace ZombieApocalypse
{
    public class RestockAmmoGoal : StateMachineGoal
    {
        /// <summary>
        /// Cooldown measured from _lastSearchedTime; IsPossible applies it only while the goal is
        /// inactive.
        /// </summary>
        public static TimeSpan MinTimeBetweenSearches = TimeSpan.FromSeconds(10.0);

        private TimeSpan _lastSearchedTime;

        public RestockAmmoGoal()
        {
        }

        public override Texture2D GetOverheadActionIcon()
        {
            return Cursor.CursorAmmo;
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);
            // Adds the cooldown timestamp to the state the base goal already reflects.
            reflector.Add(ref _lastSearchedTime);
        }

        public override GoalType GetGoalType()
        {
            return GoalType.RestockAmmoGoal;
        }

        public override bool IsPossible(Character character, Goal parent)
        {
            if (!character.IsControllableByPlayer())
            {
                return false;
            }

            // A character that was recently under direct player control doesn't start fetching
            // ammo on its own.
            if (character.HasBeenPlayerControlledRecently(false))
            {
                return false;
            }

            if (character.Inventory.GetWeight() > character.GetMaxInventoryWeight() - 1.0f) // 1.0f reserved for ammo
            {
                return false;
            }

            // The cooldown and competing-need checks run only before activation, so an active goal
            // is not stopped by them.
            if (!Active)
            {
                Session session = Session.Instance;
                if (session.Time - _lastSearchedTime < MinTimeBetweenSearches)
                {
                    return false;
                }

                SurvivorGoal survivorGoal = parent as SurvivorGoal;
                if (survivorGoal != null && survivorGoal.SubGoal != null && !survivorGoal.SubGoal.Finished)
                {
                    // An unfinished hunger or thirst sub-goal blocks restocking. During a sleep
                    // sub-goal, the result is simply whether the character is asleep, and the base
                    // check is skipped.
                    switch (survivorGoal.SubGoal.GetGoalType())
                    {
                    case GoalType.SatisfyHunger:
                    case GoalType.SatisfyThirst:
                        return false;
                    case GoalType.SatisfyNeedForSleep:
                        return character.IsSleeping();
                    }
                }
            }

            return base.IsPossible(character, parent);
        }

        public override float CalcPriority(Character character, Goal parent)
        {
            if (!character.IsControllableByPlayer())
            {
                return 0.0f;
            }

            float priority = base.CalcPriority(character, parent);
            if (priority <= 0.0f)
            {
                return 0.0f;
            }

            // determine max ammo
            float ammoAmount = 0.0f;
            bool hasAmmo = false;
            for (int i = 0; i != character.Inventory.Count; ++i)
            {
                Gun gun = character.Inventory.GetItem(i) as Gun;
                if (gun != null)
                {
                    // Fill ratio per gun; for example, 21 rounds for a 7-round gun gives 3.0. The
                    // best-stocked gun decides the result, so one well-supplied gun is enough to
                    // lower the priority.
                    int currentAmmo = character.Inventory.GetAmmoCountOfType(gun.GetAmmoType(), true);
                    float currentPct = (float)currentAmmo / (float)gun.GetMaxAmmo();
                    ammoAmount = Math.Max(currentPct, ammoAmount);
                    hasAmmo = true;
                }
            }

            // return 0 if there is no ammo we can use
            if (!hasAmmo)
            {
                // hasAmmo is true whenever at least one gun is carried, even if no rounds remain.
                return 0.0f;
            }

            // raise the priority as ammo lowers
            float maxAmmoAmt = 2.0f;
            if (character.Role == Role.Guard)
            {
                maxAmmoAmt = 4.0f;
            }
            // Thresholds are measured in gun capacities. Above 2 (or 4 for guards), no restock is
            // wanted.
            if (ammoAmount > maxAmmoAmt)
            {
                return 0;
            }

            // Worked example: a non-guard whose best ratio is 0.5 gets 2 * 1.5 / 2 = 1.5, and one
            // with no rounds gets 2.0. An active goal adds 0.5 instead of 1.0.
            float ammoPriority = 2.0f * (maxAmmoAmt - ammoAmount) / maxAmmoAmt;
            return priority + (Active ? 0.5f : 1.0f) + ammoPriority;
        }

        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);

            Session session = Session.Instance;
            Terrain terrain = Terrain.Instance;

            // These flags select which ammo types count when checking candidate inventories, and
            // which type is fetched below.
            bool hasPistol = character.Inventory.FindItemOfType(GameObjectType.Pistol) != null;
            bool hasShotgun = character.Inventory.FindItemOfType(GameObjectType.Shotgun) != null;
            bool hasRifle = character.Inventory.FindItemOfType(GameObjectType.AssaultRifle) != null;
            bool hasSnipe = character.Inventory.FindItemOfType(GameObjectType.SniperRifle) != null;
            bool hasRPG = character.Inventory.FindItemOfType(GameObjectType.RPG) != null;

            // locate the closest place with ammo, measured in walking time
            Vector2 posXZ = character.PosXZ;
            BasicModelObject ammoSource = null;
            CoreLib.SpeechSituation ammoSpeechSituation = CoreLib.SpeechSituation.ScavengingAmmo;
            // Only sources within 30 seconds of straight-line walking are considered. Each
            // accepted candidate lowers this bound, so the loops end holding the nearest one.
            float ammoSourceTime = 30.0f;

            foreach (Character ch in session.CharacterManager.Characters)
            {
                // Only dead characters count, and only if they lie on explored tiles, hold ammo
                // for a carried gun and don't belong to a community the character avoids.
                if (!ch.Alive)
                {
                    float time = (MathUtil.ToXZ(ch.Position) - posXZ).Length() / Character.WalkSpeed;
                    if (time < ammoSourceTime)
                    {
                        TerrainCoord tilePos = ch.Tile;
                        if (terrain.FogOfWar.IsTileExplored(tilePos.X, tilePos.Y))
                        {
                            if (ch.Inventory.HasAmmo(hasPistol, hasShotgun, hasRifle, hasSnipe, hasRPG) && !character.WantToAvoidCommunity(ch.Community))
                            {
                                ammoSourceTime = time;
                                ammoSource = ch;
                                ammoSpeechSituation = CoreLib.SpeechSituation.ScavengingAmmo;
                            }
                        }
                    }
                }
            }

            foreach (Prop prop in session.BuildingManager.Buildings)
            {
                // Props are compared against the best corpse time as well, so a prop wins only if
                // it is strictly closer.
                float time = (MathUtil.ToXZ(prop.Position) - posXZ).Length() / Character.WalkSpeed;
                if (time < ammoSourceTime)
                {
                    if (terrain.FogOfWar.IsAnyTileInRectCornersExplored(prop.GetMinTile(), prop.GetMaxTile()))
                    {
                        if (prop.Inventory.HasAmmo(hasPistol, hasShotgun, hasRifle, hasSnipe, hasRPG))
                        {
                            Building building = prop as Building;
                            // Buildings must be enterable by this character. The community check
                            // below applies only to props that are not buildings.
                            if (building == null || building.CouldEnterIfNotFull(character)) // don't raid places we don't have the keys for
                            {
                                if (building != null || !character.WantToAvoidCommunity(prop.GetCommunityThatOwnsThisArea()))
                                {
                                    ammoSourceTime = time;
                                    ammoSource = prop;
                                    // The chosen speech depends on whether the prop belongs to the
                                    // character's own community.
                                    ammoSpeechSituation = prop.Community == character.Community ? CoreLib.SpeechSituation.FindingAmmo : CoreLib.SpeechSituation.ScavengingAmmo;
                                }
                            }
                        }
                    }
                }
            }

            // push the retrieval goal
            if (ammoSource != null)
            {
                EquipmentContainer sourceInventory = ammoSource.GetInventory();

                // Only one ammo type is fetched: the first one found in the source, checked in the
                // order RPG, sniper, rifle, shotgun, pistol. minAmt is the amount whose weight
                // must fit in the inventory, and maxAmt caps how much is taken.
                Equipment ammo = null;
                int minAmt = 0;
                int maxAmt = 0;

                // retrieve some of every usable ammo
                if (hasRPG && ammo == null)
                {
                    ammo = sourceInventory.FindItemOfType(GameObjectType.RPGAmmo);
                    minAmt = 1;
                    maxAmt = 6;
                }

                if (hasSnipe && ammo == null)
                {
                    ammo = sourceInventory.FindItemOfType(GameObjectType.SniperRifleAmmo);
                    minAmt = 4;
                    maxAmt = 40;
                }

                if (hasRifle && ammo == null)
                {
                    ammo = sourceInventory.FindItemOfType(GameObjectType.AssaultRifleAmmo);
                    minAmt = 30;
                    maxAmt = 160;
                }

                if (hasShotgun && ammo == null)
                {
                    ammo = sourceInventory.FindItemOfType(GameObjectType.ShotgunShell);
                    minAmt = 8;
                    maxAmt = 80;
                }
                    
                if (hasPistol && ammo == null)
                {
                    ammo = sourceInventory.FindItemOfType(GameObjectType.PistolAmmo);
                    minAmt = 7;
                    maxAmt = 70;
                }

                // if we found any, try for it
                if (ammo != null)
                {
                    // Requires room for at least minAmt rounds, for example 30 rounds of assault
                    // rifle ammo. Without that room, no sub-goal is set.
                    if (character.HasInventorySpaceFor(ammo.GetWeight() * minAmt))
                    {
                        SetSubGoal(character, parent, new MoveToAndTake(character, ammoSource, ammo, maxAmt, false));
                    }
                }
            }

            // With no source or no room, the goal ends and the cooldown starts.
            if (SubGoal == null)
            {
                Finished = true;
                _lastSearchedTime = session.Time;
            }
            else if (!Finished && ammoSource != null)
            {
                // Speech is attempted only when a retrieval is actually under way.
                CoreLib.Speech speech = StoryManager.Instance.GetSpeechForSituation(character, null, ammoSpeechSituation);
                if (speech != null)
                {
                    character.Speak(speech);
                }
            }
        }

        protected override Goal GetNextSubGoal(Character character, Goal parent)
        {
            MoveToAndTake take = SubGoal as MoveToAndTake;
            // A MoveToAndTake that took at least one item ends the goal with no further sub-goal.
            // Otherwise the search time is reset, so IsPossible stays false for
            // MinTimeBetweenSearches, and the base class picks the next step.
            if (take != null && take.AmountRetrieved > 0)
            {
                // we did retrieve something
                return null;
            }

            // we didn't get anything, so move somewhere else next time
            _lastSearchedTime = Session.Instance.Time;
            return base.GetNextSubGoal(character, parent);
        }
    }
}
