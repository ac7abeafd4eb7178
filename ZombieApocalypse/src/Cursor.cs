/*
 * Decides each frame what the mouse cursor means and shows. It looks at the camera mode, the
 * controlled character, its equipment and the object under the cursor, and then acts on and draws
 * that choice. HandleInput calls GetNewCursorState, which picks a CursorState plus a main, an
 * alternate and a hold-alternate action, each with a disabled flag. HandleInput stores these, runs
 * the TalkTo speech-option menu and the building-placement controls, and updates the
 * accidental-attack countdown. Building placement keeps a ghost TileObject that SetBuildableIndex
 * creates, UpdateGhostBuildingPos moves, CanBuildHere judges and PlaceGhostBuilding turns into a
 * real construction site. Update drives the speech-options bubble, DrawInWorld and Draw render the
 * ghost and the cursor icon, and the brain-scan methods draw an approval graph in the minimap.
 */
namespace ZombieApocalypse
{
    using System;
    using System.Collections.Generic;
    using CoreLib;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;

    /// <summary>
    /// Each instance keeps cursor state between frames. The textures, the vertex scratch array and
    /// the response-condition scratch list are static, so every instance shares them.
    /// </summary>
    public class Cursor
    {
        /// <summary>
        /// Cursor textures are static and are filled once by LoadContent. The ContentManager that
        /// loaded them owns them.
        /// </summary>
        public static Texture2D CursorDefault;
        public static Texture2D CursorLink;
        public static Texture2D CursorSelect;
        public static Texture2D CursorGoTo;
        public static Texture2D CursorGoToImpassable;
        public static Texture2D CursorAttackAnyWeapon;
        public static Texture2D CursorBuild;
        public static Texture2D CursorCannotBuild;
        public static Texture2D CursorEnterBuilding;
        public static Texture2D CursorBuildingLocked;
        public static Texture2D CursorAttackMelee;
        public static Texture2D CursorAttackPistol;
        public static Texture2D CursorAttackShotgun;
        public static Texture2D CursorAttackAssaultRifle;
        public static Texture2D CursorAttackSniperRifle;
        public static Texture2D CursorAttackRPG;
        public static Texture2D CursorAttackMolotovCocktail;
        public static Texture2D CursorUseWateringCan;
        public static Texture2D CursorPlant;
        public static Texture2D CursorSafflower;
        public static Texture2D CursorBrainScan;
        public static Texture2D CursorBulletResistantVest;
        public static Texture2D CursorGather;
        public static Texture2D CursorEat;
        public static Texture2D CursorWaterBottle;
        public static Texture2D CursorSleep;
        public static Texture2D CursorGuard;
        public static Texture2D CursorBandages;
        public static Texture2D CursorMedication;
        public static Texture2D CursorAmmo;
        public static Texture2D GateDirection;

        /// <summary>
        /// Length in frames of the GoToClicked animation. GetNewCursorState keeps GoToClicked until
        /// _framesInState reaches this value, and Draw divides by it to pace both the hover and the
        /// click animation.
        /// </summary>
        private const int GoToAnimFrames = 16;

        /// <summary>
        /// Largest allowed spread between the lowest and highest tile heights across a building
        /// footprint; CanBuildHere compares against it. Because it is a public static field, a
        /// change applies to every cursor at once.
        /// </summary>
        public static float MaxTerrainHeightVariationForBuilding = 1f;
        
        /// <summary>
        /// Only SetState changes this state, and it also resets _framesInState when it does.
        /// </summary>
        private CursorState _state = CursorState.Select;
        /// <summary>
        /// Frames since the last real state change. HandleInput counts it up before the new state
        /// is chosen, and it drives the GoToClicked hold and the hover and click animations.
        /// </summary>
        private int _framesInState;
        /// <summary>
        /// Three action slots, each with a disabled flag meaning the action is shown but cannot be
        /// used. HandleInput overwrites all six every frame from GetNewCursorState, and the TalkTo
        /// handling may then change the main action and its flag.
        /// </summary>
        private CursorAction _mainAction;
        private CursorAction _alternateAction;
        private CursorAction _holdAlternateAction;
        private bool _mainActionDisabled;
        private bool _alternateActionDisabled;
        private bool _holdAlternateActionDisabled;

        /// <summary>
        /// Cache of the talk menu's speaker, listener and the speech being replied to, from the
        /// last refresh. HandleInput compares the current values with these to decide whether
        /// SpeechOptions must be rebuilt and the selection reset to the first option.
        /// </summary>
        private Speech LastSpeechToReplyTo;
        private string LastSpeechToReplyToText;
        private Character Speaker;
        private Character Listener;
        private List<SpeechWithCachedPriority> SpeechOptions = new List<SpeechWithCachedPriority>();
        /// <summary>
        /// Static scratch list that DrawBrainScanInMinimap fills and empties within each call. It
        /// holds nothing between calls and is shared by every Cursor.
        /// </summary>
        private static List<Condition> SuccessfulResponseConditions = new List<Condition>();
        /// <summary>
        /// Index into SpeechOptions. HandleInput clamps it to the list and moves it one step at a
        /// time with the speech previous and next inputs.
        /// </summary>
        private int SelectedSpeechOption;
        /// <summary>
        /// Set by SetState on any state change and by HandleInput when the conversation partners
        /// change. The next TalkTo frame rebuilds SpeechOptions and clears this flag.
        /// </summary>
        public bool WantRefreshSpeechOptions;
        /// <summary>
        /// Bubble that shows the speech options. Update creates, refreshes and releases it, and
        /// OnFontModeChanged drops it so that it gets rebuilt.
        /// </summary>
        public SpeechBubble SpeechOptionsBubble;

        /// <summary>
        /// Frame countdown read by PreventAccidentalAttacks. Each frame HandleInput zeroes it,
        /// refills it or decrements it.
        /// </summary>
        private int AccidentalAttackPreventer;

        /// <summary>
        /// IsPlacingBuilding is true whenever this is non-null. It is a preview object that
        /// receives no Init call, construction info or community until PlaceGhostBuilding places
        /// it.
        /// </summary>
        private TileObject GhostBuilding;
        /// <summary>
        /// Index into Buildable.Buildables of the kind the ghost was made from. PlaceGhostBuilding
        /// uses it to create the next ghost.
        /// </summary>
        private int BuildableIndex;
        /// <summary>
        /// LastDPadFrame and DPadHeldDown implement key repeat for the previous and next inputs.
        /// The speech menu and the building selector share them.
        /// </summary>
        private int LastDPadFrame;
        /// <summary>
        /// Scratch quad for DrawGateDirection, reused on every draw. It is static, so all instances
        /// share it.
        /// </summary>
        private static VertexPositionTexture[] _vertices = new VertexPositionTexture[4];
        private static float GateDirectionYOffset = 0.5f;
        private int DPadHeldDown;

        /// <summary>
        /// Loads each cursor texture from the HUD texture folder into the static fields. Draw and
        /// DrawInWorld pass these fields straight to the sprite batch and the effect, so this must
        /// run before either is called.
        /// </summary>
        public static void LoadContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            CursorLink = content.Load<Texture2D>("Textures/HUD/CursorLink");
            CursorSelect = content.Load<Texture2D>("Textures/HUD/CursorSelect");
            CursorGoTo = content.Load<Texture2D>("Textures/HUD/CursorGoTo");
            CursorGoToImpassable = content.Load<Texture2D>("Textures/HUD/CursorGoToImpassable");
            CursorAttackAnyWeapon = content.Load<Texture2D>("Textures/HUD/CursorAttack");
            CursorBuild = content.Load<Texture2D>("Textures/HUD/CursorBuild");
            CursorCannotBuild = content.Load<Texture2D>("Textures/HUD/CursorCannotBuild");
            CursorEnterBuilding = content.Load<Texture2D>("Textures/HUD/CursorEnterBuilding");
            CursorBuildingLocked = content.Load<Texture2D>("Textures/HUD/CursorBuildingLocked");

            CursorAttackMelee = content.Load<Texture2D>("Textures/HUD/CursorAttackMelee");
            CursorAttackPistol = content.Load<Texture2D>("Textures/HUD/CursorAttackPistol");
            CursorAttackShotgun = content.Load<Texture2D>("Textures/HUD/CursorAttackShotgun");
            CursorAttackAssaultRifle = content.Load<Texture2D>("Textures/HUD/CursorAttackAssaultRifle");
            CursorAttackSniperRifle = content.Load<Texture2D>("Textures/HUD/CursorAttackSniperRifle");
            CursorAttackRPG = content.Load<Texture2D>("Textures/HUD/CursorAttackRPG");
            CursorAttackMolotovCocktail = content.Load<Texture2D>("Textures/HUD/CursorAttackMolotovCocktail");
            CursorUseWateringCan = content.Load<Texture2D>("Textures/HUD/CursorUseWateringCan");
            CursorPlant = content.Load<Texture2D>("Textures/HUD/CursorPlant");
            CursorSafflower = content.Load<Texture2D>("Textures/HUD/CursorSafflower");
            CursorBrainScan = content.Load<Texture2D>("Textures/HUD/CursorBrainScan");
            CursorBulletResistantVest = content.Load<Texture2D>("Textures/HUD/BulletResistantVest");
            CursorGather = content.Load<Texture2D>("Textures/HUD/CursorGather");
            CursorEat = content.Load<Texture2D>("Textures/HUD/CursorEat");
            CursorWaterBottle = content.Load<Texture2D>("Textures/HUD/CursorWaterBottle");
            CursorSleep = content.Load<Texture2D>("Textures/HUD/CursorSleep");
            CursorGuard = content.Load<Texture2D>("Textures/HUD/CursorGuard");
            CursorBandages = content.Load<Texture2D>("Textures/HUD/CursorBandages");
            CursorMedication = content.Load<Texture2D>("Textures/HUD/CursorMedication");
            CursorAmmo = content.Load<Texture2D>("Textures/HUD/CursorAmmo");
            GateDirection = content.Load<Texture2D>("Textures/HUD/GateDirection");
        }

        /// <summary>
        /// Releases nothing, because the textures belong to the ContentManager passed to
        /// LoadContent.
        /// </summary>
        public static void UnloadContent()
        {
        }

        public CursorState GetState() { return _state; }
        public CursorAction GetMainAction() { return _mainAction; }
        public CursorAction GetAlternateAction() { return _alternateAction; }
        public CursorAction GetHoldAlternateAction() { return _holdAlternateAction; }
        public bool IsMainActionDisabled() { return _mainActionDisabled; }
        public bool IsAlternateActionDisabled() { return _alternateActionDisabled; }
        public bool IsHoldAlternateActionDisabled() { return _holdAlternateActionDisabled; }
        /// <summary>
        /// Indexes SpeechOptions without a range check, so the List indexer throws when the list is
        /// empty or the index is stale. IsSelectedSpeechOptionEnabled is the checked form.
        /// </summary>
        public SpeechWithCachedPriority GetSelectedSpeechOption() { return SpeechOptions[SelectedSpeechOption]; }

        /// <summary>
        /// Returns false unless the main action is TalkTo and SelectedSpeechOption lies inside a
        /// non-empty SpeechOptions, so callers can ask at any time.
        /// </summary>
        public bool IsSelectedSpeechOptionEnabled()
        {
            if (_mainAction == CursorAction.TalkTo && SpeechOptions.Count > 0 && SelectedSpeechOption < SpeechOptions.Count)
                return SpeechOptions[SelectedSpeechOption].Enabled;
            return false;
        }

        /// <summary>
        /// Placement mode is defined only by whether a ghost exists.
        /// </summary>
        public bool IsPlacingBuilding()
        {
            return !(GhostBuilding == null);
        }

        /// <summary>
        /// Lists the states that keep the ghost alive: Build and CannotBuild plus the eight
        /// screen-edge Move states. Because the Move states are included, pushing the cursor to a
        /// screen edge while placing does not drop the ghost.
        /// </summary>
        private bool IsBuildingState(CursorState state)
        {
            switch (state)
            {
                case CursorState.MoveLeft:
                case CursorState.MoveRight:
                case CursorState.MoveUp:
                case CursorState.MoveDown:
                case CursorState.MoveUpLeft:
                case CursorState.MoveUpRight:
                case CursorState.MoveDownLeft:
                case CursorState.MoveDownRight:
                case CursorState.Build:
                case CursorState.CannotBuild:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Does nothing when the state is unchanged, so _framesInState keeps counting across frames
        /// spent in one state. On a change it discards the ghost when leaving the building states
        /// for any other state, restarts the frame count and asks for a speech-option refresh.
        /// </summary>
        public void SetState(CursorState state)
        {
            if (_state != state)
            {
                if (IsBuildingState(_state) && !IsBuildingState(state))
                {
                    GhostBuilding = null;
                }

                _framesInState = 0;
                _state = state;
                WantRefreshSpeechOptions = true;
            }
        }

        public int GetBuildableIndex()
        {
            return BuildableIndex;
        }

        /// <summary>
        /// Starts or switches placement. A new ghost is built from the chosen Buildable's
        /// CreateFunc whenever the index differs or no ghost exists yet, then moved to the tile
        /// under the cursor. Calling it again with the same index while a ghost exists keeps the
        /// current ghost as it is. The index must be valid for Buildable.Buildables.
        /// </summary>
        public void SetBuildableIndex(int i)
        {
            if (BuildableIndex != i || GhostBuilding == null)
            {
                BuildableIndex = i;
                GhostBuilding = Buildable.Buildables[BuildableIndex].CreateFunc();
                UpdateGhostBuildingPos();
            }
        }

        /// <summary>
        /// Moves the ghost to the tile found by the HUD's cursor ray cast. With no ghost both casts
        /// give null and nothing happens, and a ghost that is neither a Prop nor a BaseFence is
        /// left where it is.
        /// </summary>
        public void UpdateGhostBuildingPos()
        {
            Prop prop = GhostBuilding as Prop;
            if (prop != null)
            {
                prop.SetTile(Hud.Instance.CursorRayCastResult.Tile);
            }
            // Fences take the tile through SetTileGhost rather than SetTile.
            BaseFence fence = GhostBuilding as BaseFence;
            if (fence != null)
            {
                fence.SetTileGhost(Hud.Instance.CursorRayCastResult.Tile);
            }
        }

        /// <summary>
        /// Turns the current ghost into a real construction site and immediately creates a fresh
        /// ghost of the same kind, so placement mode continues after the click. The placed object
        /// is initialised, marked under construction with a new UnderConstructionInfo and given the
        /// player community. Grass on its footprint is cleared and the minimap is rebuilt. Both a
        /// ghost and a controlled character must exist, and the placed object is returned.
        /// </summary>
        public TileObject PlaceGhostBuilding()
        {
            TileObject ghost = GhostBuilding;

            // The fresh ghost comes from the same BuildableIndex, so the next placement repeats
            // this kind.
            GhostBuilding = Buildable.Buildables[BuildableIndex].CreateFunc();

            ghost.Init();

            ghost.SetUnderConstructionInfo(new UnderConstructionInfo());

            Prop prop = ghost as Prop;
            if (prop != null)
            {
                prop.SetCommunity(Session.Instance.CommunityManager.PlayerCommunity);
                // Props are marked Investigated, which the fly-camera gather check in
                // GetNewCursorState requires before it offers Gather.
                prop.Investigated = true;
            }

            BaseFence fence = ghost as BaseFence;
            if (fence != null)
            {
                fence.SetCommunity(Session.Instance.CommunityManager.PlayerCommunity);
            }

            SoundManager.PlayMenuSound(SoundManager.SelectSound);

            Terrain terrain = Terrain.Instance;

            // Both terrain updates use the footprint's inclusive minimum and maximum tiles.
            terrain.ClearGrass(ghost.GetMinTile(), ghost.GetMaxTile());
            terrain.BuildMinimap(ghost.GetMinTile(), ghost.GetMaxTile());

            // if the character is in the building, move them away
            Character c = Session.Instance.ControlledCharacter;
            // Only the controlled character is checked. Its new position is the centre of the exit
            // tile that BuildGoal.FindSuitableExitTileStatic chooses for this object.
            if (c.Tile.IsWithinBounds(ghost.GetMinTile(), ghost.GetMaxTile()))
            {
                c.SetPosition(terrain.GetTileCentrePos(BuildGoal.FindSuitableExitTileStatic(c, ghost)));
            }

            return ghost;
        }

        /// <summary>
        /// Judges the ghost's footprint in two passes: first the coarse ownership lookup squares,
        /// then each tile. It returns false as soon as a square is out of bounds, a square is held
        /// by a non-player community that still has living non-zombie members, or a tile is
        /// impassable for the character. Otherwise the footprint's height spread must not exceed
        /// MaxTerrainHeightVariationForBuilding. A ghost must exist.
        /// </summary>
        public bool CanBuildHere(Character character)
        {
            Terrain terrain = Terrain.Instance;

            TerrainCoord min = GhostBuilding.GetMinTile();
            TerrainCoord max = GhostBuilding.GetMaxTile();

            // Integer division by 8 maps tiles to lookup squares. A footprint from X 13 to 18
            // checks squares 1 and 2, since 13/8 is 1 and 18/8 is 2.
            for (int lookupX = min.X / 8; lookupX <= max.X / 8; ++lookupX)
            {
                for (int lookupY = min.Y / 8; lookupY <= max.Y / 8; ++lookupY)
                {
                    if (terrain.IsLookupSquareOutsideBounds(lookupX, lookupY))
                    {
                        return false;
                    }
                    int ownerId = terrain.GetOwnerCommunityIdForLookupSquare(lookupX, lookupY);
                    // An owner id of 0 counts as no owner. An id that resolves to no Community, to
                    // the player's community or to a community with no living non-zombie members
                    // does not block building.
                    if (ownerId != 0)
                    {
                        Community owner = GameObjectManager.Instance.FindGameObjectByID(ownerId) as Community;
                        if (owner != null && owner.CommunityType != CommunityType.Player && owner.GetLivingNonZombieMemberCount() > 0)
                        {
                            return false;
                        }
                    }
                }
            }

            // Starting from the extreme float values lets the first tile set both bounds.
            float minHeight = float.MaxValue;
            float maxHeight = float.MinValue;
            for (int x = min.X; x <= max.X; ++x)
            {
                for (int y = min.Y; y <= max.Y; ++y)
                {
                    // Every tile of the inclusive footprint must be passable for the character,
                    // and one impassable tile ends the check.
                    if (terrain.IsImpassable(x, y, 7, character,null))
                    {
                        return false;
                    }
                    minHeight = Math.Min(minHeight, terrain.GetTileMinHeight(x, y));
                    maxHeight = Math.Max(maxHeight, terrain.GetTileMaxHeight(x, y));
                }
            }

            // Example: tile heights from 2.0 to 3.2 give a spread of 1.2, which exceeds the
            // default limit of 1 and refuses the site. A spread of exactly 1 is allowed.
            return (maxHeight - minHeight) <= MaxTerrainHeightVariationForBuilding;
        }

        /// <summary>
        /// Checks a single tile for planting. It must be sand, be passable for the character, and
        /// not be owned by a non-player community with living non-zombie members. Unlike
        /// CanBuildHere, it reads ownership per tile rather than per lookup square and ignores
        /// height.
        /// </summary>
        public bool CanPlantHere(Character character, TerrainCoord tile)
        {
            Terrain terrain = Terrain.Instance;

            if (!terrain.IsSandTile(tile.X, tile.Y))
            {
                return false;
            }

            if (terrain.IsImpassable(tile.X, tile.Y, 71, character,null))
                return false;

            int ownerId = terrain.GetOwnerCommunityIdForTile(tile.X, tile.Y);
            if (ownerId != 0)
            {
                Community owner = GameObjectManager.Instance.FindGameObjectByID(ownerId) as Community;
                if (owner != null && owner.CommunityType != CommunityType.Player && owner.GetLivingNonZombieMemberCount() > 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Farming is offered only on a Maize or Well of the character's own community. The
        /// character must also carry a watering can and either hold seeds or have the MaizeManager
        /// find a nearest patch for its community. A null or other target gives false.
        /// </summary>
        public bool CanFarm(Character controlledCharacter, TileObject target)
        {
            if (target is Maize || target is Well)
            {
                if (target.GetCommunity() == controlledCharacter.GetCommunity())
                {
                    if (controlledCharacter.Inventory.GetWateringCan() != null)
                    {
                        if (controlledCharacter.Inventory.GetSeeds() != null || Session.Instance.MaizeManager.GetNearestPatch(controlledCharacter.Tile, controlledCharacter.Community.Id) != null)
                        {
                            return true;
                        }
                    }
                 
                }
            }

            return false;
        }

        /// <summary>
        /// True only for a finished watch tower, concrete watch tower or pillbox of the character's
        /// community. Anything still under construction is refused.
        /// </summary>
        public bool CanGuard(Character controlledCharacter, TileObject target)
        {
            if (target is WatchTower || target is ConcreteWatchTower || target is Pillbox)
            {
                Building building = target as Building;
                return building != null && building.GetUnderConstructionInfo() == null && building.Community == controlledCharacter.Community;
            }
            return false;
        }

        /// <summary>
        /// True when an item is equipped and that item reports that it can be reloaded for this
        /// character.
        /// </summary>
        public bool CanReload(Character controlledCharacter)
        {
            return controlledCharacter.EquipedItem != null && controlledCharacter.EquipedItem.CanBeReloaded(controlledCharacter);
        }

        /// <summary>
        /// Returns the target's active Conversation goal only when that conversation is aimed at
        /// the given character. A target that is not a character, one that has no conversation, or
        /// one talking to someone else gives null. The lookup starts from the target's side, so the
        /// given character's own goal is never consulted.
        /// </summary>
        public Conversation GetConversationWith(Character controlledCharacter, TileObject target)
        {
            Character targetAsCharacter = target as Character;
            if (targetAsCharacter == null)
            {
                return null;
            }

            Conversation conversation = targetAsCharacter.FindActiveGoal(GoalType.Conversation) as Conversation;
            if (conversation == null)
            {
                return null;
            }

            if (conversation.GetTargetCharacter() == controlledCharacter)
            {
                return conversation;
            }

            return null;
        }

        /// <summary>
        /// Maps a cursor touching a screen edge to one of eight Move states and returns true.
        /// Otherwise it leaves newState untouched and returns false. With scrollEdge at 0 only the
        /// outermost pixel counts: on a 1920-wide screen an X of 0 or less means left and an X of
        /// 1919 or more means right. Diagonals are tested before single edges, so the corner at 0,0
        /// gives MoveUpLeft.
        /// </summary>
        public static bool GetScreenEdgeCursorState(Input input, ref CursorState newState)
        {
            float scrollEdge = 0;
            Point screenSize = GameImpl.Instance.GetScreenSizeInt();
            int curStateX = 0;
            int curStateY = 0;
            if (input.CursorPosX <= scrollEdge)
            {
                curStateX = -1;
            }
            else if (input.CursorPosX >= screenSize.X - 1 - scrollEdge)
            {
                curStateX = 1;
            }
            if (input.CursorPosY <= scrollEdge)
            {
                curStateY = -1;
            }
            else if (input.CursorPosY >= screenSize.Y - 1 - scrollEdge)
            {
                curStateY = 1;
            }
            if (curStateX == -1 && curStateY == -1)
            {
                newState = CursorState.MoveUpLeft;
                return true;
            }
            else if (curStateX == -1 && curStateY == 1)
            {
                newState = CursorState.MoveDownLeft;
                return true;
            }
            else if (curStateX == 1 && curStateY == -1)
            {
                newState = CursorState.MoveUpRight;
                return true;
            }
            else if (curStateX == 1 && curStateY == 1)
            {
                newState = CursorState.MoveDownRight;
                return true;
            }
            else if (curStateX == -1)
            {
                newState = CursorState.MoveLeft;
                return true;
            }
            else if (curStateX == 1)
            {
                newState = CursorState.MoveRight;
                return true;
            }
            else if (curStateY == -1)
            {
                newState = CursorState.MoveUp;
                return true;
            }
            else if (curStateY == 1)
            {
                newState = CursorState.MoveDown;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Computes the cursor state, the three actions and their disabled flags without storing
        /// them; the one side effect is that the ghost moves while a building is being placed.
        /// Outputs start as Invalid, None and enabled, and each if-else chain takes its first
        /// match, so earlier branches win. Editor mode returns early. Otherwise the fly-camera
        /// branch chooses from the object under the cursor, the direct-control branch works from
        /// equipment and then the target, and a final pass for non-normal play speed can make
        /// SkipConversation the alternate action.
        /// </summary>
        public void GetNewCursorState(Input input, out CursorState newState, out CursorAction newAction, out CursorAction newAlternateAction, out CursorAction newHoldAlternateAction, out bool newActionDisabled, out bool newAlternateActionDisabled, out bool newHoldAlternateActionDisabled)
        {
            Hud hud = Hud.Instance;
            Session session = Session.Instance;
            Terrain terrain = Terrain.Instance;
            CommunityManager communityManager = Session.Instance.CommunityManager;
            Character controlledCharacter = session.ControlledCharacter;

            // Each cast gives null when the target is null or of another type, so the later
            // branches can test the casts directly.
            TileObject target = hud.TargetObject;
            Character targetAsCharacter = target as Character;
            Prop targetProp = target as Prop;
            Building targetAsBuilding = target as Building;
            Maize targetAsMaize = target as Maize;
            Well targetAsWell = target as Well;
            Gate targetAsGate = target as Gate;

            newState = CursorState.Invalid;
            newAction = CursorAction.None;
            newAlternateAction = CursorAction.None;
            newHoldAlternateAction = CursorAction.None;

            newActionDisabled = false;
            newAlternateActionDisabled = false;
            newHoldAlternateActionDisabled = false;

            // In the editor the cursor only selects, and it offers Control over any character
            // under it.
            if (session.Editor)
            {
                newState = CursorState.Select;
                if (targetAsCharacter != null)
                {
                    newAction = CursorAction.Control;
                }
                
                return;
            }
                // The StoryManager's most interesting speaker is read once. It holds back TalkTo
                // when someone else wants to speak and feeds the final skip-conversation pass.
                Character speaker = StoryManager.Instance.GetMostInterestingSpeaker();
                // Only the fly-camera branch assigns newState. In direct control it stays Invalid,
                // so Draw shows no icon and SetState ends placement if the cursor was in a
                // building state, while the actions still change.
                if (session.GameCamera.FlyCam)
                {
                    // Screen-edge scrolling takes priority over every target-based choice in
                    // fly-camera mode.
                    if (!GetScreenEdgeCursorState(input, ref newState)) // couldn't set it to screen edges
                    {
                        if (controlledCharacter == null)
                        {
                            newState = CursorState.Select;
                        }
                        else if (!controlledCharacter.AliveAndNotZombie || controlledCharacter.AIOverridesControl())
                        {
                            // With a dead, zombified or AI-driven character the cursor can only
                            // select. It switches to SelectHover with Control while it hovers a
                            // character the player can control.
                            newState = CursorState.Select;
                            if (targetAsCharacter!=null && targetAsCharacter.IsControllableByPlayer())
                            {
                                newState = CursorState.SelectHover;
                                newAction = CursorAction.Control;
                            }
                        }
                        else if (IsPlacingBuilding())
                        {
                            // The ghost follows the cursor only while this branch runs, and it is
                            // moved before CanBuildHere judges the new spot. BuildHere stays the
                            // main action in both states but is disabled in CannotBuild.
                            UpdateGhostBuildingPos();
                            newState = CanBuildHere(controlledCharacter) ? CursorState.Build : CursorState.CannotBuild;
                            newAction = CursorAction.BuildHere;
                            newActionDisabled = newState != CursorState.Build;
                        }
                        else if (controlledCharacter.IsEnemy(target))
                        {
                            // Enemies are checked before the friendly branches, so any target
                            // IsEnemy accepts shows the attack cursor.
                            newState = CursorState.Attack;
                            newAction = CursorAction.Attack;
                        }
                        else if (targetAsCharacter != null && (targetAsCharacter.IsControllableByPlayer() || targetAsCharacter.CanFollowPlayer))
                        {
                            // Controllable characters get SelectHover with Control, while
                            // characters that can only follow get plain Select with no main
                            // action. Any character other than the controlled one then gets
                            // FollowMe, or StopFollowingMe when it is already in the controlled
                            // character's squad.
                            if (targetAsCharacter.IsControllableByPlayer())
                            {
                                newState = CursorState.SelectHover;
                                newAction = CursorAction.Control;
                            }
                            else
                            {
                                newState = CursorState.Select;
                            }

                            if (targetAsCharacter != controlledCharacter)
                            {
                                if (controlledCharacter.IsInSameSquad(targetAsCharacter))
                                {
                                    newAlternateAction = CursorAction.StopFollowingMe;
                                }
                                else
                                {
                                    newAlternateAction = CursorAction.FollowMe;
                                }
                            }
                        }
                        else if (target != null && target.GetUnderConstructionInfo() != null)
                        {
                            // It might be a ghost
                            UnderConstructionInfo underConstructioninfo = target.GetUnderConstructionInfo();
                            // ResumeBuilding is enabled when the builder is unassigned or is the
                            // controlled character, that character can build the type, and it
                            // carries a Toolbox. A site assigned to someone else, or a missing
                            // skill or toolbox, gives the disabled CannotResumeBuilding state.
                            if (underConstructioninfo.Builder == null || underConstructioninfo.Builder == controlledCharacter)
                            {
                                if (controlledCharacter.CanBuild(Buildable.FindByType(target.GetGameObjectType())) && controlledCharacter.Inventory.FindItemOfType( GameObjectType.Toolbox ) != null )
                                {
                                    newState = CursorState.ResumeBuilding;
                                    newAction = CursorAction.ResumeBuilding;
                                    newActionDisabled = false;
                                }
                                else
                                {
                                    newState = CursorState.CannotResumeBuilding;
                                    newAction = CursorAction.ResumeBuilding;
                                    newActionDisabled = true;
                                }
                            }
                            else
                            {
                                newState = CursorState.CannotResumeBuilding;
                                newAction = CursorAction.ResumeBuilding;
                                newActionDisabled = true;
                            }
                        }
                        else if (targetAsBuilding != null)
                        {
                            // An enterable building shows EnterBuilding. Its alternate action is,
                            // in order of preference, cancelling the character's own guard post,
                            // guarding, or gathering. When gathering is off, a Gatherer instead
                            // gets SetGatherTarget on a player building. A building that cannot be
                            // entered shows BuildingLocked with EnterBuilding disabled.
                            if (targetAsBuilding.CanEnter(controlledCharacter))
                            {
                                newState = CursorState.EnterBuilding;
                                newAction = CursorAction.EnterBuilding;

                                if (controlledCharacter.GetRole() == Role.Guard && targetAsBuilding.Tile == controlledCharacter.GuardTowerLocation)
                                {
                                    newAlternateAction = CursorAction.CancelGuarding;
                                }
                                else if (CanGuard(controlledCharacter, targetAsBuilding))
                                {
                                    newAlternateAction = CursorAction.Guard;
                                }
                                else
                                {
                                    if (session.GatherEnabled)
                                    {
                                        // Gather needs the building to be unowned or owned by a
                                        // community whose members are all dead or zombies, and to
                                        // hold at least one item.
                                        if ((targetAsBuilding.Community == null || targetAsBuilding.Community.AreAllMembersDeadOrZombie()) && targetAsBuilding.Inventory.Count > 0)
                                        {
                                            newAlternateAction = CursorAction.Gather;
                                        }
                                    }
                                    else // Gatherers can set their main depot by pressing the gather key
                                    {
                                        if (targetAsBuilding.Community == communityManager.PlayerCommunity && controlledCharacter.GetRole() == Role.Gatherer )
                                        {
                                            newAlternateAction = CursorAction.SetGatherTarget;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                newState = CursorState.BuildingLocked;
                                newAction = CursorAction.EnterBuilding;
                                newActionDisabled = true;
                            }

                            // These checks run after the enter or locked choice and overwrite the
                            // alternate action. A Gatherer pointing at its own gather target or
                            // depot gets CancelGathering.
                            if (controlledCharacter.GetRole() == Role.Gatherer && targetAsBuilding.Tile == controlledCharacter.GathererGatherTarget)
                            {
                                newAlternateAction = CursorAction.CancelGathering;
                            }
                            else if (controlledCharacter.GetRole() == Role.Gatherer && targetAsBuilding.Tile == controlledCharacter.GathererGatherDepot)
                            {
                                newAlternateAction = CursorAction.CancelGathering;
                            }
                            bool followingMeOut=false;
                            // Inhabitants who can follow take precedence over every alternate set
                            // above. followingMeOut reports whether they already follow, which
                            // chooses StopFollowingMe over FollowMe.
                            if (targetAsBuilding.HasInhabitantsWhoCanFollowMe(controlledCharacter,out followingMeOut))
                            {
                                if (followingMeOut)
                                {
                                    newAlternateAction = CursorAction.StopFollowingMe;
                                }
                                else
                                {
                                    newAlternateAction = CursorAction.FollowMe;
                                }
                            }
                        }
                        else if (targetProp != null)
                        {
                            newState = CursorState.Select;

                            // Gathering from a prop in fly-camera mode also needs the prop to be
                            // Investigated, which PlaceGhostBuilding sets on props the player
                            // places.
                            if (session.GatherEnabled && targetProp.Inventory.Count > 0 && targetProp.Investigated)
                            {
                                if (targetProp.Community == null || targetProp.Community.AreAllMembersDeadOrZombie())
                                {
                                    newAlternateAction = CursorAction.Gather;
                                }
                            }
                        }
                        else
                        {
                            // On empty ground GoToClicked is kept while it is younger than
                            // GoToAnimFrames frames, so its animation can finish, and then becomes
                            // GoTo. Example: once SetState enters GoToClicked with a count of 0,
                            // counts 1 to 15 keep it and at 16 it becomes GoTo.
                            newState = _state == CursorState.GoToClicked && _framesInState < GoToAnimFrames ? CursorState.GoToClicked : CursorState.GoTo;
                            newAction = CursorAction.GoTo;
                            // CanFarm returns false for a null target, so Farm appears only over a
                            // farmable object that reached this branch.
                            if (CanFarm(controlledCharacter, target))
                            {
                                newAlternateAction = CursorAction.Farm;
                            }
                        }
                    }
                }
                else if (controlledCharacter == null || !controlledCharacter.AliveAndNotZombie || controlledCharacter.AIOverridesControl())
                {
                    // Outside fly-camera mode a missing, dead, zombified or AI-driven character
                    // leaves both actions at None and flags them disabled.
                    newActionDisabled = true;
                    newAlternateActionDisabled = true;
                }
                else if (controlledCharacter.Reaction == Reaction.Bitten)
                {
                    // A bitten character's only main action is Escape, disabled when
                    // CanEscapeZombieBite says no, and no alternate action is offered.
                    newAction = CursorAction.Escape;
                    newActionDisabled = !controlledCharacter.CanEscapeZombieBite();
                }
                else
                {
                    // Reload is set first as a default alternate, and later target checks may
                    // overwrite or clear it.
                    if (CanReload(controlledCharacter))
                    {
                        newAlternateAction = CursorAction.Reload;
                    }

                    // While locked on, only a melee Kick is considered. It is disabled once
                    // fatigue minus adrenaline reaches ExhaustedFatigueLevel.
                    if (hud.WantLockOnTarget)
                    {
                        if (controlledCharacter.CanMeleeAttack(target))
                        {
                            newAction = CursorAction.Kick;
                            newActionDisabled = controlledCharacter.GetFatigueMinusAdrenaline() >= Character.ExhaustedFatigueLevel;
                        }
                    }
                    else if (controlledCharacter.InsideBuilding != null)
                    {
                        newAction = CursorAction.ExitBuilding;
                    }
                    else if (controlledCharacter.IsInsideBuildingUnderConstruction())
                    {
                        newAction = CursorAction.StopBuilding;
                    }
                    else
                    {
                        // The equipped item picks a first main action: Build for a Toolbox, and
                        // Plant for Seeds or for SafflowerSeeds the character can equip. The
                        // target checks that follow may replace it.
                        Equipment equipment = controlledCharacter.EquipedItem;
                        if (equipment is Toolbox)
                        {
                            // Build is offered only while the character has no active BuildGoal.
                            if (controlledCharacter.FindActiveGoal(GoalType.BuildGoal) == null)
                            {
                                newAction = CursorAction.Build;
                                newActionDisabled = controlledCharacter.GetSkillLevelWithEffects(SkillType.Construction) == 0;

                                // Two specific characters, identified by unique ID constants, may
                                // build without Construction skill once the solar panel fridge
                                // quest has been discovered.
                                if (controlledCharacter.GetUniqueID() == Character.UNIQUEID_AliceIvers || controlledCharacter.GetUniqueID() == Character.UNIQUEID_JoeWheeler)
                                {
                                    if (StoryManager.Instance.IsQuestDiscovered(ActiveQuest.QUEST_BuildSolarPanelFridge))
                                    {
                                        newActionDisabled = false;
                                    }
                                }
                                

                                // IsBuildingSomething returns GameObjectType.Invalid when nothing
                                // is in progress. The |= keeps any earlier disable, and it also
                                // means the quest exception above cannot re-enable a build that
                                // work in progress blocks.
                                GameObjectType buildingInProgressType = controlledCharacter.IsBuildingSomething();
                                if (buildingInProgressType == GameObjectType.CorrugatedFence || buildingInProgressType == GameObjectType.Fence)
                                {
                                    // We can queue limited number or fences
                                    newActionDisabled |= controlledCharacter.GetNumberOfQueuedBuildings() >= BuildGoal.MaxQueuedFences;
                                }
                                else
                                {
                                    newActionDisabled |= (buildingInProgressType != GameObjectType.Invalid);
                                }
                                
                                // Repair, demolish and takeover apply only to a target that is not
                                // a character, not maize and not burning.
                                if (target != null && target.GetGameObjectType() != GameObjectType.Character && target.GetGameObjectType() != GameObjectType.Maize && !target.IsBurning())
                                {
                                    if (target.GetCommunity() == controlledCharacter.Community)
                                    {
                                        // Repair needs some damage and a valid repair resource
                                        // type.
                                        if (target.GetDamageFraction() > 0.0f && target.GetRepairResourceType() != ResourceType.Invalid)
                                        {
                                            newAlternateAction = CursorAction.Repair;
                                            newAlternateActionDisabled = false;
                                        }

                                        // Objects found in the Buildable list can be demolished.
                                        // Anything else the community owns can only be abandoned,
                                        // and Abandon is never disabled here.
                                        bool canBeRemoved = Buildable.FindIndexByType(target.GetGameObjectType()) != -1;

                                        newHoldAlternateAction = canBeRemoved ? CursorAction.Demolish : CursorAction.Abandon;
                                        newHoldAlternateActionDisabled = false;
                                        if (canBeRemoved)
                                        {
                                            // Demolish is disabled while the prop still holds
                                            // items, while the building has inhabitants, or while
                                            // another character is assigned to build it.
                                            if (targetProp != null && targetProp.Inventory.Count > 0)
                                            {
                                                newHoldAlternateActionDisabled = true;
                                            }
                                            if (targetAsBuilding != null && targetAsBuilding.GetInhabitantCount() > 0)
                                            {
                                                newHoldAlternateActionDisabled = true;
                                            }
                                            if (target.GetUnderConstructionInfo() != null && target.GetUnderConstructionInfo().Builder != null && target.GetUnderConstructionInfo().Builder != controlledCharacter)
                                            {
                                                newHoldAlternateActionDisabled = true;
                                            }
                                        }
                                    }
                                    else if ((target.GetCommunity() == null || target.GetCommunity().GetLivingNonZombieMemberCountNotIncludingKidnappedMembers() == 0) && target.GetCaptureResourceType() != ResourceType.Invalid)
                                    {
                                        // TakeOver needs the target to be unowned, or owned by a
                                        // community with no living, non-zombie, non-kidnapped
                                        // members, and to have a valid capture resource type.
                                        newAlternateAction = CursorAction.TakeOver;
                                        newAlternateActionDisabled = false;
                                    }
                                }
                            }
                        }
                        else if (equipment is Seeds)
                        {
                            TerrainCoord tile = controlledCharacter.Tile;
                            newAction = CursorAction.Plant;
                            // Plant uses the character's own tile, not the target. Seeds also need
                            // Farming skill above zero, while SafflowerSeeds need only a plantable
                            // tile.
                            newActionDisabled = controlledCharacter.GetSkillLevelWithEffects(SkillType.Farming) == 0 || !CanPlantHere(controlledCharacter, tile);
                        }
                        else if (equipment is SafflowerSeeds && equipment.CanBeEquiped( controlledCharacter))
                        {
                            TerrainCoord tile = controlledCharacter.Tile;
                            newAction = CursorAction.Plant;
                            newActionDisabled = !CanPlantHere(controlledCharacter, tile);
                        }
                        // A Farmer sees CancelFarming instead of Farm, and either one overwrites
                        // the Reload or toolbox alternate set above.
                        if (CanFarm(controlledCharacter, target))
                        {
                            if (controlledCharacter.GetRole() == Role.Farmer)
                            {
                                newAlternateAction = CursorAction.CancelFarming;
                            }
                            else
                            {
                                newAlternateAction = CursorAction.Farm;
                            }
                        }

                        // An enemy that is not a character, or one not showing the hands-up
                        // animation, may be kicked when CanMeleeAttack allows; otherwise the
                        // equipment action stays. The branches below are exclusive with this one,
                        // so an enemy building shows no enter, gather or follow actions.
                        if (controlledCharacter.IsEnemy(target) && (targetAsCharacter == null || targetAsCharacter.Animation != Animation.HandsUp))
                        {
                            if (controlledCharacter.CanMeleeAttack(target))
                            {
                                newAction = CursorAction.Kick;
                                newActionDisabled = controlledCharacter.GetFatigueMinusAdrenaline() >= Character.ExhaustedFatigueLevel;
                            }
                        }
                        else if (target != null && target.GetUnderConstructionInfo() != null)
                        {
                            // It might be a ghost
                            UnderConstructionInfo underConstructioninfo = target.GetUnderConstructionInfo();
                            // This uses the same builder, skill and toolbox rule as the fly-camera
                            // branch, but only the action and its flag change, never the state.
                            if (underConstructioninfo.Builder == null || underConstructioninfo.Builder == controlledCharacter)
                            {
                                if (controlledCharacter.CanBuild(Buildable.FindByType(target.GetGameObjectType())) && controlledCharacter.Inventory.FindItemOfType( GameObjectType.Toolbox ) != null )
                                {
                                    newAction = CursorAction.ResumeBuilding;
                                    newActionDisabled = false;
                                }
                                else
                                {
                                    newAction = CursorAction.ResumeBuilding;
                                    newActionDisabled = true;
                                }
                            }
                            else
                            {
                                newAction = CursorAction.ResumeBuilding;
                                newActionDisabled = true;
                            }
                        }
                        else if (targetAsBuilding != null)
                        {
                            // Enterable buildings replace the equipment action with EnterBuilding.
                            // The alternate checks are skipped when the toolbox already chose
                            // Repair or TakeOver, so those win over guard, gather and follow
                            // options.
                            if (targetAsBuilding.CanEnter(controlledCharacter))
                            {
                                newAction = CursorAction.EnterBuilding;
                                newActionDisabled = false;
                                // Capture is only possible when they're open
                                if (newAlternateAction != CursorAction.Repair && newAlternateAction != CursorAction.TakeOver)
                                {
                                    if (controlledCharacter.GetRole() == Role.Guard && targetAsBuilding.Tile == controlledCharacter.GuardTowerLocation)
                                    {
                                        newAlternateAction = CursorAction.CancelGuarding;
                                    }
                                    else if (CanGuard(controlledCharacter, targetAsBuilding))
                                    {
                                        newAlternateAction = CursorAction.Guard;
                                    }
                                    else
                                    {
                                        if (session.GatherEnabled)
                                        {
                                            if (targetAsBuilding.Community == null || targetAsBuilding.Community.AreAllMembersDeadOrZombie())
                                            {
                                                if (targetAsBuilding.Inventory.Count > 0)
                                                {
                                                    newAlternateAction = CursorAction.Gather;
                                                }
                                            }
                                        }
                                        else // Gatherers can set their main depot by pressing the gather key
                                        {
                                            if (targetAsBuilding.Community == communityManager.PlayerCommunity && controlledCharacter.GetRole() == Role.Gatherer)
                                            {
                                                newAlternateAction = CursorAction.SetGatherTarget;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (targetAsBuilding.HasInhabitantsICanTalkTo(controlledCharacter))
                            {
                                // A building that cannot be entered but holds someone the
                                // character can talk to offers TalkToInhabitant. Otherwise
                                // EnterBuilding is shown disabled.
                                newAction = CursorAction.TalkToInhabitant;
                                newActionDisabled = false;
                            }
                            else
                            {
                                newAction = CursorAction.EnterBuilding;
                                newActionDisabled = true;
                            }
                            if (newAlternateAction != CursorAction.Repair && newAlternateAction != CursorAction.TakeOver)
                            {
                                if (controlledCharacter.GetRole() == Role.Gatherer && targetAsBuilding.Tile == controlledCharacter.GathererGatherTarget)
                                {
                                    newAlternateAction = CursorAction.CancelGathering;
                                }
                                else if (controlledCharacter.GetRole() == Role.Gatherer && targetAsBuilding.Tile == controlledCharacter.GathererGatherDepot)
                                {
                                    newAlternateAction = CursorAction.CancelGathering;
                                }
                                bool followingMeOut=false;
                                if (targetAsBuilding.HasInhabitantsWhoCanFollowMe(controlledCharacter,out followingMeOut))
                                {
                                    if (followingMeOut)
                                    {
                                        newAlternateAction = CursorAction.StopFollowingMe;
                                    }
                                    else
                                    {
                                        newAlternateAction = CursorAction.FollowMe;
                                    }
                                }
                            }
                        }
                        else if (targetAsMaize != null)
                        {
                            // A watering can offers WaterCrops, disabled when its Water is 0 or
                            // less. A harvestable, living crop overrides that with Harvest for the
                            // own community's crop or StealCrops for another's, disabled when the
                            // character lacks space for one EarOfCorn.
                            WateringCan wateringCan = equipment as WateringCan;
                            if (wateringCan != null)
                            {
                                newAction = CursorAction.WaterCrops;
                                newActionDisabled = wateringCan.Water <= 0;
                            }

                            if (targetAsMaize.CanBeHarvested() && !targetAsMaize.IsDead())
                            {
                                newAction = targetAsMaize.CommunityId == controlledCharacter.Community.Id ? CursorAction.Harvest : CursorAction.StealCrops;
                                newActionDisabled = !controlledCharacter.HasInventorySpaceFor( EarOfCorn.Weight);
                            }
                        }
                        else if (targetAsWell != null)
                        {
                            newAction = CursorAction.FillWaterBottle;
                            // FillWaterBottle needs room for 1.25 weight units. Carrying a
                            // watering can switches the action to FillWateringCan, disabled once
                            // Water reaches 1.
                            newActionDisabled = !controlledCharacter.HasInventorySpaceFor(1.25f);//1L water
                            WateringCan wateringCan = equipment as WateringCan;
                            if ( wateringCan != null )
                            {
                                newAction = CursorAction.FillWateringCan;
                                newActionDisabled = wateringCan.Water >= 1;
                            }
                        }
                        else if (targetAsGate != null)
                        {
                            // Gate states other than these three leave the equipment action in
                            // place.
                            switch (targetAsGate.GateState)
                            {
                                case GateState.Open:
                                    newAction = CursorAction.Close;
                                    newActionDisabled = !targetAsGate.CanOpenMe(controlledCharacter, false);
                                    break;

                                case GateState.Closed:
                                case GateState.Locked:
                                    newAction = CursorAction.Open;
                                    newActionDisabled = !targetAsGate.CanOpenMe(controlledCharacter, false);
                                    break;
                            }

                            // The gate's own community locks a shut gate and unlocks a locked one.
                            if (targetAsGate.Community != null && targetAsGate.Community == controlledCharacter.Community)
                            {
                                if (targetAsGate.GateState == GateState.Closed)
                                {
                                    newAlternateAction = CursorAction.Lock;
                                }
                                else if (targetAsGate.GateState == GateState.Locked)
                                {
                                    newAlternateAction = CursorAction.Unlock;
                                }
                            }
                        }
                        else if (targetAsCharacter != null && !targetAsCharacter.Alive)
                        {
                            // A dead character offers Take when it carries anything and TakeEmpty
                            // otherwise, and both stay enabled.
                            newAction = targetAsCharacter.Inventory.Count > 0 ? CursorAction.Take : CursorAction.TakeEmpty;
                            newActionDisabled = false;
                        }
                        else if (targetProp != null && targetProp.GetMaxInventoryWeight() > 0.0f)
                        {
                            // Only props with an inventory capacity above zero count as containers
                            // here. Gather is added when gathering is on, the prop holds items and
                            // its community is absent or entirely dead or zombie; unlike the
                            // fly-camera branch, Investigated is not required.
                            newAction = targetProp.Inventory.Count > 0 ? CursorAction.Take : CursorAction.TakeEmpty;
                            newActionDisabled = false;
                            if (session.GatherEnabled && targetProp.Inventory.Count > 0)
                            {
                                if (targetProp.Community == null || targetProp.Community.AreAllMembersDeadOrZombie())
                                {
                                    newAlternateAction = CursorAction.Gather;
                                }
                            }
                        }
                        else if (targetAsCharacter != null && !targetAsCharacter.Zombie)
                        {
                            // A BrainScanner turns the main action on any living non-zombie
                            // character into BrainScan. Otherwise talking is considered only when
                            // neither side has a sparring partner and play speed is Normal.
                            if (equipment is BrainScanner)
                            {
                                newAction = CursorAction.BrainScan;
                                newActionDisabled = false;
                            }
                            else if (controlledCharacter.SparringPartner == null && targetAsCharacter.SparringPartner == null)
                            {
                                if (session.PlaySpeed == PlaySpeed.Normal)
                                {
                                    Conversation characterConversation = targetAsCharacter.FindActiveGoal(GoalType.Conversation) as Conversation;
                                    Conversation controlledConversation = GetConversationWith(controlledCharacter, target);
                                    // When a different character is the most interesting speaker,
                                    // every TalkTo and skip choice below is withheld.
                                    bool someoneWantsToTalkMoreImportantlyThanIDo = speaker != null && speaker != targetAsCharacter;
                                    if (!someoneWantsToTalkMoreImportantlyThanIDo)
                                    {
                                        // A target with no conversation, not in combat and with no
                                        // MoveToAndInteractGoal can be talked to.
                                        if (characterConversation == null && !targetAsCharacter.InCombat && targetAsCharacter.FindActiveGoal(GoalType.MoveToAndInteractGoal) == null)
                                        {
                                            newAction = CursorAction.TalkTo;
                                            newActionDisabled = false;
                                        }
                                        else if (controlledConversation != null && controlledConversation.IsWaitingForReply())
                                        {
                                            // When the conversation with the player waits for a
                                            // reply, TalkTo is offered unless the player's own
                                            // Conversation goal targets this character and is
                                            // still speaking. The pattern match binds the goal
                                            // only when it is a Conversation, so a missing goal
                                            // also allows TalkTo.
                                            if ( !(controlledCharacter.FindActiveGoal(GoalType.Conversation) is Conversation controlledConversationGoal) || controlledConversationGoal.GetTargetCharacter() != targetAsCharacter ||
                                                 !controlledConversationGoal.IsSpeaking())
                                            {
                                                newAction = CursorAction.TalkTo;
                                                newActionDisabled = false;
                                            }
                                        }
                                        else if (controlledConversation != null && controlledConversation.IsSkippable(targetAsCharacter))
                                        {
                                            // SkipConversation is offered when the target's
                                            // conversation with the player reports itself
                                            // skippable for the target.
                                            newAlternateAction = CursorAction.SkipConversation;
                                        }
                                        else if (controlledConversation == null && characterConversation != null)
                                        {
                                            // When the target is talking with someone else, the
                                            // player may join only when both the target's
                                            // conversation and the other character's are waiting
                                            // for a reply or for the player to pick one.
                                            if (characterConversation.IsWaitingForReply() || characterConversation.IsWaitingForPlayerToSelectAReply())
                                            {
                                                Character otherCharacter = characterConversation.GetTargetCharacter();
                                                if (otherCharacter != null)
                                                {
                                                    Conversation otherConversation = otherCharacter.FindActiveGoal(GoalType.Conversation) as Conversation;
                                                    if (otherConversation != null)
                                                    {
                                                        if (otherConversation.IsWaitingForReply() || otherConversation.IsWaitingForPlayerToSelectAReply())
                                                        {
                                                            newAction = CursorAction.TalkTo;
                                                            newActionDisabled = false;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (newAlternateAction == CursorAction.Reload && !targetAsCharacter.InCombat)
                                    {
                                        // This gets set above as control action because we have a gun. If the target isn't in combat, we don't want to show that though - tell them to reload directly
                                        newAlternateAction = CursorAction.None;
                                    }
                                }
                            }
                        }
                    }
                }
            // This pass runs in both camera modes whenever play speed is not Normal. A skippable
            // conversation of the most interesting speaker, or that speaker's skippable speech
            // when no alternate was chosen, makes SkipConversation the alternate and returns at
            // once, leaving the main action as chosen.
            if (session.PlaySpeed != PlaySpeed.Normal)
            {
                if (speaker != null)
                {
                    Conversation conversation = speaker.FindActiveGoal(GoalType.Conversation) as Conversation;
                    if (conversation != null && conversation.IsSkippable(speaker))
                    {
                        newAlternateAction = CursorAction.SkipConversation;
                        newAlternateActionDisabled = false;
                        return;
                    }
                    else if (newAlternateAction == CursorAction.None && speaker.IsSpeechSkippable())
                    {
                        newAlternateAction = CursorAction.SkipConversation;
                        newAlternateActionDisabled = false;
                        return;
                    }
                    else if ( newAction == CursorAction.ResumeBuilding)
                    {
                        // Prevent building during speech only when skipping speech is allowed, otherwise, this might turn into issues with it being "impossible" to move forward in the introduction.
                        newActionDisabled = speaker.IsSpeechSkippable();
                    }
                }
                else
                {
                    // With no speaker, the picture-in-picture focus is checked instead. For
                    // ResumeBuilding the main action is disabled rather than offering a skip, and
                    // since this branch runs only when IsSpeechSkippable is true, that flag ends
                    // up true.
                    Character target2 = hud.Pip.FocusObject as Character;
                    if (target2 != null && target2.IsSpeechSkippable())
                    {
                        if ( newAction != CursorAction.ResumeBuilding)
                        {
                            newAlternateAction = CursorAction.SkipConversation;
                            newAlternateActionDisabled = false;
                        }
                        else
                        {
                            newActionDisabled = target2.IsSpeechSkippable();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The brain-scan graph replaces the minimap only while the info screen is closed, the main
        /// action is TalkTo, the selected option is in range and its speech asks for the scan, and
        /// the controlled character's community owns a BrainScanner. DrawBrainScanInMinimap relies
        /// on these checks for its unchecked index and target.
        /// </summary>
        public bool WantDisplayBrainScanInMinimap()
        {
            if (Hud.Instance.InfoScreen.Active)
            {
                return false;
            }

            if (_mainAction == CursorAction.TalkTo && this.SelectedSpeechOption < this.SpeechOptions.Count && this.SpeechOptions[this.SelectedSpeechOption].Speech.ShowBrainScan)
            {
                Character controlledCharacter = Session.Instance.ControlledCharacter;
                Character targetAsCharacter = Hud.Instance.TargetObject as Character;
                
                return controlledCharacter != null && targetAsCharacter != null && controlledCharacter.Community != null && 
                       controlledCharacter.Community.FindInventoryItemOfType(GameObjectType.BrainScanner) != null;
            }

            return false;
        }

        /// <summary>
        /// In graph units, ±100 spans the viewport from edge to edge. ChangeMarkerSize is that half
        /// extent, and ChangeOpinionDistance reaches far outside it so scissoring trims the marker
        /// quads. OpinionGraphRowCol is the 32-pixel size of the source tiles and of the plot
        /// marker.
        /// </summary>
        private const float ChangeMarkerSize = 100f;
        private const float ChangeOpinionDistance = 1000f;
        private const float OpinionGraphRowCol = 32f;

        /// <summary>
        /// Plots the target's opinion and approval of the controlled character as a point on a
        /// graph, and overlays the regions in which replies to the selected speech option would
        /// succeed. It gathers marker conditions from the successful replies, draws each marker as
        /// a coloured quad clipped to the viewport, and draws the point white when any marker's
        /// threshold is already met. It must be called between spriteBatch.Begin and End, and only
        /// when WantDisplayBrainScanInMinimap is true.
        /// </summary>
        public void DrawBrainScanInMinimap(SpriteBatch spriteBatch)
        {
            var i = GameImpl.Instance;
            var sysDevice = i.GraphicsDevice;
            Session session = Session.Instance;
            Character controlledCharacter = session.ControlledCharacter;
            Character targetAsCharacter = Hud.Instance.TargetObject as Character;
            Speech fullReplyOptionUnderCursor = SpeechOptions[SelectedSpeechOption].Speech;
            // Large-font mode draws into the picture-in-picture viewport instead of the minimap
            // viewport.
            Viewport pipViewport = i.LargeFonts ? Session.PipViewport : Session.MinimapViewport;

            float opinion, approval;

            targetAsCharacter.CalcApprovalRating(controlledCharacter, out opinion, out approval);

            bool shouldBeCalm = false;

            // Clearing first makes sure only this call's markers are used.
            SuccessfulResponseConditions.Clear();
            
            if (fullReplyOptionUnderCursor.Replies != null)
            {
                foreach (Speech reply in fullReplyOptionUnderCursor.Replies)
                {
                    // A forced-fail reply whose priority is not negative marks the listener as
                    // calm. The loop stops there, so later replies add no markers and the point is
                    // drawn grey.
                    if (reply.ForceFailResponse && StoryManager.CalcSpeechPriority(targetAsCharacter, controlledCharacter, reply, 0) >= 0)
                    {
                        shouldBeCalm = true;
                        break;
                    }
                    else if (reply.SuccessfulResponse)
                    {
                        bool successful = true;
                        Condition marker = new Condition();
                        // Approval, respect and join conditions are kept as the marker to draw;
                        // every other condition must already hold. If a reply has several marker
                        // conditions, the last one wins. A reply with none adds a default
                        // Condition, which draws nothing.
                        foreach (Condition replyCondition in reply.Conditions)
                        {
                            switch (replyCondition.Type)
                            {
                                case ConditionType.WantJoinCommunity:
                                case ConditionType.Approval:
                                case ConditionType.Respect:
                                    marker = replyCondition;
                                    break;

                                default:
                                    successful &= StoryManager.IsConditionSatisfied(replyCondition, targetAsCharacter, controlledCharacter, 0);
                                    break;
                            }
                        }

                        // A reply is kept only when every non-marker condition holds for the
                        // target and the controlled character.
                        if (successful)
                        {
                            SuccessfulResponseConditions.Add(marker);
                        }
                    }
                }
            }

            // Fills the viewport with a 32-pixel slice of the button texture starting at 16,16,
            // stretched as the graph's backdrop.
            spriteBatch.Draw(Widget.Button, pipViewport.Bounds, new Rectangle(16, 16, (int)OpinionGraphRowCol, (int)OpinionGraphRowCol), Color.White);

            // Check every option to see if any will allow recruitment; if so, change marker
            var attracted = false;
            if (SuccessfulResponseConditions.Count > 0 && !shouldBeCalm)
            {
                // Marker quads are drawn directly on the device, so the sprite batch is ended to
                // flush queued sprites first and begun again afterwards with default settings. The
                // scissor rectangle is saved here and restored after the clipped drawing.
                spriteBatch.End();
                var scissor = sysDevice.ScissorRectangle;
                sysDevice.RasterizerState = Widget.ScissorEnabled;
                sysDevice.ScissorRectangle = pipViewport.Bounds;
                // dir scales graph units to pixels and flips the vertical axis, and origin is the
                // viewport centre. Example: a 200-pixel viewport gives boundariesSize 100 and dir
                // (1, -1), so graph point (50, 20) lands 50 pixels right of and 20 pixels above
                // the centre.
                float boundariesSize = pipViewport.Width * 0.5f;
                Vector2 dir = new Vector2(boundariesSize / 100f, -boundariesSize / 100f);
                Vector2 origin = new Vector2(pipViewport.X + boundariesSize, pipViewport.Y + boundariesSize);
                for (int i2 = 0; i2 < SuccessfulResponseConditions.Count; i2++)
                {
                    Condition conditionMarker = SuccessfulResponseConditions[i2];
                    switch (SuccessfulResponseConditions[i2].Type)
                    {
                        case ConditionType.Approval:
                        {
                            // This quad spans the full graph width. It runs from
                            // ChangeOpinionDistance far off the graph down to a slanted edge that
                            // sits at Data+Data2 on the left and Data−Data2 on the right. Example:
                            // Data 40 and Data2 10 give an edge from 50 down to 30.
                            float opinionMax = conditionMarker.Data + conditionMarker.Data2;
                            float opinionMin = conditionMarker.Data - conditionMarker.Data2;
                            DebugGraphics.DrawColouredScreenQuad(sysDevice,
                                                 origin + new Vector2(-ChangeMarkerSize, ChangeOpinionDistance) * dir,
                                                 origin + new Vector2(ChangeMarkerSize, ChangeOpinionDistance) * dir,
                                                 origin + new Vector2(-ChangeMarkerSize, opinionMax) * dir,
                                                 origin + new Vector2(ChangeMarkerSize, opinionMin) * dir,
                                                 Color.Pink);
                            // attracted accumulates over all markers, so any one satisfied
                            // condition is enough.
                            attracted |= Character.ApprovalExceeds(opinion, approval, conditionMarker.Data, conditionMarker.Data2);
                            break;
                        }
                        case ConditionType.Respect:
                        {
                            // This quad spans the full graph height and runs along the horizontal
                            // axis. It starts at a slanted edge, Data−Data2 at the top and
                            // Data+Data2 at the bottom, and extends out to ChangeOpinionDistance.
                            float respectMax = conditionMarker.Data + conditionMarker.Data2;
                            float respectMin = conditionMarker.Data - conditionMarker.Data2;
                            DebugGraphics.DrawColouredScreenQuad(sysDevice,
                                                 origin + new Vector2(respectMin, ChangeMarkerSize) * dir,
                                                 origin + new Vector2(ChangeOpinionDistance, ChangeMarkerSize) * dir,
                                                 origin + new Vector2(respectMax, -ChangeMarkerSize) * dir,
                                                 origin + new Vector2(ChangeOpinionDistance, -ChangeMarkerSize) * dir,
                                                 Color.LightBlue);
                            attracted |= Character.RespectExceeds(opinion, approval, conditionMarker.Data, conditionMarker.Data2);
                            break;
                        }
                        case ConditionType.WantJoinCommunity:
                        {
                            // We can join a community as well.
                            targetAsCharacter.GetJoinCommunityRespectThreshold(out float respectMax, out float respectMin);
                            DebugGraphics.DrawColouredScreenQuad(sysDevice,
                                                 origin + new Vector2(respectMin, ChangeMarkerSize) * dir,
                                                 origin + new Vector2(ChangeOpinionDistance, ChangeMarkerSize) * dir,
                                                 origin + new Vector2(respectMax, -ChangeMarkerSize) * dir,
                                                 origin + new Vector2(ChangeOpinionDistance, -ChangeMarkerSize) * dir,
                                                 Color.LightSeaGreen);
                            attracted |= targetAsCharacter.WantJoinCommunity(controlledCharacter);
                            break;
                        }
                    }
                }
                // Only the scissor rectangle is restored here, before the batch begins again.
                sysDevice.ScissorRectangle = scissor;
                
                spriteBatch.Begin();
            }
            else
            {
                // With no markers, the point is white unless the listener is calm.
                attracted = !shouldBeCalm;
            }

            OpinionGraphWidgetImage.DrawOpinionGraphBackground(spriteBatch, pipViewport.Bounds, Color.White);
            // Maps approval −100..100 to left..right and opinion 100..−100 to top..bottom, and
            // subtracts 16 to centre the 32-pixel plot. Example: a 200-wide viewport at X 0 with
            // approval 50 puts the plot's left edge at 200*150/200−16 = 134.
            spriteBatch.Draw(Widget.OpinionGraphPlot,
                             new Rectangle(pipViewport.X + (int)(pipViewport.Width * (approval + 100f) / 200f) - 16,
                                           pipViewport.Y + (int)(pipViewport.Height * (-opinion + 100f) / 200f) - 16, (int)OpinionGraphRowCol, (int)OpinionGraphRowCol),
                             attracted ? Color.White : Color.DarkGray);

            // Clears the shared scratch list so that no markers outlive the call.
            SuccessfulResponseConditions.Clear();
        }

        /// <summary>
        /// Runs once per frame. It advances the frame counter, takes the new state and actions from
        /// GetNewCursorState and stores them through SetState, then handles the TalkTo option menu,
        /// building selection and rotation, and the accidental-attack countdown. A controlled
        /// character must exist while a ghost exists, because placement reads its building in
        /// progress.
        /// </summary>
        public void HandleInput(Input input)
        {
            Session session = Session.Instance;
            Hud hud = Hud.Instance;
            Character controlledCharacter = session.ControlledCharacter;
            int frame = GameImpl.Instance.Frame;

            // Counted before the new state is picked, so GetNewCursorState sees how long the
            // current state has lasted. SetState zeroes it only on an actual change.
            _framesInState++;

            CursorState newState;
            CursorAction newAction = _mainAction, newAlternateAction = _alternateAction, newHoldAlternateAction = _holdAlternateAction;
            bool newActionDisabled = false, newAlternateActionDisabled = false, newHoldAlternateActionDisabled = false;

            GetNewCursorState(input, out newState, out newAction, out newAlternateAction, out newHoldAlternateAction, out newActionDisabled, out newAlternateActionDisabled, out newHoldAlternateActionDisabled);

            // SetState runs before the actions are stored, and it may clear the ghost or request a
            // speech-option refresh.
            SetState(newState);
            _mainAction = newAction;
            _alternateAction = newAlternateAction;
            _mainActionDisabled = newActionDisabled;
            _alternateActionDisabled = newAlternateActionDisabled;
            _holdAlternateAction = newHoldAlternateAction;
            _holdAlternateActionDisabled = newHoldAlternateActionDisabled;

            switch (_mainAction)
            {
                case CursorAction.TalkTo:
                {
                    // The speaker is always the controlled character and the listener is whatever
                    // character the HUD targets.
                    Character speaker = controlledCharacter;
                    Character listener = hud.TargetObject as Character;
                    Speech lastSpeechToReplyTo = null;
                    string lastSpeechToReplyToText = null;
                    if (listener != null)
                    {
                        Conversation cpConversation = this.GetConversationWith(speaker, listener);
                        // The reply context is taken only when the listener's conversation with
                        // the speaker is waiting for a reply, so starting a fresh conversation has
                        // no speech to reply to.
                        if (cpConversation != null && cpConversation.IsWaitingForReply())
                        {
                            lastSpeechToReplyTo = cpConversation.LastSpeechToReplyTo;
                            lastSpeechToReplyToText = cpConversation.LastSpeechToReplyToText;
                        }
                    }

                    // A different speaker, listener or speech awaiting reply resets the selection
                    // to the first option and forces a rebuild. Example: moving the cursor from
                    // one character to another changes the listener, so the menu restarts at
                    // option 0.
                    if (speaker != this.Speaker || listener != this.Listener || lastSpeechToReplyTo != this.LastSpeechToReplyTo)
                    {
                        this.SelectedSpeechOption = 0;
                        this.WantRefreshSpeechOptions = true;
                    }

                    if (this.WantRefreshSpeechOptions)
                    {
                        this.WantRefreshSpeechOptions = false;
                        this.Speaker = speaker;
                        this.Listener = listener;
                        this.LastSpeechToReplyTo = lastSpeechToReplyTo;
                        this.LastSpeechToReplyToText = lastSpeechToReplyToText;
                        this.SpeechOptions.Clear();
                        // The list is rebuilt only on refresh, so the same options and selection
                        // persist while the player keeps targeting the same character.
                        StoryManager.Instance.GetSpeechOptions(this.Speaker, this.Listener, this.SpeechOptions, this.LastSpeechToReplyTo);
                    }

                    if (SpeechOptions.Count > 0)
                    {
                        // Keeps the selection inside a list that may have shrunk since the option
                        // was chosen.
                        this.SelectedSpeechOption = Math.Min(this.SelectedSpeechOption, this.SpeechOptions.Count - 1);

                        int delta = 0;
                        // Key-repeat delay. It is zero when the speech input is on the mouse wheel
                        // or on the first press, then 5 times GameImpl.OneAt30Fps frames before
                        // the first repeat and 2 times after that. With OneAt30Fps at 2, the first
                        // press acts at once, the next step waits 10 frames and each further step
                        // waits 4.
                        int mouseWheelModifier = Input.Instance.IsMappedToMouseWheel(InputFunction.Speech) ? 0 : this.DPadHeldDown == 0 ? 0 : this.DPadHeldDown == 1 ? 5 : 2;
                        int holdDownDelta = mouseWheelModifier * GameImpl.OneAt30Fps;

                        if (input.IsPressed(InputFunction.SpeechPrevious))
                        {
                            if (frame - LastDPadFrame >= holdDownDelta)
                            {
                                delta--;
                                LastDPadFrame = frame;
                                DPadHeldDown++;
                            }
                        }
                        else if (input.IsPressed(InputFunction.SpeechNext))
                        {
                            if (frame - LastDPadFrame >= holdDownDelta)
                            {
                                delta++;
                                LastDPadFrame = frame;
                                DPadHeldDown++;
                            }
                        }
                        else
                        {
                            DPadHeldDown = 0;
                        }

                        if (delta != 0)
                        {
                            // Moving past either end does not wrap; it plays the deny sound and
                            // keeps the selection.
                            if (SelectedSpeechOption + delta >= 0 && SelectedSpeechOption + delta < SpeechOptions.Count)
                            {
                                SelectedSpeechOption = SelectedSpeechOption + delta;
                                SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
                            }
                            else
                            {
                                SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
                            }
                        }

                        // The main action's disabled flag is replaced each frame by the selected
                        // option's own flag, and the hint manager is told on every frame the
                        // option stays disabled.
                        this._mainActionDisabled = this.SpeechOptions[this.SelectedSpeechOption].Disabled;
                        if (_mainActionDisabled)
                        {
                            Hud.Instance.HintManager.OnSpeechDisabled(controlledCharacter);
                        }
                    }
                    else
                    {
                        // With no options the TalkTo action is withdrawn, so Update builds no
                        // options bubble.
                        this.SelectedSpeechOption = 0;
                        _mainAction = CursorAction.None;
                    }
                    break;
                }
            }

            if (IsPlacingBuilding())
            {
                // While the character still has an unfinished building, the selector is pinned to
                // that building's type and movement and rotation input is ignored.
                GameObjectType notFinishedBuilding = controlledCharacter.IsBuildingSomething();
                if (notFinishedBuilding == GameObjectType.Invalid)
                {
                    // Character isn't building anything, so they can move the ghost
                    int delta = 0;
                    int rotation = 0;

                    // Uses the same key-repeat timing and the same shared counters as the speech
                    // menu.
                    int mouseWheelModifier = Input.Instance.IsMappedToMouseWheel(InputFunction.Speech) ? 0 : this.DPadHeldDown == 0 ? 0 : this.DPadHeldDown == 1 ? 5 : 2;
                    int holdDownDelta = mouseWheelModifier * GameImpl.OneAt30Fps;

                    if (input.IsPressed(InputFunction.SpeechPrevious))
                    {
                        if (frame - LastDPadFrame >= holdDownDelta)
                        {
                            delta = -1;
                            LastDPadFrame = frame;
                            DPadHeldDown++;
                        }
                    }
                    else if (input.IsPressed(InputFunction.SpeechNext))
                    {
                        if (frame - LastDPadFrame >= holdDownDelta)
                        {
                            delta = 1;
                            LastDPadFrame = frame;
                            DPadHeldDown++;
                        }
                    }
                    else
                    {
                        DPadHeldDown = 0;
                    }
                    if (input.IsJustPressed(InputFunction.RotateBuildingAntiClockwise))
                    {
                        rotation = 1;
                    }
                    if (input.IsJustPressed(InputFunction.RotateBuildingClockwise))
                    {
                        rotation = -1;
                    }

                    if (delta != 0)
                    {
                        bool success;
                        // Searches from the neighbouring index in the chosen direction for the
                        // next entry the character may build. On failure the index stays and the
                        // deny sound plays.
                        int newValidIndex = GetNextValidBuildableIndex(BuildableIndex + delta, delta, out success);
                        if (success)
                        {
                            SetBuildableIndex(newValidIndex);
                            SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
                        }
                        else
                        {
                            SoundManager.PlayMenuSound(SoundManager.DenySelectSound);
                        }
                    }

                    // Rotation applies only to prop ghosts, but the move sound plays for any
                    // ghost.
                    if (rotation != 0)
                    {
                        Prop prop = GhostBuilding as Prop;
                        if (prop != null)
                        {
                            if (rotation == -1)
                            {
                                prop.RotateAnticlockwise();
                            }
                            if (rotation == 1)
                            {
                                prop.RotateClockwise();
                            }
                        }
                        SoundManager.PlayMenuSound(SoundManager.MoveSelectSound);
                    }
                }
                else
                {
                    // FindIndexByType returns -1 for a type that is not in the Buildable list, and
                    // that leaves the index unchanged.
                    int newIndex = Buildable.FindIndexByType(notFinishedBuilding);
                    if (newIndex != -1) // we can't build, selected one can only be built by building it
                    {
                        SetBuildableIndex(newIndex);
                    }
                }

                // Menu_Back works whether or not something is being built. Invalid is not a
                // building state, so SetState discards the ghost, and the fly camera is then
                // switched off.
                if (input.IsJustPressed(InputFunction.Menu_Back))
                {
                    //cancel, so restore state to Invalid aka show cursor
                    SetState(CursorState.Invalid);
                    session.GameCamera.SetFlyCamMode(false, false);
                }
            }

            // The countdown is zeroed while locked on, in fly-camera mode or while a visible
            // character is fighting. It is refilled while a talkable target or a skip prompt is
            // active, and otherwise drops by one per frame without going below zero. After looking
            // away from a conversation partner, attacks therefore stay blocked for up to
            // GameImpl.FramesPerSecond frames.
            if (IsDefinitelyNotTargettingSomeoneAccidentally())
            {
                AccidentalAttackPreventer = 0;
            }
            else if (IsTargettingACharacterForSpeech())
            {
                AccidentalAttackPreventer = GameImpl.FramesPerSecond; // prevent attacking during conversations with a frame still out of the option to go to conversation scene when targeting someone
            }
            else
            {
                AccidentalAttackPreventer = Math.Max(0, AccidentalAttackPreventer - 1);
            }
        }

        /// <summary>
        /// True while the countdown kept by HandleInput is above zero.
        /// </summary>
        public bool PreventAccidentalAttacks()
        {
            return AccidentalAttackPreventer != 0;
        }

        /// <summary>
        /// True when the cursor offers TalkTo or SkipConversation, or when it points at any living
        /// non-zombie character.
        /// </summary>
        private bool IsTargettingACharacterForSpeech()
        {
            if (_alternateAction == CursorAction.SkipConversation || _mainAction == CursorAction.TalkTo)
            {
                return true;
            }

            Character targetAsCharacter = Hud.Instance.TargetObject as Character;
            if (targetAsCharacter != null && targetAsCharacter.AliveAndNotZombie)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true, which zeroes HandleInput's countdown, when lock-on is wanted, when the fly
        /// camera is active, or when IsAnyoneOnScreenInCombat reports a fight.
        /// </summary>
        private bool IsDefinitelyNotTargettingSomeoneAccidentally()
        {
            if (Hud.Instance.WantLockOnTarget)
            {
                return true;
            }

            if (Session.Instance.GameCamera.FlyCam)
            {
                return true;
            }

            return IsAnyoneOnScreenInCombat();
        }

        /// <summary>
        /// Scans the terrain renderer's visible characters. A character in combat counts unless it
        /// is playing the hands-up animation, and an empty list gives false.
        /// </summary>
        public static bool IsAnyoneOnScreenInCombat()
        {
            foreach (Character character in Session.TerrainRenderer.VisibleCharacters)
            {
                if (character.InCombat && character.Animation != Animation.HandsUp)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks Buildables from start in steps of dir while the index stays in range, and returns
        /// the first entry the controlled character can build, skipping water towers. Example:
        /// start 4 and dir 1, with entry 4 not buildable and entry 5 buildable, returns 5 with
        /// success true. A zero dir, no controlled character or running off either end gives
        /// success false and the current BuildableIndex.
        /// </summary>
        public int GetNextValidBuildableIndex(int start, int dir, out bool success)
        {
            if (dir != 0 && Session.Instance.ControlledCharacter != null)
            {
                for (int i = start; i >= 0 && i < Buildable.Buildables.Count; i += dir)
                {
                    if (Session.Instance.ControlledCharacter.CanBuild(Buildable.Buildables[i]) &&
                        Buildable.Buildables[i].Type != GameObjectType.WaterTower)
                    {
                        success = true;
                        return i;
                    }
                }
            }
            success = false;
            return this.BuildableIndex;
        }
      
        /// <summary>
        /// Dropping the bubble makes the next unpaused TalkTo Update build a fresh one.
        /// </summary>
        public void OnFontModeChanged()
        {
            SpeechOptionsBubble = null;
        }

        /// <summary>
        /// Per-frame update of the speech-options bubble. While the main action is TalkTo, the
        /// bubble is created for the current Speaker if it is missing or belongs to another
        /// speaker, then given this frame's number and the current options. Any existing bubble
        /// keeps being updated every frame, even after TalkTo ends, until IsFinished reports true
        /// and it is dropped.
        /// </summary>
        public void Update(bool paused)
        {
            int currentFrame = Session.Instance.Frame;

            switch (_mainAction)
            {
                case CursorAction.TalkTo:
                    if (SpeechOptionsBubble == null || SpeechOptionsBubble.Speaker != Speaker )
                    {
                        // While paused, no new bubble is created and the TalkTo refresh is
                        // skipped.
                        if (!paused)
                        {
                            SpeechOptionsBubble = new SpeechBubble(Speaker);
                        }
                        else
                        {
                            break; // don't hurt performance if paused
                        }
                    }
                    // LastFrame is stamped only on TalkTo frames, so a bubble left over from an
                    // earlier TalkTo stops receiving new frame stamps.
                    SpeechOptionsBubble.LastFrame = currentFrame;
                    SpeechOptionsBubble.UpdateSpeeches(SpeechOptions, SelectedSpeechOption, LastSpeechToReplyToText, Listener);
                    // Always fake talk to for one frame to get proper :looking: status if person we want to talk to has to walk to us
                    Listener.SetRecentActivity(RecentActivityType.TalkTo, Speaker);
                    break;
            }

            if (SpeechOptionsBubble != null)
            {
                // While paused, a bubble whose _transition is 0 is not updated at all.
                if (paused && SpeechOptionsBubble._transition == 0.0f)
                    return;
                SpeechOptionsBubble.Update(currentFrame);
                if (SpeechOptionsBubble.IsFinished())
                {
                    SpeechOptionsBubble = null;
                }
            }
        }

        /// <summary>
        /// Draws a flat, textured direction quad beside a gate ghost; any other ghost draws
        /// nothing. It sets the rasterizer, depth and blend states, gives the effect the camera's
        /// view-projection and the GateDirection texture, and restores counter-clockwise culling
        /// afterwards.
        /// </summary>
        private void DrawGateDirection(GraphicsDevice graphicsDevice, Camera camera)
        {
            Gate ghostGate = GhostBuilding as Gate;
            if (ghostGate == null)
            {
                return;
            }

            // Culling is off so the flat quad shows from either side, and depth is read but not
            // written.
            graphicsDevice.RasterizerState = RasterizerState.CullNone;
            graphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            graphicsDevice.BlendState = BlendState.AlphaBlend;
            DynamicGeometry.Effect.WorldViewProj.SetValue(camera.ViewProj);
            DynamicGeometry.Effect.Tex.SetValue(GateDirection);
            DynamicGeometry.Effect.Pass.Apply();
            // The quad sits GateDirectionYOffset above the gate's origin. It runs 3 units along
            // the gate's forward axis, centred on the origin, and 3 units out to its right;
            // texture U runs along forward and V along right.
            Vector3 pos = ghostGate.World.Translation + new Vector3(0, GateDirectionYOffset, 0);
            Vector3 forward = ghostGate.World.Forward, right = ghostGate.World.Right;
            _vertices[0] = new VertexPositionTexture(pos - forward * 1.5f, new Vector2(0, 0));
            _vertices[1] = new VertexPositionTexture(pos + forward * 1.5f, new Vector2(1, 0));
            _vertices[2] = new VertexPositionTexture(pos - forward * 1.5f + right * 3f, new Vector2(0, 1));
            _vertices[3] = new VertexPositionTexture(pos + forward * 1.5f + right * 3f, new Vector2(1, 1));
           
            // Four vertices drawn as a triangle strip form the two triangles.
            graphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, _vertices, 0, 2);
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
        }

        /// <summary>
        /// Draws the ghost only in Build and CannotBuild, which GetNewCursorState selects only
        /// while a ghost exists. The ghost is white at 75 percent opacity where it can be built and
        /// red where it cannot, and gate ghosts also get the direction quad.
        /// </summary>
        public void DrawInWorld(GraphicsDevice graphicsDevice, Camera camera, ref DrawParams drawParams)
        {
            switch (_state)
            {
                case CursorState.Build:
                    DrawGateDirection(graphicsDevice, camera );
                    GhostBuilding.DrawAsTransparent(ref drawParams, new Vector4(1, 1, 1, 0.75f));
                    break;
                case CursorState.CannotBuild:
                    DrawGateDirection(graphicsDevice, camera);
                    GhostBuilding.DrawAsTransparent(ref drawParams, new Vector4(1, 0, 0, 0.75f));
                    break;
            }
        }

        /// <summary>
        /// Draws the screen-space cursor in its own sprite batch. Icons are centred on the cursor
        /// at a size converted from 64 old-screen pixels, and the Move states draw a rotated arrow.
        /// The default case covers Invalid and any state without its own case, and it draws
        /// nothing.
        /// </summary>
        public void Draw(GraphicsDevice graphicsDevice, SpriteBatch spriteBatch)
        {
            Input input = Input.Instance;
            // iconOffset is half the icon size, so subtracting it from the cursor position centres
            // the icon on the cursor.
            int iconSize = GameImpl.Instance.ConvertOldScreenInt(64);
            int iconOffset = iconSize / 2;
            int cursorX = (int)input.CursorPosX, cursorY = (int)input.CursorPosY;

            spriteBatch.Begin();
            switch (_state)
            {
                default: // Invalid
                {
                    break;
                }

                case CursorState.Select:
                    spriteBatch.Draw(CursorSelect, new Rectangle(cursorX - iconOffset, cursorY - iconOffset, iconSize, iconSize), Color.White);
                    break;

                case CursorState.SelectHover:
                    // SelectHover splits CursorSelect into four 32-pixel corner tiles that move in
                    // and out together. With an icon size of 64, animSize is 8 and animOffset is
                    // frames/2 mod 8 minus 4, cycling from −4 to 3 every 16 frames.
                    int animSize = iconOffset / 4;
                    int animOffset = (_framesInState * animSize / GoToAnimFrames % animSize) - (animSize / 2); //scale between 1 and quarter of the icon size and back in GoToAnimFrames/animSize
                    int cornerDrawSize = iconOffset;

                    spriteBatch.Draw(CursorSelect, new Rectangle(cursorX - cornerDrawSize + animOffset, cursorY - cornerDrawSize + animOffset, cornerDrawSize, cornerDrawSize),
                                        new Rectangle(0, 0, (int)OpinionGraphRowCol, (int)OpinionGraphRowCol), Color.White);
                    spriteBatch.Draw(CursorSelect, new Rectangle(cursorX - animOffset, cursorY - cornerDrawSize + animOffset, cornerDrawSize, cornerDrawSize),
                                        new Rectangle((int)OpinionGraphRowCol, 0, (int)OpinionGraphRowCol, (int)OpinionGraphRowCol), Color.White);
                    spriteBatch.Draw(CursorSelect, new Rectangle(cursorX - cornerDrawSize + animOffset, cursorY - animOffset, cornerDrawSize, cornerDrawSize),
                                        new Rectangle(0, (int)OpinionGraphRowCol, (int)OpinionGraphRowCol, (int)OpinionGraphRowCol), Color.White);
                    spriteBatch.Draw(CursorSelect, new Rectangle(cursorX - animOffset, cursorY - animOffset, cornerDrawSize, cornerDrawSize),
                                        new Rectangle((int)OpinionGraphRowCol, (int)OpinionGraphRowCol, (int)OpinionGraphRowCol, (int)OpinionGraphRowCol), Color.White);
                    break;
                case CursorState.GoTo:
                    spriteBatch.Draw(CursorGoTo,
                                     new Rectangle(cursorX - iconOffset, cursorY - iconOffset, iconSize, iconSize),
                                     Color.White);
                    break;

                case CursorState.GoToClicked:
                    // GoToClicked draws four 24-pixel slices of CursorGoTo, for top, bottom, left
                    // and right, that slide toward the centre. With an icon size of 64 each slice
                    // is drawn 24 pixels wide, and animOffsetGoTo counts from 0 to 7 over the 16
                    // frames the state lasts.
                    int animSizeGoTo = iconOffset / 4;
                    int animOffsetGoTo = ((_framesInState * animSizeGoTo) / GoToAnimFrames) % animSizeGoTo; //scale between 1 and quarter of the icon size and back in GoToAnimFrames/animSize
                    int edgeOffset = iconOffset * 3 / 4;
                    const int CtgWidth = 24;

                    spriteBatch.Draw(CursorGoTo, new Rectangle(cursorX - edgeOffset / 2, cursorY - iconOffset + animOffsetGoTo, edgeOffset, edgeOffset), new Rectangle(20, 0, CtgWidth, CtgWidth), Color.White);
                    spriteBatch.Draw(CursorGoTo, new Rectangle(cursorX - edgeOffset / 2, cursorY + iconOffset - edgeOffset - animOffsetGoTo, edgeOffset, edgeOffset), new Rectangle(20, 40, CtgWidth, CtgWidth), Color.White);
                    spriteBatch.Draw(CursorGoTo, new Rectangle(cursorX - iconOffset + animOffsetGoTo, cursorY - edgeOffset / 2, edgeOffset, edgeOffset), new Rectangle(0, 20, CtgWidth, CtgWidth), Color.White);
                    spriteBatch.Draw(CursorGoTo, new Rectangle(cursorX + iconOffset - edgeOffset - animOffsetGoTo, cursorY - edgeOffset / 2, edgeOffset, edgeOffset), new Rectangle(40, 20, CtgWidth, CtgWidth), Color.White);
                    break;

                case CursorState.GoToImpassable:
                    spriteBatch.Draw(CursorGoToImpassable,
                                     new Rectangle(cursorX - iconOffset, cursorY - iconOffset, iconSize, iconSize),
                                     Color.White);
                    break;

                case CursorState.Attack:
                    spriteBatch.Draw(CursorAttackAnyWeapon,
                                     new Rectangle(cursorX - iconOffset, cursorY - iconOffset, iconSize, iconSize),
                                     Color.White);
                    break;

                case CursorState.Build:
                    spriteBatch.Draw(CursorBuild,
                                     new Rectangle(cursorX - iconOffset, cursorY - iconOffset, iconSize, iconSize),
                                     Color.White);
                    break;

                case CursorState.CannotBuild:
                    spriteBatch.Draw(CursorCannotBuild,
                                     new Rectangle(cursorX - iconOffset, cursorY - iconOffset, iconSize, iconSize),
                                     Color.White);
                    break;

                case CursorState.ResumeBuilding:
                    spriteBatch.Draw(CursorBuild,
                                     new Rectangle(cursorX - iconOffset, cursorY - iconOffset, iconSize, iconSize),
                                     Color.White);
                    break;

                case CursorState.CannotResumeBuilding:
                    spriteBatch.Draw(CursorCannotBuild,
                                     new Rectangle(cursorX - iconOffset, cursorY - iconOffset, iconSize, iconSize),
                                     Color.White);
                    break;

                case CursorState.EnterBuilding:
                    spriteBatch.Draw(CursorEnterBuilding,
                                     new Rectangle(cursorX - iconOffset, cursorY - iconOffset, iconSize, iconSize),
                                     Color.White);
                    break;

                case CursorState.BuildingLocked:
                    spriteBatch.Draw(CursorBuildingLocked,
                                     new Rectangle(cursorX - iconOffset, cursorY - iconOffset, iconSize, iconSize),
                                     Color.White);
                    break;

                // All Move arrows use QuestDestination.ArrowTex pivoted at its pixel 32,64, which
                // is placed on the cursor. MoveDown is drawn unrotated, and each other direction
                // turns the arrow by a multiple of an eighth turn.
                case CursorState.MoveLeft:
                    spriteBatch.Draw(QuestDestination.ArrowTex,
                                     new Vector2(cursorX, cursorY), null,
                                     Color.White, (float)Math.PI / 2, new Vector2(32, 64), 1f, SpriteEffects.None, 0f);
                    break;

                case CursorState.MoveRight:
                    spriteBatch.Draw(QuestDestination.ArrowTex,
                                     new Vector2(cursorX, cursorY), null,
                                     Color.White, -(float)Math.PI / 2, new Vector2(32, 64), 1f, SpriteEffects.None, 0f);
                    break;

                case CursorState.MoveUp:
                    spriteBatch.Draw(QuestDestination.ArrowTex,
                                     new Vector2(cursorX, cursorY), null,
                                     Color.White, (float)Math.PI, new Vector2(32, 64), 1f, SpriteEffects.None, 0f);
                    break;

                case CursorState.MoveDown:
                    spriteBatch.Draw(QuestDestination.ArrowTex,
                                     new Vector2(cursorX, cursorY), null,
                                     Color.White, 0f, new Vector2(32, 64), 1f, SpriteEffects.None, 0f);
                    break;

                case CursorState.MoveUpLeft:
                    spriteBatch.Draw(QuestDestination.ArrowTex,
                                     new Vector2(cursorX, cursorY), null,
                                     Color.White, (float)Math.PI * 3 / 4, new Vector2(32, 64), 1f, SpriteEffects.None, 0f);
                    break;

                case CursorState.MoveUpRight:
                    spriteBatch.Draw(QuestDestination.ArrowTex,
                                     new Vector2(cursorX, cursorY), null,
                                     Color.White, -(float)Math.PI * 3 / 4, new Vector2(32, 64), 1f, SpriteEffects.None, 0f);
                    break;

                case CursorState.MoveDownLeft:
                    spriteBatch.Draw(QuestDestination.ArrowTex,
                                     new Vector2(cursorX, cursorY), null,
                                     Color.White, (float)Math.PI / 4, new Vector2(32, 64), 1f, SpriteEffects.None, 0f);
                    break;

                case CursorState.MoveDownRight:
                    spriteBatch.Draw(QuestDestination.ArrowTex,
                                     new Vector2(cursorX, cursorY), null,
                                     Color.White, -(float)Math.PI / 4, new Vector2(32, 64), 1f, SpriteEffects.None, 0f);
                    break;
            }
            spriteBatch.End();
        }
    }
}
