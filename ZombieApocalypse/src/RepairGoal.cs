/*
 * Goal that makes a character repair a damaged object of their own community, or capture one held
 * by another community, by alternating resource runs with hammering. GetFirstSubGoal picks the
 * next trip: walk up to the object if the character carries the needed resource or has leftover
 * units, otherwise fetch the resource from the nearest accessible building. GetNextSubGoal chains
 * the move, turn, toolbox equip and RepairAnim steps. It then spends resources through
 * LeftOverResources, applies the repair or capture fraction and loops until done. A failure
 * records _lastAttemptedTime, and IsPossible uses it to block a restart for
 * MinTimeBetweenAttempts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class RepairGoal : StateMachineGoal
    {
        /// <summary>
        /// Cooldown after a failed attempt; IsPossible refuses to start again until this much
        /// session time has passed.
        /// </summary>
        public static TimeSpan MinTimeBetweenAttempts = TimeSpan.FromSeconds(10);

        private TileObject Building;
        private bool Capturing;

        /// <summary>
        /// Starts a year in the past so the first IsPossible check is never blocked by the
        /// cooldown; ResetLastAttemptedTime restores the same value.
        /// </summary>
        private TimeSpan _lastAttemptedTime = TimeSpan.FromDays(-365);
        private MovementType _movementType = MovementType.Walk;

        /// <summary>
        /// Resource units already taken from the inventory but not yet applied. One item adds 1,
        /// and each hammer swing spends at most starAnimAmount of it, so fractions can remain
        /// between swings and across targets.
        /// </summary>
        private float[] LeftOverResources = new float[(int)ResourceType.Count];

        public override GoalType GetGoalType()
        {
            return GoalType.RepairGoal;
        }

        public RepairGoal()
        {
        }

        public override void Reflect(Reflector reflector, Character character)
        {
            base.Reflect(reflector, character);
            reflector.Add(ref Building);
            reflector.Add(ref Capturing);
            reflector.Add(ref _movementType);
            reflector.Add(ref _lastAttemptedTime);
            reflector.AddFloatArray(ref LeftOverResources);
        }

        public override Texture2D GetOverheadActionIcon()
        {
            return Cursor.CursorBuild;
        }

        /// <summary>
        /// Setting Finished while the goal is active ends the current run instead of redirecting
        /// the sub-goals already in progress.
        /// </summary>
        public void SetBuilding(Character character, Goal parent, TileObject building, bool capturing)
        {
            Building = building;
            Capturing = capturing;

            if (Active)
                Finished = true;
        }

        public void ClearBuilding(Character character, Goal parent)
        {
            Building = null;

            if (Active)
                Finished = true;
        }

        public void ResetLastAttemptedTime()
        {
            _lastAttemptedTime = TimeSpan.FromDays(-365);
        }

        /// <summary>
        /// Capturing requires the Capturing role and an object owned by another community.
        /// Repairing requires the Repairing role and the character's own community. The cooldown
        /// only blocks starting; it never stops a goal that is already active.
        /// </summary>
        public override bool IsPossible(Character character, Goal parent)
        {
            if (Building == null || Building.IsDestroyed())
                return false;

            if (character.Community == null)
                return false;

            if (Capturing)
            {
                if (character.Role != Role.Capturing)
                    return false;

                if (Building.GetCommunity() == character.Community)
                    return false;
            }
            else
            {
                if (character.Role != Role.Repairing)
                    return false;

                if (Building.GetCommunity() != character.Community)
                    return false;
            }

            if (!character.CanBreakOutOfDirectControlForMinorAI())
                return false;

            if (!Active && (Session.Instance.Time - _lastAttemptedTime) < MinTimeBetweenAttempts)
                return false;

            return true;
        }

        public override void OnActivate(Character character, Goal parent)
        {
            base.OnActivate(character, parent);

            // When no first step can be found, the goal finishes at once; the resource-shortage
            // paths have already cleared the role by then.
            var nextSubGoal = GetFirstSubGoal(character, parent);

            if (nextSubGoal != null)
                SetSubGoal(character, parent, nextSubGoal);
            else
                Finished = true;
        }

        /// <summary>
        /// Static scratch list shared by every instance, filled by
        /// FindNearbyFencesThatNeedRepairing and cleared after each search.
        /// </summary>
        private static List<TileObject> _nearbyObjects = new List<TileObject>();

        protected override Goal GetNextSubGoal(Character character, Goal parent)
        {
            var neededResourceType = GetNeededResourceType();

            // Amount spent per swing, capped at 1 and at what is still needed. A repair needing 4
            // units with damage fraction 0.1 gives min(1, 0.4) = 0.4, so the last swing does not
            // take more than is missing.
            float starAnimAmount = 1;
            if (Capturing)
                starAnimAmount = Math.Min(starAnimAmount, Building.GetCaptureResourceNeeded() * (1 - Building.GetCaptureFraction()));
            else
                starAnimAmount = Math.Min(starAnimAmount, Building.GetRepairResourceNeeded() * Building.GetDamageFraction());

            // At most one of the branches below matches the sub-goal that just ended. A failed
            // MoveAsCloseAsPossibleTo or MoveToAndTake matches none and falls through to the
            // cooldown at the end.
            var moveAsClose = SubGoal as MoveAsCloseAsPossibleTo;
            if (moveAsClose != null && moveAsClose.Success)

                // Turn towards nearest point
                return new TurnTo(Building.GetNearestTileTo(character.Tile));

            if (SubGoal is TurnTo)
            {
                // The toolbox must be equipped before the first swing; a finished Equip then leads
                // straight to RepairAnim.
                if (!(character.EquipedItem is Toolbox))
                {
                    var toolboxEquip = character.Inventory.FindItemOfType(GameObjectType.Toolbox);
                    if (toolboxEquip != null)
                        return new Equip(toolboxEquip);
                    else
                    {
                        // If we don't have a toolbox, we are pretty useless
                        character.SetRole(Role.None);
                        return null;
                    }
                }

                return new RepairAnim(Building);
            }

            if (SubGoal is Equip)
                return new RepairAnim(Building);

            // After waving the hammer, let's move closer to the building again
            if (SubGoal is RepairAnim)
            {
                // A new inventory item is used only when the leftover is below one swing. With
                // leftover 0.4 and swing 1, one item makes 1.4, the swing spends 1 and 0.4 is
                // kept. With no item left, the swing spends whatever leftover remains, possibly 0.
                if (LeftOverResources[(int)neededResourceType] < starAnimAmount)
                {
                    var resourceEquip = character.Inventory.GetResourceOfType(neededResourceType);
                    if (resourceEquip != null)
                    {
                        character.Inventory.UseItemOfType(character, resourceEquip.GetGameObjectType(), 1);
                        LeftOverResources[(int)neededResourceType] += 1;
                    }
                }

                float amountToReduce = Math.Min(starAnimAmount, LeftOverResources[(int)neededResourceType]);
                LeftOverResources[(int)neededResourceType] -= amountToReduce;

                if (Capturing)
                {
                    // The fraction passed is units over the total needed. A true result marks the
                    // capture as complete, and for Props ownership then moves to the character's
                    // community.
                    if (Building.CaptureBuilding(amountToReduce / Building.GetCaptureResourceNeeded(), character.Community))
                    {
                        // Assign new community
                        var prop = Building as Prop;
                        if (prop != null)
                            prop.SetCommunity(character.Community);

                        var speech = StoryManager.Instance.GetSpeechForSituation(character, null, SpeechSituation.CaptureComplete);
                        character.Speak(speech);
                        character.SetRole(Role.None);
                        return null;
                    }
                    else
                    {
                        // continue capturing
                        return GetFirstSubGoal(character, parent);
                    }
                }
                else
                {
                    // The repair fraction is units over the total needed: 0.4 of 4 removes 0.1 of
                    // damage. The job is complete once the damage fraction is 0 or below.
                    Building.RepairDamage(amountToReduce / Building.GetRepairResourceNeeded(), character.EyePosition);

                    if (Building.GetDamageFraction() <= 0)
                    {
                        // If we repaired a fence and there are other fences around that
                        // are beaten up, then go fix those.
                        if (Building is BaseFence)
                        {
                            // Moving on to the next fence keeps LeftOverResources, so unspent
                            // units carry over to it.
                            var fence = FindNearbyFencesThatNeedRepairing(character);
                            if (fence != null)
                            {
                                Building = fence;
                                return GetFirstSubGoal(character, parent);
                            }
                        }

                        var speech = StoryManager.Instance.GetSpeechForSituation(character, null, SpeechSituation.RepairsComplete);
                        character.Speak(speech);
                        character.SetRole(Role.None);
                        return null;
                    }
                    else
                    {
                        // keep going - look for more resources
                        return GetFirstSubGoal(character, parent);
                    }
                }
            }

            // After we've successfully reached the destination,
            // let's start repairing!
            var moveToAndTake = SubGoal as MoveToAndTake;
            if (moveToAndTake != null && moveToAndTake.SuccessfullyReachedDestination)
                return GetFirstSubGoal(character, parent);

            // Something has gone wrong-- give up for a while before trying again
            _lastAttemptedTime = Session.Instance.Time;
            return null;
        }

        private ResourceType GetNeededResourceType()
        {
            return Capturing ? Building.GetCaptureResourceType() : Building.GetRepairResourceType();
        }

        /// <summary>
        /// Chooses where to stand while hammering near posXZ. It starts from the footprint tile
        /// nearest that point. For footprints wider than one tile in both directions, it moves to a
        /// tile just outside the side the point lies toward. The result is then resolved to a
        /// passable tile near that spot.
        /// </summary>
        private TerrainCoord FindPositionToHammer(Character character, Vector2 posXZ)
        {
            var terrain = Terrain.Instance;

            // Find closest tile position
            var resultCoord = terrain.GetTileCoordForPosXZ(posXZ);
            resultCoord = Building.GetNearestTileTo(resultCoord);

            // Only if we have hit a long or wide enough building will we
            // redirect the character to hammer a tile off to the south or north,
            // like this:
            //
            // ######################################
            // ####                              ####
            // ####                              ####
            // ###X                              #X##
            //                  ^
            //                there

            // Figure out if we have open space on any of the four sides
            var spaceOnSides = Building.GetMaxTile() - Building.GetMinTile();
            // Both extents must be above zero, so a footprint only one tile wide or deep keeps the
            // plain nearest tile.
            if (spaceOnSides.X > 0 && spaceOnSides.Y > 0)
            {
                var boundingBox = Building.GetBoundingBox();

                Vector3 centre = new Vector3(
                    (boundingBox.Min.X + boundingBox.Max.X) * 0.5f,
                    (boundingBox.Min.Y + boundingBox.Max.Y) * 0.5f,
                    (boundingBox.Min.Z + boundingBox.Max.Z) * 0.5f);

                // Offsets from the bounding-box centre are divided by the half extents before
                // comparing. With half extents 4 in X and 2 in Z and a point offset of (2, 1.5),
                // the ratios are 0.5 against 0.75, so a tile north or south is chosen.
                if (Math.Abs((posXZ.X - centre.X) / (boundingBox.Max.X - centre.X)) >=
                    Math.Abs((posXZ.Y - centre.Z) / (boundingBox.Max.Z - centre.Z)))
                {
                    if (posXZ.X >= centre.X)
                        resultCoord.X = Building.GetMaxTile().X + 1;
                    else
                        resultCoord.X = Building.GetMinTile().X - 1;
                }
                else
                {
                    if (posXZ.Y >= centre.Z)
                        resultCoord.Y = Building.GetMaxTile().Y + 1;
                    else
                        resultCoord.Y = Building.GetMinTile().Y - 1;
                }
            }

            // The final standing tile comes from GetNearestPassableTileTo around the chosen
            // coordinate.
            return Building.GetNearestPassableTileTo(resultCoord, 5, character, null);
        }

        /// <summary>
        /// Returns a move to a hammering position when resources are at hand, a MoveToAndTake to
        /// fetch them from a building, or null after clearing the character's role.
        /// </summary>
        public Goal GetFirstSubGoal(Character character, Goal parent)
        {
            var neededResourceType = GetNeededResourceType();

            // Do we have the required building material in our inventory?
            if (character.Inventory.GetResourceOfType(neededResourceType) != null ||
                LeftOverResources[(int)neededResourceType] > 0)
            {
                var posXZ = Building.PosXZ;

                var prop = Building as Prop;
                if (prop != null)
                {
                    if (Capturing)
                    {
                        // find closest window that still needs capturing
                        var model = prop.Model;
                        // Windows are taken in order by capture fraction: with 4 windows and
                        // fraction 0.5 the index is 2. At fraction 1 the index equals Count, and
                        // the object's own position is kept.
                        var windowIndex = (int)(prop.GetCaptureFraction() * model.Windows.Count);

                        if (windowIndex < model.Windows.Count)
                            posXZ = MathUtil.ToXZ((model.Windows[windowIndex].Trans * prop.ModelWorld).Translation);
                    }
                    else
                    {
                        // For repairs, aims at the damage point nearest the character's eyes, or
                        // at the object's position when there is none.
                        var index = prop.FindDamagePointNearestPos(character.EyePosition);
                        if (index != -1)
                            posXZ = MathUtil.ToXZ(prop.DamagePoints[index].Pos);
                    }
                }

                var targetTile = FindPositionToHammer(character, posXZ);
                return new MoveAsCloseAsPossibleTo(_movementType, targetTile);
            }

            // Nope -- let's go get it from a convenient building
            var building = FindNearestBuildingWithNeededResources(character);
            if (building != null)
            {
                var resourceEquip = building.Inventory.GetResourceOfType(neededResourceType);
                // Checks room for the weight of one resource item before asking for the fetch.
                // Without room the character says so and gives up the role.
                if (character.HasInventorySpaceFor(resourceEquip.GetWeight()))
                    return new MoveToAndTake(character, building,
                        resourceEquip, (int)Math.Ceiling(Building.GetCaptureResourceNeeded()), false, _movementType);
                else
                {
                    var speech = StoryManager.Instance.GetSpeechForSituation(character, null, SpeechSituation.GatherTooHeavy);
                    character.Speak(speech);
                    character.SetRole(Role.None);
                    return null;
                }
            }
            else
            {
                // Speech can be null here, hence the check; the role is cleared either way, so the
                // goal does not keep retrying.
                var speech = StoryManager.Instance.GetSpeechForSituation(character, null, SpeechSituation.InsufficientResources);
                if (speech != null)
                    character.Speak(speech);

                character.SetRecentActivity(RecentActivityType.SpeakToSelf, null);
                character.SetRole(Role.None, true);
                return null;
            }
        }

        /// <summary>
        /// Searches a square of 10 tiles around the character for damaged fences of the same
        /// community and picks the closest within 10 units of XZ distance. A fence that needs no
        /// resource run is preferred: once one is chosen, fences that need a run cannot replace it
        /// even when closer.
        /// </summary>
        private BaseFence FindNearbyFencesThatNeedRepairing(Character character)
        {
            int radius = 10;
            float bestDistanceSquared = radius * radius;
            bool bestFenceNeedsResourceRunFirst = true;
            BaseFence bestFence = null;

            Terrain.Instance.GetObjectsInRect(character.Tile - new TerrainCoord(radius, radius),
                character.Tile + new TerrainCoord(radius, radius), _nearbyObjects);

            foreach (var obj in _nearbyObjects)
            {
                var fence = obj as BaseFence;

                if (fence != null)
                {
                    if (fence.GetCommunity() == character.GetCommunity() && fence.GetDamageFraction() > 0)
                    {
                        var needsResourceRun = character.Inventory.GetResourceOfType(fence.GetRepairResourceType()) == null &&
                            LeftOverResources[(int)fence.GetRepairResourceType()] <= 0;

                        // Prefer fences that don't need a resource run first
                        var distanceSquared = (character.PosXZ - obj.PosXZ).LengthSquared();
                        if (distanceSquared < bestDistanceSquared)
                        {
                            if (!needsResourceRun || bestFenceNeedsResourceRunFirst)
                            {
                                bestFence = fence;
                                bestDistanceSquared = distanceSquared;
                                bestFenceNeedsResourceRunFirst = needsResourceRun;
                            }
                        }
                    }
                }
            }

            _nearbyObjects.Clear();

            return bestFence;
        }

        /// <summary>
        /// Returns the building nearest by XZ distance to its bounding-box centre that passes
        /// IsBuildingAccessible and holds the needed resource, or null if none qualifies.
        /// </summary>
        private Prop FindNearestBuildingWithNeededResources(Character character)
        {
            var buildingManager = Session.Instance.BuildingManager;

            Prop bestBuilding = null;
            float bestDistance = float.MaxValue;

            foreach (var building in buildingManager.Buildings)
            {
                var distance = MathUtil.ToXZ(building.GetBoundingBoxCentre() - character.Position).LengthSquared();
                if (distance < bestDistance &&
                    IsBuildingAccessible(building, character) &&
                    building.Inventory.GetResourceOfType(GetNeededResourceType()) != null)
                {
                    bestBuilding = building;
                    bestDistance = distance;
                }
            }

            return bestBuilding;
        }

        /// <summary>
        /// A Building must be enterable if not full; other Props skip that check. For
        /// player-community characters, at least one tile corner of the prop must also have been
        /// explored.
        /// </summary>
        private bool IsBuildingAccessible(Prop prop, Character character)
        {
            var building = prop as Building;
            if (building != null)
            {
                if (!building.CouldEnterIfNotFull(character))
                    return false;
            }

            if (character.Community != null && character.Community.CommunityType == CommunityType.Player)
            {
                // don't collect resources from any building that hasn't been explored yet
                if (!Terrain.Instance.FogOfWar.IsAnyTileInRectCornersExplored(
                    prop.GetMinTile(), prop.GetMaxTile()))
                    return false;
            }

            return true;
        }
    }
}
