/*
 * Runs a character's per-frame AI and movement. Think first pulls the character back onto passable
 * ground, then runs Look, which adds seen characters to the Targets dictionary. It then refreshes
 * or prunes those targets and steps the active goal through PreUpdate, Update and PostUpdate.
 * Heard sounds and sightings both go through GetOrCreateTarget, and enemies seen or heard are
 * reported to the community through OnEncounteredThreat. Approval and respect summed from Memories
 * are tested against personality-adjusted threshold lines to decide attacking, joining and leaving
 * communities. Squad links are kept matched between SquadLeader and the leader's Followers list,
 * and every write to _route is made while holding a lock on Terrain.Instance.
 */
using System;
using System.Collections.Generic;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ZombieApocalypse;

namespace ZombieApocalypse {

public partial class Character : BasicModelObject {

#region Main
    // Update AI
    public void Think()
    {
        // Impassable-tile recovery applies only to a character on open terrain; inside a building,
        // or one still being built, the tile check is skipped entirely.
        if (InTerrain && InsideBuilding == null && !IsInsideBuildingUnderConstruction()) {
            Terrain terrain = Terrain.Instance;
            TerrainCoord tile = Tile;

            // Make sure we aren't somehow in an impassable state
            if (terrain.IsImpassable(tile.X, tile.Y) == true) {
                // Only move ourselves if it's safe to move
                if (IsRagdoll() == false) {
                    // Falls back to a passable tile found from _lastGoodTile, the most recent tile
                    // that passed this check, and snaps the character to that tile's centre; a
                    // ragdoll is never moved here.
                    TerrainCoord pos = GetNearestPassableTileTo(_lastGoodTile, 3);
                    SetPosition(terrain.GetTileCentrePos(pos));
                }
            }
            else {
                // Remembered only while passable, so a later impassable frame always has a valid
                // anchor to return to.
                _lastGoodTile = tile;
            }
        }

        // Look runs before the target loop so characters seen this frame are already in Targets
        // and marked visible when their Target.Update runs below.
        using (new ProfileMarker(_lookTimer)) {
            Look();
        }

        using (new ProfileMarker(_thinkTimer)) {
            bool controlledByPlayer = IsControllableByPlayer();

            // Entries can't be removed from a Dictionary while it is being enumerated (that
            // throws), so stale keys are gathered in _deleteList and removed after the loop.
            foreach (KeyValuePair<TileObject, Target> pair in Targets) {
                Target target = pair.Value;

                // A target with no references is kept while its object still exists and was seen
                // within the last 10 seconds; one last seen 12 seconds ago, or whose object is
                // deleted, is queued for removal. Referenced targets are never pruned here.
                if (target.RefCount == 0) {
                    if (target.Object.Deleted == false && target.TimeSinceLastVisible.TotalSeconds <= 10.0) {
                        continue;
                    }
                    _deleteList.Add(pair.Key);
                }
                else {
                    // The LastVisibleTime test skips targets already marked at the current session
                    // time, for example by Look earlier in this same Think.
                    if (controlledByPlayer == true) {
                        // Only check visibility for the player - everyone else gets sight range, which is purely a rough estimate
                        if (target.LastVisibleTime != Session.Instance.Time) {
                            // Update characters
                            Character character = target.Object as Character;
                            if (character != null) {
                                TerrainCoord tile = character.Tile;
                                if (Terrain.Instance.FogOfWar.IsTileVisible(tile.X, tile.Y) == true) {
                                    target.MarkVisible();
                                }
                            }
                            else if (target.Object != null && Terrain.Instance.FogOfWar.IsAnyTileInRectVisible(target.Object.GetMinTile(), target.Object.GetMaxTile()) == true) {
                                target.MarkVisible();
                            }
                        }
                    }
                    else {
                        // Idiot visibility
                        Character character = target.Object as Character;
                        // For AI characters every non-character target is marked visible each
                        // think; character targets only become visible through Look's sight checks
                        // or heard sounds.
                        if (character == null) {
                            target.MarkVisible();
                        }
                    }
                    
                    // Runs for every referenced target, whether or not it was marked visible this
                    // think.
                    target.Update();
                }
            }

            // A RestockTime of TimeSpan.Zero means no restock is scheduled; otherwise AI
            // characters restock once session time reaches it.
            if (controlledByPlayer == false && RestockTime != TimeSpan.Zero && Session.Instance.Time >= RestockTime) {
                Restock();
            }

            foreach (TileObject key in _deleteList) {
                Targets.Remove(key);
            }
            // Cleared so the shared list starts empty on the next Think.
            _deleteList.Clear();

            // Goal hooks get a null parent because _goal is the root of the goal chain.
            if (_goal != null) {
                _goal.PreUpdate(this, null);
                _goal.Update(this, null);
                _goal.PostUpdate(this, null);
            }
        }
    }
#endregion

#region Community interactions
/// <summary>
/// Decides whether an overheard attack should turn this character's community hostile to the
/// attacker's. The checks run in order: no target, no community on either side, the attacker being
/// one of ours, the attacker hitting its own community, or a zombie victim each rule it out. Then
/// it reacts if the victim is one of ours, or if the attacker's community is a looter one and the
/// victim belongs to our squad leader's community or, for characters that can follow the player, to
/// a Player-type community.
/// </summary>
private bool ShouldReactToAttackSound(Character source, TileObject target)
{
    if (target == null) {
        return false;
    }
    if (Community == null) {
        return false;
    }
    if (source.Community == null) {
        return false;
    }
    if (source.Community == Community) {
        return false;
    }
    // Same-community attacks are ignored, so infighting within another community never draws us
    // in.
    Community targetCommunity = target.GetCommunity();
    if (source.Community == targetCommunity) {
        return false;
    }
    Character targetCharacter = target as Character;
    // Attacks on zombies are never a reason to turn hostile.
    if (targetCharacter != null && targetCharacter.Zombie == true) {
        return false;
    }
    if (targetCommunity == Community) {
        return true;
    }
    // Lets squad members defend their leader's community against looters even when they belong to
    // a different community.
    if (SquadLeader != null && targetCommunity != null && targetCommunity == SquadLeader.Community && source.Community.IsLooterCommunity()) {
        return true;
    }
    if (CanFollowPlayer && targetCommunity != null && targetCommunity.CommunityType == CommunityType.Player && source.Community.IsLooterCommunity()) {
        return true;
    }
    return false;
}

// Called by the world whenever this person hears a sound and is awake
public void OnHearSound(AISoundType type, Character source, TileObject target)
{
    // Every listener, zombie or not, records the source as a target and calls OnVisible before the
    // zombie early-out, so hearing a sound also reveals where it came from.
    Target t = GetOrCreateTarget(source);
    t.OnVisible();

    if (Zombie == true) {
        return;
    }

    switch (type) {
        case AISoundType.Attack: {
            if (ShouldReactToAttackSound(source, target)) {
                // The ShouldReactToAttackSound checks guarantee that both Community and the
                // source's community are non-null at this point.
                Session.Instance.CommunityManager.SetRelationship(Community, source.GetCommunity(), CommunityRelationshipType.Hostile);
                // Player-controlled characters still change the relationship but leave the
                // community's threat response alone.
                if (IsControllableByPlayer() == false) {
                    // Let the community know, incase the community wants to react to it
                    Community.OnEncounteredThreat(this, source);
                }
            }
            break;
        }
    }
}
#endregion

#region Look
        /// <summary>
        /// The range is a count of tiles. Zombies always use ZombieSightRange and ignore every
        /// modifier; others add the equipped item's modifier and, when on terrain inside a
        /// building, the sight modifier of their inhabitant slot. For example, a base of 8, an item
        /// giving +2 and a slot giving -3 result in 7.
        /// </summary>
        public int GetSightRange() {
            // Zombies have a large sight radius so that they pick up on the player, then the area is swarmed
            if (Zombie == true) {
                return ZombieSightRange;
            }
            
            int sightRange = BaseSightRange;
            if (_equipedItem != null) {
                sightRange += _equipedItem.GetSightRangeModifierWhenEquiped();
            }
            if (_insideBuilding != null && InTerrain == true) {
                sightRange += _insideBuilding.GetInhabitantSlotDef(this).SightRangeModifier;
            }
            return sightRange;
        }
        private void Look() {
            if (InTerrain == false) {
                return;
            }
            
            // Populate the list of things which are visible
            Terrain terrain = Terrain.Instance;
            // The tile rectangle is a square centred on the character: a range of 8 gives tiles
            // (x-8, y-8) to (x+8, y+8), a 17 by 17 block. Its corners lie beyond the range, and
            // IsVisible's distance test trims them.
            TerrainCoord tilePosition = terrain.GetTileCoordForPos(_position);
            int sightRange = GetSightRange();
            terrain.GetObjectsInRect(tilePosition - new TerrainCoord(sightRange, sightRange),
                                     tilePosition + new TerrainCoord(sightRange, sightRange),
                                     _visibleObjects);
            Vector3 eyePos = EyePosition;
            Vector3 eyeDir = Forward;
            float sightRangeFloat = (float)sightRange;
            
            // Remove anything which isn't visible
            int j = 0;
            for (int i = 0; i < _visibleObjects.Count; i++) {
                TileObject obj = _visibleObjects[i];
                
                if (obj == this) {
                    continue; // Don't see ourself!
                }
                
                if (obj.IsVisible(eyePos, eyeDir, sightRangeFloat) == false) {
                    continue;
                }
                
                _visibleObjects[j] = obj;
                j++;
            }
            _visibleObjects.RemoveRange(j, _visibleObjects.Count - j);
            
            // Handle visible objects
            foreach (TileObject obj in _visibleObjects) {
                // Only characters are turned into targets here; buildings and other objects in
                // sight are dropped.
                Character character = obj as Character;
                
                if (character != null) {
                    // Add to the list of targets
                    Target charTarget = GetOrCreateTarget(character);
                    charTarget.MarkVisible();
                    
                    // Reported on every frame the enemy stays in view, not just the first time it
                    // appears.
                    if (Community != null && IsEnemy(character)) {
                        Community.OnEncounteredThreat(this, character);
                    }
                }
            }
        }
        #endregion

        #region Leader/Follower
        public void Follow(Character leader) {
            Follow(leader, true);
        }

        /// <summary>
        /// Reparents this character in the squad tree. It removes the character from the old
        /// leader's Followers, adds it to the new one's, and hands its own followers on to the new
        /// leader. Any active FollowGoal is then told about the change, the HUD and story
        /// conditions are refreshed, and the hangout location is updated if asked.
        /// </summary>
        public void Follow(Character leader, bool canSetHangOutLocation) {
            // Hacky check, but we need it to stop people accidentally becoming their own squad leader
            if (leader == this) {
                return;
            }

            if (leader != null) {
                // We should always override whatever we were doing before when we *pick up* a new leader
                SetLeaderCommand(null, null, true);
                
                // Orphaned people can join our squads
                if (leader.Community == Session.Instance.CommunityManager.PlayerCommunity && SquadId != 0) {
                    Community.RemoveFromSquad(this);
                }
            }
            
            // Remove from any existing squad leader
            if (SquadLeader != null && SquadLeader.Followers != null) {
                // Must run before SquadLeader is reassigned, since this is the only place the old
                // leader's list loses this character.
                SquadLeader.Followers.Remove(this);
            }
            
            // Set squad leader
            SquadLeader = leader;
            
            // Add to the new squad leader
            if (SquadLeader != null) {
                if (SquadLeader.Followers == null) {
                    SquadLeader.Followers = new List<Character>();
                }
                SquadLeader.Followers.Add(this);
                
                // Pass on our followers to the new squad leader
                if (Followers != null) {
                    // Each Followers[0].Follow call removes that follower from this list through
                    // the old-leader removal above, so the count falls by one each pass; without
                    // that removal this loop would never end. When leader is null the followers
                    // are kept.
                    while (Followers.Count > 0) {
                        Followers[0].Follow(leader);
                    }
                }
            }

            // If we're already doing a FollowGoal then tell it to reset
            if (_goal != null) {
                FollowGoal followGoal = _goal.GetFollowGoal();
                if (followGoal != null) {
                    followGoal.OnSquadLeaderChanged(this, _goal);
                }
            }

            // Player-controlled characters leaving a squad take their current tile as the hangout;
            // joining a squad invalidates the hangout.
            if (canSetHangOutLocation == true && IsControllableByPlayer() == true) {
                if (leader == null) {
                    // Update a potential hangout location - a starting point for a new squad
                    HangOutLocation = Tile;
                }
                else {
                    // Reset HangOutLocation or a Guard goal will always override us
                    HangOutLocation = TerrainCoord.Invalid;
                }
            }
            
            // Update HUD for any followers / commands to appear
            if (IsControllableByPlayer() == true || CanFollowPlayer == true) {
                Hud.Instance.ShowFocusedCharacterHud();
            }
            
            // Any story conditions are affected by who our own conditions are
            StoryManager.Instance.SetConditionsDirty();
        }
#endregion

#region Personality / Values / Approval
        /// <summary>
        /// Personality is a bit set indexed by the PersonalityType value; a type with value 3 sets
        /// or clears bit 8. Setting a bit that is already set, or clearing one already clear,
        /// changes nothing.
        /// </summary>
        public void SetPersonality(PersonalityType personalityType, bool val) {
            if (val == true) {
                Personality |= 1 << (int)personalityType;
            }
            else {
                Personality &= ~(1 << (int)personalityType);
            }
        }

        public bool HasPersonality(PersonalityType personalityType) {
            return (Personality & (1 << (int)personalityType)) != 0;
        }

        /// <summary>
        /// Opposing traits cancel: the result is 1 if only the asked trait is set, -1 if only its
        /// opposite is set, and 0 if both or neither are set. For example, with Fickle set and
        /// Loyal unset, Fickle gives 1 and Loyal gives -1. Types with no pair listed here give 0 or
        /// 1.
        /// </summary>
        public int GetPersonality(PersonalityType personalityType) {
            int value = HasPersonality(personalityType) ? 1 : 0;
            switch (personalityType) {
                case PersonalityType.Compassionate: value -= HasPersonality(PersonalityType.Detatched) ? 1 : 0; break;
                case PersonalityType.Detatched:     value -= HasPersonality(PersonalityType.Compassionate) ? 1 : 0; break;
                case PersonalityType.Idealistic:    value -= HasPersonality(PersonalityType.Cynical) ? 1 : 0; break;
                case PersonalityType.Cynical:       value -= HasPersonality(PersonalityType.Idealistic) ? 1 : 0; break;
                case PersonalityType.Intelligent:   value -= HasPersonality(PersonalityType.Thick) ? 1 : 0; break;
                case PersonalityType.Thick:         value -= HasPersonality(PersonalityType.Intelligent) ? 1 : 0; break;
                case PersonalityType.Friendly:      value -= HasPersonality(PersonalityType.Withdrawn) ? 1 : 0; break;
                case PersonalityType.Withdrawn:     value -= HasPersonality(PersonalityType.Friendly) ? 1 : 0; break;
                case PersonalityType.Loyal:         value -= HasPersonality(PersonalityType.Fickle) ? 1 : 0; break;
                case PersonalityType.Fickle:        value -= HasPersonality(PersonalityType.Loyal) ? 1 : 0; break;
                case PersonalityType.Bully:         value -= HasPersonality(PersonalityType.Dominant) ? 1 : 0; break;
                case PersonalityType.Dominant:      value -= HasPersonality(PersonalityType.Bully) ? 1 : 0; break;
                case PersonalityType.Submissive:    value -= HasPersonality(PersonalityType.Bold) ? 1 : 0; break;
                case PersonalityType.Bold:          value -= HasPersonality(PersonalityType.Submissive) ? 1 : 0; break;
            }
            return value;
        }
        
        /// <summary>
        /// Dead characters are never enemies. A survivor and a zombie are enemies unless one of the
        /// exceptions below applies. Two characters of the same kind are enemies only if both have
        /// communities, those differ, and the community manager marks them Hostile. A building is
        /// an enemy when any inhabitant is, and any other object is not.
        /// </summary>
        public bool IsEnemy(TileObject obj) {
            Character character = obj as Character;
            if (character != null) {
                // Don't target dead characters
                if (character.Alive == false) {
                    return false;
                }

                // Survivors and zombies are always enemies of each other
                if (character.Zombie != Zombie) {
                    // Can't attack cassie unless we're supposed to
                    if (character.GetUniqueID() == UNIQUEID_CassieShort && StoryManager.Instance.IsQuestActive(ActiveQuest.QUEST_KillCassie) == false) {
                        return false;
                    }
                    // A character of the other kind is also spared during the moment its invisible
                    // strain has just activated.
                    if (character.InvisibleStrainJustActivated == true) {
                        return false;
                    }
                    return true;
                }
                else {
                    // Not enemies from the same community
                    if (character.Community == Community) {
                        // This also covers two characters that both have no community, which are
                        // never enemies of each other.
                        return false;
                    }
                    // We must have a community and the target must have a community for there to possibly be an enemy
                    if (Community == null) {
                        return false;
                    }
                    if (character.Community == null) {
                        return false;
                    }
                    // Ask the world if these two communities are enemies
                    return Session.Instance.CommunityManager.GetRelationship(Community, character.Community) == CommunityRelationshipType.Hostile;
                }
            }
            
            // The only other object we can *really* target is a building (for zombies to swarm, for example)
            Building building = obj as Building;
            // The recursion goes only one level deep, because inhabitants are characters; a
            // building with no inhabitants is never an enemy.
            if (building != null) {
                foreach (Character inhabitant in building.Inhabitants) {
                    // Is an enemy if any of its inhabitants are an enemy. This stops zombies constantly switching targets in an apocalypse setting
                    // where people are constantly moving into and out of the same building.
                    if (inhabitant != null && IsEnemy(inhabitant)) {
                        return true;
                    }
                }
            }
            
            return false;
        }

        // Whether or not we should declare war on a newly created community, or if the person this is called on is in the 'new' community
        public bool WantToDeclareWar(TileObject obj) {
            // Plots this character's (respect, approval) for the other character and attacks when
            // the point lies on or below the line from (-100, withMinRespect) to (100,
            // withMaxRespect). With the default -70 and -110 and no personality change, the
            // threshold at respect 0 is approval -90: approval -100 gives a dot product of -2000,
            // so it attacks; approval -80 gives +2000, so it holds off.
            Character character = obj as Character;
            if (character != null) {
                // Never declare war on the dead
                if (character.Alive == false) {
                    return false;
                }

                // Never declare war on ourselves
                if (character.Community == Community && Community != null) {
                    return false;
                }

                if (Community != null && character.Community != null) {
                    // Peacetime from before the apocalypse
                    if (Session.Instance.CommunityManager.GetRelationship(Community, character.Community) == CommunityRelationshipType.Ceasefire) {
                        return false;
                    }
                }
                
                float approval;
                float respect;
                CalcApprovalRating(character, out approval, out respect);

                float withMinRespect;
                float withMaxRespect;
                GetAttackOnSightApprovalThreshold(out withMinRespect, out withMaxRespect);
                
                // The out values of GetAttackOnSightApprovalThreshold are used as approval heights
                // of the line at its two respect ends.
                Vector2 a = new Vector2(respect, approval);
                Vector2 b = new Vector2(-100f, withMinRespect);
                Vector2 c = new Vector2(100f, withMaxRespect);
                Vector2 ab = c - b;
                Vector2 normal = new Vector2(-ab.Y, ab.X);
                bool wantsToAttack = Vector2.Dot(a - b, normal) <= 0;
                
                return wantsToAttack;
            }
            return false;
        }

        /// <summary>
        /// Tests whether respect is on or to the right of a sloped line in (respect, approval)
        /// space. The required respect is requiredRespectAt0Approval at approval 0, rising by
        /// approvalRange at approval -100 and falling by it at approval 100. With 20 and 30 the
        /// line runs from (50, -100) to (-10, 100); at approval 0, respect 30 passes (dot -2000)
        /// and respect 10 fails (+2000). A range of 0 reduces this to respect being at least the
        /// required value.
        /// </summary>
        public static bool RespectExceeds(float approval, float respect, float requiredRespectAt0Approval, float approvalRange)
        {
            Vector2 p = new Vector2(respect, approval);
            Vector2 b = new Vector2(requiredRespectAt0Approval + approvalRange, -100f);
            Vector2 c = new Vector2(requiredRespectAt0Approval - approvalRange, 100f);
            Vector2 bc = c - b;
            Vector2 normal = new Vector2(-bc.Y, bc.X);
            return Vector2.Dot(p - b, normal) <= 0;
        }

        /// <summary>
        /// Mirror of RespectExceeds for approval: the required approval is
        /// requiredApprovalAt0Respect at respect 0, plus respectRange at respect -100 and minus it
        /// at respect 100. With 0 and 20, the point (respect 0, approval 0) lies exactly on the
        /// line (dot 0) and passes, while approval -10 fails (dot -2000).
        /// </summary>
        public static bool ApprovalExceeds(float approval, float respect, float requiredApprovalAt0Respect, float respectRange)
        {
            Vector2 p = new Vector2(respect, approval);
            Vector2 a = new Vector2(-100f, requiredApprovalAt0Respect + respectRange);
            Vector2 b = new Vector2(100f, requiredApprovalAt0Respect - respectRange);
            Vector2 ab = b - a;
            Vector2 normal = new Vector2(-ab.Y, ab.X);
            return Vector2.Dot(p - a, normal) >= 0;
        }

        /// <summary>
        /// Refuses anyone whose community this character would want to leave. Otherwise the
        /// required respect falls linearly from withMinApproval at approval -100 to withMaxApproval
        /// at approval 100, and the character joins when the point lies on or to the right of that
        /// line. With the defaults 90 and 10, approval 0 needs respect 50: respect 50 gives a dot
        /// product of 0 and joins, while respect 40 gives 2000 and refuses.
        /// </summary>
        public bool WantJoinCommunity(Character asker) {
            if (WantLeaveCommunity(asker.Community) == true) {
                return false;
            }

            float approval;
            float respect;
            CalcApprovalRating(asker, out approval, out respect);
            float withMinApproval;
            float withMaxApproval;
            GetJoinCommunityRespectThreshold(out withMinApproval, out withMaxApproval);

            Vector2 p = new Vector2(respect, approval);
            Vector2 a = new Vector2(withMinApproval, -100f);
            Vector2 b = new Vector2(withMaxApproval, 100f);
            Vector2 ab = b - a;
            Vector2 normal = new Vector2(-ab.Y, ab.X);
            return Vector2.Dot(p - a, normal) <= 0;
        }

        /// <summary>
        /// Leaves when respect for the community's leader is on or below a line running from
        /// respect 0 at approval -100 to respect -60 at approval 100 (defaults). At approval 0 the
        /// line sits at respect -30: respect -40 gives a dot product of +2000 and leaves, and -20
        /// gives -2000 and stays. The unique ID check makes one character always stay by this test.
        /// </summary>
        public bool WantLeaveCommunity(Community community) {
            // Kit is the only one who has a burning hatred of Sarah, so we always leave Sarah's community using that
            if (_uniqueID == UNIQUEID_KitWakeman) {
                return false;
            }

            float approval;
            float respect;
            CalcApprovalRating(community.Leader, out approval, out respect);

            float withMinApproval;
            float withMaxApproval;
            GetLeaveCommunityRespectThreshold(out withMinApproval, out withMaxApproval);
            Vector2 p = new Vector2(respect, approval);
            Vector2 a = new Vector2(withMinApproval, -100f);
            Vector2 b = new Vector2(withMaxApproval, 100f);
            Vector2 ab = b - a;
            Vector2 normal = new Vector2(-ab.Y, ab.X);
            return Vector2.Dot(p - a, normal) >= 0;
        }
        #endregion

        /// <summary>
        /// The out values are approval levels: withMinRespect is the attack threshold at respect
        /// -100, and withMaxRespect is the threshold at respect 100.
        /// </summary>
        public void GetAttackOnSightApprovalThreshold(out float withMinRespect, out float withMaxRespect) {
            withMinRespect = -70f;
            withMaxRespect = -110f;
            
            if (HasPersonality(PersonalityType.Conformist) == true) {
                // Reduced requirement for someone to be attacked on sight
                withMinRespect -= MaxInventoryWeightAtMinStrength;
            }

            // GetPersonality returns -1, 0 or 1, so a Fickle person's attack line drops by 10 at
            // the low-respect end, and a Loyal one's line rises by 10.
            float strength = GetPersonality(PersonalityType.Fickle);
            withMinRespect -= strength * 10f;
            withMaxRespect -= strength * MaxInventoryWeightAtMinStrength;
        }

        public void GetJoinCommunityRespectThreshold(out float withMinApproval, out float withMaxApproval) {
            // The out values are respect levels on the join line: withMinApproval at approval -100
            // and withMaxApproval at approval 100.
            withMaxApproval = 10f;
            withMinApproval = 90f;
            
            float strength = GetPersonality(PersonalityType.Fickle);
            // Fickle raises the respect needed at approval -100 from 90 to 130, beyond the clamp
            // of 100. No amount of respect can then overcome the lowest approval; Loyal lowers
            // it to 50.
            withMinApproval += strength * 40f;
        }

        /// <summary>
        /// The out values are respect levels on the leave line: withMinApproval (default 0) at
        /// approval -100 and withMaxApproval (default -60) at approval 100.
        /// </summary>
        public void GetLeaveCommunityRespectThreshold(out float withMinApproval, out float withMaxApproval) {
            withMaxApproval = -60f;
            withMinApproval = 0f;
            float selfish = GetPersonality(PersonalityType.Detatched);
            // A Detatched person's high-approval end moves from -60 to -100 respect, so they leave
            // more readily. Fickle pushes the low-approval end up the same way.
            withMaxApproval -= selfish * 40f;
            
            float strength = GetPersonality(PersonalityType.Fickle);
            withMinApproval += strength * 40f;
        }

        /// <summary>
        /// Rating of oneself is always (approval 100, respect 0). For anyone else it sums the
        /// memory contributions whose actor is that character, plus MadeParanoid memories by anyone
        /// in the same community. A memory matching both tests counts once. Each total is clamped
        /// to -100 to 100, so approval contributions of +30 and +90 give 100.
        /// </summary>
        public void CalcApprovalRating(Character character, out float approval, out float respect) {
            // We're on the up about ourselves
            if (character == this) {
                approval = 100f;
                respect = 0f;
                return;
            }
            
            approval = 0f;
            respect = 0f;
            for (int i = 0; i < Memories.Count; i++) {
                // Const character individual memories, like asking people to join the community
                if (Memories[i].Actor == character ||
                    // Leader adds community history into the mix
                    (Memories[i].Type == MemoryType.MadeParanoid && Memories[i].Actor.Community == character.Community)) {
                    approval += Memories[i].ApprovalContribution;
                    respect += Memories[i].RespectContribution;
                }
            }

            approval = MathHelper.Clamp(approval, -100f, 100f);
            respect = MathHelper.Clamp(respect, -100f, 100f);
        }

        /// <summary>
        /// Sums the magnitudes of the same memories without clamping and without the self case, so
        /// contributions of +40 and -40 give 80 here but 0 in CalcApprovalRating.
        /// </summary>
        public void CalcAbsApprovalRating(Character character, out float approval, out float respect) {
            approval = 0f;
            respect = 0f;
            for (int i = 0; i < Memories.Count; i++) {
                // Const character individual memories, like asking people to join the community
                if (Memories[i].Actor == character ||
                    // Leader adds community history into the mix
                    (Memories[i].Type == MemoryType.MadeParanoid && Memories[i].Actor.Community == character.Community)) {
                    approval += Math.Abs(Memories[i].ApprovalContribution);
                    respect += Math.Abs(Memories[i].RespectContribution);
                }
            }
        }

        /// <summary>
        /// Memories by the community's leader count in full and those by other members at half
        /// weight: leader +20 and member +20 give 30. Each total is clamped to -100 to 100. A null
        /// community matches memories whose actor has no community.
        /// </summary>
        public void CalcCommunityApprovalRating(Community community, out float approval, out float respect) {
            approval = 0f;
            respect = 0f;
            for (int i = 0; i < Memories.Count; i++) {
                if (Memories[i].Actor.Community == community) {
                    float mod = Memories[i].Actor == community.Leader ? 1f : 0.5f;
                    approval += Memories[i].ApprovalContribution * mod;
                    respect += Memories[i].RespectContribution * mod;
                }
            }

            approval = MathHelper.Clamp(approval, -100f, 100f);
            respect = MathHelper.Clamp(respect, -100f, 100f);
        }

        #region Targeting
        /// <summary>
        /// Returns null when the object isn't tracked; it never creates an entry.
        /// </summary>
        public Target GetTarget(TileObject obj) {
            Target target;
            Targets.TryGetValue(obj, out target);
            return target;
        }
        
        /// <summary>
        /// A new entry snapshots the object's last known info when it is created. Later calls for
        /// the same object return the same Target instance, so sight, sound and goals all share it.
        /// </summary>
        public Target GetOrCreateTarget(TileObject obj) {
            Target target;
            if (!Targets.TryGetValue(obj, out target)) {
                target = new Target(obj);
                target.UpdateLastKnownInfo();
                Targets[obj] = target;
            }
            return target;
        }
        #endregion
        #region Visibility
        /// <summary>
        /// The target point is this character's EyePosition. Anything farther than sightRange from
        /// the viewer's eye is rejected before the raycast, so a target 12 units away is not
        /// visible with a range of 10. The ray is cast only over the measured distance, so an
        /// object behind the target cannot block it.
        /// </summary>
        public override bool IsVisible(Vector3 eyePos, Vector3 eyeDir, float sightRange) {
            // Pure simple sphere vs point test
            Terrain terrain = Terrain.Instance;
            Vector3 targetPos = EyePosition;
            Vector3 dir = targetPos - eyePos;
            float dist = dir.Length();
            if (dist > sightRange) {
                return false;
            }
            dir /= dist;
            
            // Pure raycast test. This doesn't check that the target is within view, because *we don't have vision cones*
            return terrain.RayCast(new Ray(eyePos, dir), dist, 0).HitObject != terrain;
        }

        /// <summary>
        /// With debug fog of war off, everything is targetable. Otherwise the HUD's locked target
        /// stays targetable even when fogged, and anyone else needs a visible tile.
        /// </summary>
        public override bool IsTargetable() {
            if (FogOfWar.DebugFogOfWarEnabled == false) {
                return true;
            }

            if (Hud.Instance.LockedTargetObject == this) {
                return true;
            }
            
            TerrainCoord tile = Tile;
            return Terrain.Instance.FogOfWar.IsTileVisible(tile.X, tile.Y);
        }

        /// <summary>
        /// Same as IsTargetable without the locked-target exception.
        /// </summary>
        public override bool IsVisibleInFogOfWar() {
            if (FogOfWar.DebugFogOfWarEnabled == false) {
                return true;
            }

            TerrainCoord tile = Tile;
            return Terrain.Instance.FogOfWar.IsTileVisible(tile.X, tile.Y);
        }
        
        #endregion
        #region Impassibility
/// <summary>
/// Option bit 1 asks whether the character is blocking by standing still, and bit 2 whether it is
/// blocking while moving. Only the tile under the bounding box centre is blocked, and dead
/// characters never block. For example, options 1 with an empty route gives true, options 2 while
/// still gives false, and options 3 blocks whenever a living character is on the tile.
/// </summary>
public override bool IsImpassable(Character requester, int options, TerrainCoord tile, CompressedTerrainCoord from) {
    if (Alive == false) {
        return false; // Dangerous to be here, but not worthy of path blocking
    }
    
    // No request, no concern
    if ((options & (1 | 2)) == 0) {
        return false;
    }
    
    // We don't care if we aren't checking this tile
    TerrainCoord ourTile = Terrain.Instance.GetTileCoordForPos(GetBoundingBoxCentre());
    if (ourTile != tile) {
        return false;
    }
    
    // When route is empty or we're going to our current tile, we're standing still
    bool isStill = _route.Count == 0 || (_route.Count == 1 && _route[0] == ourTile);
    if ((options & 1) != 0 && isStill) {
        return true;
    }
    
    if ((options & 2) != 0 && isStill == false) {
        return true;
    }
    return false;
}
        #endregion

        #region Goals
        // For AI only
        public Goal Goal {
            // The setter deactivates the old goal before activating the new one; assigning the
            // goal that is already set deactivates it and then activates it again.
            get {
                return _goal;
            }
            set {
                if (_goal != null) {
                    _goal.OnDeactivate(this, null);
                }
                _goal = value;
                if (_goal != null) {
                    _goal.OnActivate(this, null);
                }
            }
        }
        #endregion
        #region AI Goal extensions
        public Texture2D GetOverheadActionIcon() {
            if (_goal == null) {
                return null;
            }
            
            return _goal.GetOverheadActionIcon();
        }
        #endregion

        public bool AIOverridesControl() {
            return _goal != null && _goal.AIOverridesControl(this);
        }

        #region Leader commands
        /// <summary>
        /// Does nothing when there is no goal.
        /// </summary>
        public void SetLeaderCommand(Goal goal, TileObject target, bool fromPlayer = false) {
            // We always have a Self goal to fall back on
            if (_goal != null) {
                _goal.SetLeaderCommand(this, null, goal, target, fromPlayer);
            }
        }
        
        public Goal GetLeaderCommand() {
            if (_goal != null) {
                return _goal.GetLeaderCommand();
            }
            // Other goals like Sleeping don't do anything
            return null;
        }

        /// <summary>
        /// A missing goal counts as finished, so callers waiting on a command are never blocked.
        /// </summary>
        public bool IsLeaderCommandFinished() {
            // We always have a Self goal to fall back on
            return _goal == null || _goal.IsLeaderCommandFinished(this);
        }
        #endregion

        #region Scripted goals
        /// <summary>
        /// The marker is stored whatever the goal is, so GetScriptedGoalMarker returns it even when
        /// the goal isn't a SurvivorGoal and no scripted goal was set.
        /// </summary>
        public void SetScriptedGoalMarker(TileObject marker, MovementType movementType, bool disableWhenReachedMarker, float priorityOverride) {
            ScriptedGoalMarker = marker;
            // We always have a Self goal to fall back on
            SurvivorGoal survivorGoal = _goal as SurvivorGoal;
            if (survivorGoal != null) {
                survivorGoal.SetScriptedGoalMarker(this, null, marker, movementType, disableWhenReachedMarker, priorityOverride);
            }
        }
        
        public TileObject GetScriptedGoalMarker() {
            return ScriptedGoalMarker;
        }
        
        public ScriptedGoal GetScriptedGoal() {
            // We always have a Self goal to fall back on
            SurvivorGoal survivorGoal = _goal as SurvivorGoal;
            if (survivorGoal != null) {
                return survivorGoal.GetScriptedGoal();
            }
            // Other goals like Sleeping don't do anything
            return null;
        }
        #endregion

        /// <summary>
        /// Finds the gather sub-goal, resets its last-attempted time and marks it finished. The
        /// call does nothing when the goal isn't a SurvivorGoal or has no such sub-goal. The
        /// farming, guard and build variants below follow the same pattern.
        /// </summary>
        public void ResetGatherGoalLastAttemptedTimeAndFinish() {
            SurvivorGoal survivorGoal = _goal as SurvivorGoal;
            if (survivorGoal != null) {
                GatherGoal gatherGoal = survivorGoal.FindSubGoalByType(GoalType.GatherGoal) as GatherGoal;
                if (gatherGoal != null) {
                    gatherGoal.ResetLastAttemptedTime();
                    gatherGoal.Finished = true;
                }
            }
        }

        public void ResetFarmingGoalLastAttemptedTimeAndFinish() {
            SurvivorGoal survivorGoal = _goal as SurvivorGoal;
            if (survivorGoal != null) {
                FarmingGoal farmingGoal = survivorGoal.FindSubGoalByType(GoalType.FarmingGoal) as FarmingGoal;
                if (farmingGoal != null) {
                    farmingGoal.ResetLastAttemptedTime();
                    farmingGoal.Finished = true;
                }
            }
        }

        public void ResetGuardGoalLastAttemptedTimeAndFinish() {
            SurvivorGoal survivorGoal = _goal as SurvivorGoal;
            if (survivorGoal != null) {
                GuardGoal guardGoal = survivorGoal.FindSubGoalByType(GoalType.GuardGoal) as GuardGoal;
                if (guardGoal != null) {
                    guardGoal.ResetLastAttemptedTime();
                    guardGoal.Finished = true;
                }
            }
        }

        public void ResetBuildGoalLastAttemptedTimeAndFinish() {
            SurvivorGoal survivorGoal = _goal as SurvivorGoal;
            if (survivorGoal != null) {
                BuildGoal buildGoal = survivorGoal.FindSubGoalByType(GoalType.BuildGoal) as BuildGoal;
                if (buildGoal != null) {
                    buildGoal.ResetLastAttemptedTime();
                    buildGoal.Finished = true;
                }
            }
        }

        /// <summary>
        /// Unlike the reset variants, this leaves the build goal unfinished and only restarts its
        /// attempt timer.
        /// </summary>
        public void SetBuildGoalLastAttemptedTimeToNow() {
            SurvivorGoal survivorGoal = _goal as SurvivorGoal;
            if (survivorGoal != null) {
                BuildGoal buildGoal = survivorGoal.FindSubGoalByType(GoalType.BuildGoal) as BuildGoal;
                if (buildGoal != null) {
                    buildGoal.SetLastAttemptedTimeToNow();
                }
            }
        }

        /// <summary>
        /// False when there is no SurvivorGoal or gather sub-goal.
        /// </summary>
        public bool HasGatheredItems() {
            SurvivorGoal survivorGoal = _goal as SurvivorGoal;
            if (survivorGoal != null) {
                GatherGoal gatherGoal = survivorGoal.FindSubGoalByType(GoalType.GatherGoal) as GatherGoal;
                if (gatherGoal != null) {
                    return gatherGoal.HasGatheredItems(this);
                }
            }
            return false;
        }

        public void MarkPlayerControlled() {
            _lastPlayerCommandTime = Session.Instance.Time;
        }

        public void MarkFollowingPlayerControlled(Character leader) {
            // Copies the leader's timestamp, so followers share the leader's recent-control
            // window.
            _lastPlayerCommandTime = leader._lastPlayerCommandTime;
        }

        /// <summary>
        /// Counts as recently controlled while direct control has disabled major AI or the
        /// controlled character is placing a building. Otherwise the window is 10 seconds when
        /// critical and 60 seconds when not: a command 30 seconds ago counts only for the
        /// non-critical check.
        /// </summary>
        public bool HasBeenPlayerControlledRecently(bool critical) {
            if (_directControlledMajorAIDisabled == true) {
                return true;
            }
            if (Session.Instance.ControlledCharacter == this && Hud.Instance.Cursor.IsPlacingBuilding() == true) {
                return true;
            }
            return Session.Instance.Time - _lastPlayerCommandTime <= TimeSpan.FromSeconds(critical ? 10 : 60);
        }

        /// <summary>
        /// Swaps places with the current leader. This character first detaches without touching the
        /// hangout location. The old leader then follows it, which hands its remaining followers
        /// over, and the loop moves any that are left. A character with no leader is unchanged,
        /// including its own followers.
        /// </summary>
        public void MakeMeGroupLeader() {
            if (SquadLeader != null) {
                Character squadLeader = SquadLeader;
                Follow(null, false);
                squadLeader.Follow(this);
                while (squadLeader.Followers != null && squadLeader.Followers.Count > 0) {
                    squadLeader.Followers[0].Follow(this, false);
                }
            }
        }

        public bool DirectControlled {
            get {
                return _directControlled;
            }
            set {
                _directControlled = value;
                if (_directControlled == true) {
                    // Taking direct control always promotes the character to the head of its squad
                    // and starts the input timer used by CanBreakOutOfDirectControlForMinorAI.
                    MakeMeGroupLeader();
                    _lastDirectControlInputActionTime = Session.Instance.Time;
                    _directControlledMajorAIDisabled = true;
                }
                else {
                    // Undo some stuff we can only do when directly controlled
                    _directControlledUpperBodyState = DirectControlledUpperBodyState.None;
                    // Revert from crazy sounds
                    if (_reaction == Reaction.DirectControl) {
                        _reaction = Reaction.None;
                        // Returns the character to the idle animation once the direct-control
                        // reaction ends.
                        TryStartAnimation(Animation.Idle1, Animation.CarryEquipment, Reaction.None, null, AnimationVariation.Count);
                    }
                }
            }
        }

        public bool DirectControlledMajorAIDisabled {
            get {
                return _directControlledMajorAIDisabled;
            }
        }

        /// <summary>
        /// Minor AI may act when major AI isn't disabled. Otherwise it is blocked while a building
        /// is being placed, and allowed once more than 1 second has passed since the last direct
        /// input: input at 10.0 s blocks it at 10.5 s and allows it at 11.2 s.
        /// </summary>
        public bool CanBreakOutOfDirectControlForMinorAI() {
            if (_directControlledMajorAIDisabled == false) {
                return true;
            }
            if (Session.Instance.ControlledCharacter == this && Hud.Instance.Cursor.IsPlacingBuilding() == true) {
                return false;
            }
            return Session.Instance.Time - _lastDirectControlInputActionTime > TimeSpan.FromSeconds(1);
        }

        #region Route handling
        public Goal FindActiveGoal(GoalType goalType) {
            Goal parent;
            return FindActiveGoal(goalType, out parent);
        }
        
        /// <summary>
        /// Walks the chain from _goal through each StateMachineGoal's SubGoal and returns the first
        /// goal of the requested type. parent is the goal before it, or null when the root matches.
        /// When nothing matches, the result is null and parent is left at the last goal visited.
        /// </summary>
        public Goal FindActiveGoal(GoalType goalType, out Goal parent) {
            parent = null;
            for (Goal goal = _goal; goal != null; goal = (goal as StateMachineGoal) != null ? (goal as StateMachineGoal).SubGoal : null) {
                if (goal.GetGoalType() == goalType) {
                    return goal;
                }
                parent = goal;
            }
            return null;
        }
        
        /// <summary>
        /// Returns the deepest goal in the chain; that is null when _goal is null or when some
        /// StateMachineGoal in the chain has no SubGoal.
        /// </summary>
        public Goal GetTopGoal() {
            Goal goal = _goal;
            while (true) {
                StateMachineGoal stateMachineGoal = goal as StateMachineGoal;
                if (stateMachineGoal == null) {
                    break;
                }
                goal = stateMachineGoal.SubGoal;
            }
            return goal;
        }

        public void HaltMovement() {
            _movementType = MovementType.None;
            _movementSpeed = 0f;
            WantAvoidance = false;
            lock (Terrain.Instance) {
                _route.Clear();
            }
        }
        
        /// <summary>
        /// The route must not be empty, since RemoveAt(0) throws on an empty list. Popping the
        /// final node stops movement just as HaltMovement does.
        /// </summary>
        public void PopNextRouteNode() {
            lock (Terrain.Instance) {
                _route.RemoveAt(0);
                if (_route.Count == 0) {
                    _movementType = MovementType.None;
                    _movementSpeed = 0f;
                    WantAvoidance = false;
                }
            }
        }

        public void MoveToCurrentTile(MovementType movementType) {
            TerrainCoord tile = Terrain.Instance.GetTileCoordForPos(Position);
            // The squared distance must exceed 1e-4, that is, the character is more than 0.01
            // units from the tile centre; closer than that, it simply halts.
            if ((Position - Terrain.Instance.GetTileCentrePos(tile)).LengthSquared() > 1e-4f) {
                _movementType = movementType;
                lock (Terrain.Instance) {
                    _route.Clear();
                    _route.Add(tile);
                }
            }
            else {
                HaltMovement();
            }
        }

        public void MoveTo(MovementType movementType, List<TerrainCoord> route) {
            _movementType = movementType;
            WantAvoidance = false;
            lock (Terrain.Instance) {
                _route.Clear();
                // The route's nodes are copied in, so the caller's list can be reused or changed
                // afterwards. Movement speed is left as it was.
                _route.InsertRange(0, route);
            }
        }
        
        public void MoveToTile(MovementType movementType, TerrainCoord tile) {
            _movementType = movementType;
            WantAvoidance = false;
            lock (Terrain.Instance) {
                _route.Clear();
                _route.Add(tile);
            }
        }

        /// <summary>
        /// Measures the squared distance from the given tile's centre to the line from the
        /// character's current tile through each route node, so every test starts at the current
        /// tile and not at the previous node. An empty route is never near.
        /// </summary>
        public bool IsNearRoute(TerrainCoord tile, float range) {
            Terrain terrain = Terrain.Instance;
            Vector2 extra = terrain.GetTileCentreXZ(tile);
            Vector2 current = terrain.GetTileCentreXZ(Tile);
            for (int i = 0; i < _route.Count; i++) {
                Vector2 next = terrain.GetTileCentreXZ(_route[i]);
                if (MathUtil.GetDistSqFromLineToPoint(current, next, extra) <= range * range) {
                    return true;
                }
            }
            return false;
        }
        
        public void SetMovementType(MovementType movementType) {
            // Has no effect on an empty route, so an idle character keeps MovementType.None.
            if (_route.Count > 0) {
                _movementType = movementType;
            }
        }
        
        public MovementType GetMovementType() {
            return _movementType;
        }

        public bool IsFinishedRoute() {
            return _route.Count == 0;
        }

        public int GetRouteCount() { return _route.Count; }

        public TerrainCoord GetRouteNode(int i) {
            // Index 0 is the next node and the last index is the destination; out-of-range indices
            // throw.
            return _route[i];
        }

        public TerrainCoord GetRouteNextNode() {
            if (_route.Count == 0) {
                // An empty route is reported as the current tile, so callers always get a valid
                // coordinate.
                return Tile;
            }
            return _route[0];
        }

        public TerrainCoord GetRouteDestination() {
            if (_route.Count == 0) {
                return Tile;
            }
            return _route[_route.Count - 1];
        }
        #endregion

        public void OnCollisionWithCharacter(Character other) {
            if (_goal != null) {
                // Collisions and gates are forwarded to the root goal with a null parent and are
                // ignored when there is no goal.
                _goal.OnCollisionWithCharacter(this, null, other);
            }
        }

        public void OnEncounterGate(Gate gate) {
            if (_goal != null) {
                _goal.OnEncounterGate(this, null, gate);
            }
        }
    }
}
