/*
 * Defines the fixed scenery props placed on the terrain grid, such as vehicles, barriers, signs,
 * bins and solar panels. Each class overrides the Prop members that set its model, its tile
 * footprint relative to its anchor Tile, its height and its storage or damage limits. Each class
 * also has a static Spawn that assigns Tile and Orientation before calling Init. Display names are
 * translated from hashed string keys. The speed-limit sign wobbles when shot, using a damped
 * spring stepped in PropUpdate while it sits in the building manager's update list, and both that
 * sign and the shooting target advance story quests or queue speech when hit.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using CoreLib;

namespace ZombieApocalypse
{
    // ---
    // Humvee
    // ---
    public class Humvee : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.Humvee; }

        public override BasicModelWrapper Model { get { return HumveeModel; } }
        /// <summary>
        /// Footprint offsets from Tile run from -2 to +2 in x and from -1 to 0 in y, which is five
        /// by two tiles if both ends count. PoliceCar and Billboard use the same pair.
        /// </summary>
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-2, -1); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+2, +0); } }
        public override float Height { get { return 2.0f; } }
        /// <summary>
        /// Caps the total item weight the vehicle can hold at 400. Props that don't override this
        /// keep the base Prop value.
        /// </summary>
        public override float GetMaxInventoryWeight() { return 400.0f; }
        
        public Humvee()
        {
        }

        /// <summary>
        /// noStrangers is not read. The translated PROP_Humvee string is appended to whatever sb
        /// already holds, without clearing it first.
        /// </summary>
        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_Humvee));
        }

        /// <summary>
        /// Tile and Orientation are assigned first and Init runs last. Anything Init derives from
        /// placement therefore sees the final values; swapping the order would hand Init the
        /// defaults instead.
        /// </summary>
        public static Humvee Spawn(TerrainCoord tile, OrientationType orientation)
        {
            Humvee newProp = new Humvee();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        protected override Matrix GetCustomModelTransform()
        {
            // Derives a fixed yaw jitter from the tile alone. The tile hash goes through
            // JenkinsHash, is cast to int and taken modulo 15, giving whole degrees from -14 to
            // 14, because C#'s remainder keeps the sign of a negative int. Example: an int hash of
            // 37 gives 37 % 15 = 7 degrees, about 0.122 radians.
            float angle = MathHelper.ToRadians((int)MathUtil.JenkinsHash((uint)Tile.GetHashCode()) % 15);
            // XNA matrices apply left to right, so the jitter rotates the model about its own
            // origin before the shift. The -0.5 Z shift equals the midpoint of the -1..0 y extent.
            return Matrix.CreateRotationY(angle) * Matrix.CreateTranslation(0, 0, -0.5f);
        }

        /// <summary>
        /// Hashed once when the type is initialised. GameImpl.Translate looks the display string up
        /// by this integer key.
        /// </summary>
        static int PROP_Humvee = StringUtil.JenkinsHash("PROP_Humvee");
    }

    // ---
    // PoliceCar
    // ---
    public class PoliceCar : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.PoliceCar; }

        public override BasicModelWrapper Model { get { return PoliceCarModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-2, -1); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+2, +0); } }
        public override float Height { get { return 2.0f; } }
        /// <summary>
        /// Same 400 capacity as Humvee.
        /// </summary>
        public override float GetMaxInventoryWeight() { return 400.0f; }

        public PoliceCar()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_PoliceCar));
        }

        public static PoliceCar Spawn(TerrainCoord tile, OrientationType orientation)
        {
            PoliceCar newProp = new PoliceCar();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        protected override Matrix GetCustomModelTransform()
        {
            // Same per-tile jitter and offset as Humvee, so a police car and a humvee placed on
            // the same tile get the same yaw.
            float angle = MathHelper.ToRadians((int)MathUtil.JenkinsHash((uint)Tile.GetHashCode()) % 15);
            return Matrix.CreateRotationY(angle) * Matrix.CreateTranslation(0, 0, -0.5f);
        }

        static int PROP_PoliceCar = StringUtil.JenkinsHash("PROP_PoliceCar");
    }

    // ---
    // ArmouredTruck
    // ---
    public class ArmouredTruck : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.ArmouredTruck; }

        public override BasicModelWrapper Model { get { return ArmouredTruckModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-2, -1); } }
        /// <summary>
        /// The x span of -2..+3 is one tile wider than the other vehicles, which moves its midpoint
        /// to +0.5.
        /// </summary>
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+3, +0); } }
        public override float Height { get { return 2.5f; } }
        /// <summary>
        /// Holds 600, the largest capacity among these props.
        /// </summary>
        public override float GetMaxInventoryWeight() { return 600.0f; }

        public ArmouredTruck()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_ArmouredTruck));
        }

        public static ArmouredTruck Spawn(TerrainCoord tile, OrientationType orientation)
        {
            ArmouredTruck newProp = new ArmouredTruck();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        protected override Matrix GetCustomModelTransform()
        {
            float angle = MathHelper.ToRadians((int)MathUtil.JenkinsHash((uint)Tile.GetHashCode()) % 15);
            // Rotates first and then shifts by 0.5 in X and -0.5 in Z. These are the midpoints of
            // the -2..+3 and -1..0 extents.
            return Matrix.CreateRotationY(angle) * Matrix.CreateTranslation(0.5f, 0, -0.5f);
        }

        static int PROP_ArmouredTruck = StringUtil.JenkinsHash("PROP_ArmouredTruck");
    }

    // ---
    // Billboard
    // ---
    public class Billboard : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.Billboard; }

        public override BasicModelWrapper Model { get { return BillboardModel; } }
        /// <summary>
        /// Shares the vehicles' -2..+2 by -1..0 footprint but has no GetCustomModelTransform
        /// override, so it gets no per-tile yaw jitter or centring shift.
        /// </summary>
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-2, -1); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+2, +0); } }
        public override float Height { get { return 3.5f; } }

        public Billboard()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_Billboard));
        }

        public static Billboard Spawn(TerrainCoord tile, OrientationType orientation)
        {
            Billboard newProp = new Billboard();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        /// <summary>
        /// Integer key for the billboard's translated name.
        /// </summary>
        static int PROP_Billboard = StringUtil.JenkinsHash("PROP_Billboard");
    }

    // ---
    // Barrier
    // ---
    public class Barrier : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.Barrier; }

        public override BasicModelWrapper Model { get { return BarrierModel; } }
        /// <summary>
        /// Covers x offsets -1 and 0 in a single row.
        /// </summary>
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-1, +0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+0, +0); } }
        public override float Height { get { return 1.7f; } }

        public Barrier()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_Barrier));
        }

        public static Barrier Spawn(TerrainCoord tile, OrientationType orientation)
        {
            Barrier newProp = new Barrier();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_Barrier = StringUtil.JenkinsHash("PROP_Barrier");
    }

    // ---
    // GasPump
    // ---
    public class GasPump : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.GasPump; }

        public override BasicModelWrapper Model { get { return GasPumpModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-1, +0); } }
        /// <summary>
        /// Spans x -1..+1, centred on the anchor tile in one row, and holds only 10 weight units.
        /// </summary>
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+1, +0); } }
        public override float Height { get { return 1.5f; } }
        public override float GetMaxInventoryWeight() { return 10.0f; }

        public GasPump()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_GasPump));
        }

        public static GasPump Spawn(TerrainCoord tile, OrientationType orientation)
        {
            GasPump newProp = new GasPump();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_GasPump = StringUtil.JenkinsHash("PROP_GasPump");
    }

    // ---
    // Lamp
    // ---
    public class Lamp : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.Lamp; }

        public override BasicModelWrapper Model { get { return LampModel; } }
        /// <summary>
        /// Min and max are both (0,0), so the lamp's footprint is just the anchor offset.
        /// </summary>
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(+0, +0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+0, +0); } }
        public override float Height { get { return 4.0f; } }

        public Lamp()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_Lamp));
        }

        public static Lamp Spawn(TerrainCoord tile, OrientationType orientation)
        {
            Lamp newProp = new Lamp();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_Lamp = StringUtil.JenkinsHash("PROP_Lamp");
    }

    // ---
    // RoadSignSpeedLimit
    // ---
    public class RoadSignSpeedLimit : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.RoadSignSpeedLimit; }

        public override BasicModelWrapper Model { get { return RoadSignSpeedLimitModel; } }
        /// <summary>
        /// Single-offset footprint, like the lamp.
        /// </summary>
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(+0, +0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+0, +0); } }
        public override float Height { get { return 1.9f; } }

        public RoadSignSpeedLimit()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_RoadSignSpeedLimit));
        }

        public static RoadSignSpeedLimit Spawn(TerrainCoord tile, OrientationType orientation)
        {
            RoadSignSpeedLimit newProp = new RoadSignSpeedLimit();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_RoadSignSpeedLimit = StringUtil.JenkinsHash("PROP_RoadSignSpeedLimit");
        /// <summary>
        /// Public so other code can tag or match the one sign used for shooting practice.
        /// OnBulletHit compares _uniqueID with it before touching any quest.
        /// </summary>
        public static int UNIQUEID_PracticeRoadSign = StringUtil.JenkinsHash("UNIQUEID_PracticeRoadSign");

        /// <summary>
        /// The checks run in order. A destroyed sign is never a target, and lock-on must be wanted
        /// on the HUD. With the debug fog switch off the sign is targetable at once; otherwise at
        /// least one tile between GetMinTile and GetMaxTile must already be explored.
        /// </summary>
        public override bool IsTargetable()
        {
            if (_destroyed) {return false;}
            if (!Hud.Instance.WantLockOnTarget) { return false; }
            if (!FogOfWar.DebugFogOfWarEnabled) { return true; }
            return Terrain.Instance.FogOfWar.IsAnyTileInRectExplored(GetMinTile(), GetMaxTile());
        }

        /// <summary>
        /// Wobble state for a position-based spring. RotAngle is the current tilt in radians about
        /// RotAxis and OldRotAngle is the tilt one update earlier, so their difference acts as the
        /// velocity. Both are zero while the sign is still.
        /// </summary>
        private Vector3 RotAxis = Vector3.UnitX;
        private float RotAngle;
        private float OldRotAngle;

        /// <summary>
        /// Spring constants applied per update. InitialRotVel is the kick each hit adds, RotElastic
        /// is the share of tilt pulled back toward zero, and RotDamping is the share of the
        /// previous step's motion that carries over.
        /// </summary>
        static float InitialRotVel = 0.25f;
        static float RotElastic = 0.15f;
        static float RotDamping = 0.85f;

        /// <summary>
        /// Quest progress counts only for the practice sign, only while it is the HUD's locked
        /// target, and only when the shooter is the controlled character. The wobble further down
        /// runs for every hit regardless.
        /// </summary>
        public void OnBulletHit(Character shooter, Vector3 dir)
        {
            if (_uniqueID == UNIQUEID_PracticeRoadSign && Hud.Instance.LockedTargetObject == this && Session.Instance.ControlledCharacter == shooter)
            {
                // During the simple quest the current hint decides the step. The low-accuracy hint
                // moves on to the high-accuracy prompt, and the high-accuracy hint completes the
                // quest once accuracy reaches 1.
                if (StoryManager.Instance.IsQuestActive(ActiveQuest.QUEST_ShootRoadSignSimple))
                {
                    if (Hud.Instance.HintManager.CurrentHint == Hint.ShootSignLowAccuracy)
                    {
                        Hud.Instance.HintManager.OnWantShootHighAccuracy(shooter);
                    }
                    else if (Hud.Instance.HintManager.CurrentHint == Hint.ShootSignHighAccuracy)
                    {
                        // Accuracy is read from the controlled character, which the outer check
                        // already matched to the shooter.
                        if (Session.Instance.ControlledCharacter.GetAccuracy() >= 1.0f)
                        {
                            StoryManager.Instance.CompleteQuest(ActiveQuest.QUEST_ShootRoadSignSimple);
                        }
                    }
                }
                else
                {
                    // Outside the simple quest, a hit at full accuracy counts toward
                    // QUEST_ShootRoadSign and any lower accuracy counts toward
                    // QUEST_ShootRoadSignFast. Each is skipped while a new-quest notification for
                    // that same quest is still queued.
                    if (Session.Instance.ControlledCharacter.GetAccuracy() >= 1.0f)
                    {
                        // slow = aimed
                        if (!Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline(ActiveQuest.QUEST_ShootRoadSign))
                        {
                            StoryManager.Instance.CompleteQuestIfItIsDiscovered(ActiveQuest.QUEST_ShootRoadSign);
                        }
                    }
                    else
                    {
                        // fast = not aimed
                        if (!Hud.Instance.NotificationManager.IsNewQuestNotificationInPipeline(ActiveQuest.QUEST_ShootRoadSignFast))
                        {
                            StoryManager.Instance.CompleteQuestIfItIsDiscovered(ActiveQuest.QUEST_ShootRoadSignFast);
                        }
                    }
                }
            }

            // The tilt axis is horizontal and perpendicular to the shot, so the sign leans along
            // the bullet's path. A shot straight up or down makes the cross product nearly zero;
            // the 0.0001 squared-length test (a length of 0.01) drops such hits instead of
            // normalising a near-zero vector.
            Vector3 axis = Vector3.Cross(dir, Vector3.UnitY);
            if (axis.LengthSquared() >= 0.0001f)
            {
                RotAxis = Vector3.Normalize(axis);
                // Raising OldRotAngle rather than RotAngle lowers RotAngle - OldRotAngle, the
                // velocity. Each hit is therefore an impulse of -0.25 radians per update with no
                // jump in the drawn angle, and repeated hits stack.
                OldRotAngle += InitialRotVel;
                // Puts the sign where PropUpdate gets called. PropUpdate then sets
                // stillNeedUpdating to true for as long as the sign keeps moving.
                Session.Instance.BuildingManager.AddToObjectsThatNeedUpdating(this);
            }
        }

        /// <summary>
        /// Steps the wobble once per call. dt only reaches the base class, so the motion advances
        /// per update, not per unit of time.
        /// </summary>
        public override void PropUpdate(TimeSpan dt, ref bool stillNeedUpdating)
        {
            base.PropUpdate(dt, ref stillNeedUpdating);

            // prevRotAngle holds the pre-step angle so that OldRotAngle trails exactly one update
            // behind.
            float prevRotAngle = RotAngle;
            // Verlet-style step: new = angle - angle*RotElastic + (angle - old)*RotDamping. From
            // rest after one hit (angle 0, old 0.25), 0 - 0 + (0 - 0.25)*0.85 gives -0.2125. The
            // next step gives -0.2125 + 0.031875 - 0.180625 = -0.36125, after which the spring
            // swings it back toward zero.
            RotAngle += -RotAngle * RotElastic + (RotAngle - OldRotAngle) * RotDamping;
            OldRotAngle = prevRotAngle;

            // Updating continues while either the speed or the tilt is at least 0.0001. While
            // moving, only _modelWorld is rebuilt, applying in XNA's left-to-right order the
            // model-file transform, the facing yaw, the wobble about RotAxis and finally the
            // translation to the world position.
            if (Math.Abs(RotAngle - OldRotAngle) >= 0.0001f || Math.Abs(RotAngle) >= 0.0001f)
            {
                stillNeedUpdating = true;
                _modelWorld = FBXToModelSpaceTransform * Matrix.CreateRotationY(GetFacingAngleRad()) * Matrix.CreateFromAxisAngle(RotAxis, RotAngle) * Matrix.CreateTranslation(CalcWorldPos());
            }
            else
            {
                // Once both values fall below the threshold, the tilt snaps to exactly zero and
                // the usual transform and bounds are rebuilt. stillNeedUpdating is left as the
                // base call set it.
                RotAngle = OldRotAngle = 0.0f;
                UpdateWorldTransformAndBounds();
            }
        }
    }

    // ---
    // Sandbags
    // ---
    public class Sandbags : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.Sandbags; }

        public override BasicModelWrapper Model { get { return SandbagsModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-1, +0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+0, +0); } }
        /// <summary>
        /// Same two-offset footprint as Barrier, 0.1 taller.
        /// </summary>
        public override float Height { get { return 1.8f; } }

        public Sandbags()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_Sandbags));
        }

        public static Sandbags Spawn(TerrainCoord tile, OrientationType orientation)
        {
            Sandbags newProp = new Sandbags();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_Sandbags = StringUtil.JenkinsHash("PROP_Sandbags");
    }

    // ---
    // ShootingTarget
    // ---
    public class ShootingTarget : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.ShootingTarget; }

        public override BasicModelWrapper Model { get { return ShootingTargetModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(+0, +0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+0, +0); } }
        public override float Height { get { return 1.8f; } }

        public ShootingTarget()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_ShootingTarget));
        }

        public static ShootingTarget Spawn(TerrainCoord tile, OrientationType orientation)
        {
            ShootingTarget newProp = new ShootingTarget();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        public static int PROP_ShootingTarget = StringUtil.JenkinsHash("PROP_ShootingTarget");
        /// <summary>
        /// The three targets that count for practice quests are recognised by these hashed unique
        /// IDs. Hits on any other ShootingTarget do nothing.
        /// </summary>
        static int UNIQUEID_ShootingTarget1 = StringUtil.JenkinsHash("UNIQUEID_ShootingTarget1");
        static int UNIQUEID_ShootingTarget2 = StringUtil.JenkinsHash("UNIQUEID_ShootingTarget2");
        static int UNIQUEID_ShootingTarget3 = StringUtil.JenkinsHash("UNIQUEID_ShootingTarget3");

        /// <summary>
        /// Passed as a plain string to IsCharacterInTriggerZone, not hashed like the other keys.
        /// </summary>
        static string TRIGGER_TargetPracticeArea = "TRIGGER_TargetPracticeArea";

        /// <summary>
        /// Same gating as the road sign: not destroyed, lock-on wanted, and the explored-tile test
        /// only when the debug fog switch is on.
        /// </summary>
        public override bool IsTargetable()
        {
            if (_destroyed) { return false; }
            if (!Hud.Instance.WantLockOnTarget) { return false; }
            if (!FogOfWar.DebugFogOfWarEnabled) { return true; }
            return Terrain.Instance.FogOfWar.IsAnyTileInRectExplored(GetMinTile(), GetMaxTile());
        }

        /// <summary>
        /// Unlike the road sign, this handler has no visual reaction; hits only feed quests and
        /// speech.
        /// </summary>
        public void OnBulletHit(Character shooter)
        {
            if (_uniqueID == UNIQUEID_ShootingTarget1 || _uniqueID == UNIQUEID_ShootingTarget2 || _uniqueID == UNIQUEID_ShootingTarget3)
            {
                // shooter is checked for null before any member call. The trigger-zone test then
                // requires the shooter to stand inside the named practice area when the hit lands.
                if (shooter != null && StoryManager.Instance.IsCharacterInTriggerZone(shooter, TRIGGER_TargetPracticeArea))
                {
                    // Each single-shooter quest completes only when its own character ID fired the
                    // shot. Completing it also clears StoryManager.CurrentQuest.
                    if (StoryManager.Instance.IsQuestActive(ActiveQuest.QUEST_JoeWheelerShootTarget) && shooter.GetUniqueID() == Character.UNIQUEID_JoeWheeler)
                    {
                        StoryManager.Instance.CompleteQuest(ActiveQuest.QUEST_JoeWheelerShootTarget);
                        StoryManager.Instance.CurrentQuest = null;
                    }

                    if (StoryManager.Instance.IsQuestActive(ActiveQuest.QUEST_AliceIversShootTarget) && shooter.GetUniqueID() == Character.UNIQUEID_AliceIvers)
                    {
                        StoryManager.Instance.CompleteQuest(ActiveQuest.QUEST_AliceIversShootTarget);
                        StoryManager.Instance.CurrentQuest = null;
                    }

                    if (StoryManager.Instance.IsQuestActive(ActiveQuest.QUEST_TakeTurnsShootTarget))
                    {
                        int speechhash = 0;
                        // The story variable selects the turn. This method reads it but never
                        // advances it.
                        int curCount = (int)StoryManager.Instance.GetVariable(StoryManager.VAR_ShootingPracticeTakeTurns);
                        // Even turns 0, 2 and 4 expect UNIQUEID_JoeWheeler and odd turns 1, 3 and
                        // 5 expect UNIQUEID_AliceIvers. A hit by the other character, or any count
                        // outside 0 to 5, leaves speechhash at 0. Example: count 3 with
                        // UNIQUEID_AliceIvers as shooter selects SPEECH_AliceIvers_OnTheRun.
                        switch (curCount)
                        {
                            case 0:
                            if (shooter.GetUniqueID() == Character.UNIQUEID_JoeWheeler)
                                { speechhash = StringUtil.JenkinsHash("SPEECH_JoeWheeler_WhyDidYouLeave"); }
                            break;

                            case 1:
                            if (shooter.GetUniqueID() == Character.UNIQUEID_AliceIvers)
                                { speechhash = StringUtil.JenkinsHash("SPEECH_AliceIvers_SneakIntoTown"); }
                            break;

                            case 2:
                            if (shooter.GetUniqueID() == Character.UNIQUEID_JoeWheeler)
                                { speechhash = StringUtil.JenkinsHash("SPEECH_JoeWheeler_FollowOurScent"); }
                            break;

                            case 3:
                            if (shooter.GetUniqueID() == Character.UNIQUEID_AliceIvers)
                                { speechhash = StringUtil.JenkinsHash("SPEECH_AliceIvers_OnTheRun"); }
                            break;

                            case 4:
                            if (shooter.GetUniqueID() == Character.UNIQUEID_JoeWheeler)
                                { speechhash = StringUtil.JenkinsHash("SPEECH_JoeWheeler_ShouldntHaveAsked"); }
                            break;

                            case 5:
                            if (shooter.GetUniqueID() == Character.UNIQUEID_AliceIvers)
                                { speechhash = StringUtil.JenkinsHash("SPEECH_AliceIvers_ItsOkay"); }
                            break;
                        }

                        // Zero means no line was chosen. Otherwise the hash is looked up in
                        // SpeechesByHash and the speech is queued on the shooter with a null
                        // second argument.
                        if (speechhash != 0)
                        {
                            Speech speech = StoryManager.Story.SpeechesByHash[speechhash];
                            shooter.PushQueuedSpeech(speech, null);
                        }
                    }

                }
            }
        }
    }

    // ---
    // Sign
    // ---
    public class Sign : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.Sign; }

        public override BasicModelWrapper Model { get { return SignModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(+0, +0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+0, +0); } }
        public override float Height { get { return 1.4f; } }
        /// <summary>
        /// Value that GetPipFocusDist reports for plain signs; the other props here keep the base
        /// value.
        /// </summary>
        static float PipFocusDist = 2.0f;
        public override float GetPipFocusDist() { return PipFocusDist; }

        public Sign()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_Sign));
        }

        public static Sign Spawn(TerrainCoord tile, OrientationType orientation)
        {
            Sign newProp = new Sign();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        public static int PROP_Sign = StringUtil.JenkinsHash("PROP_Sign");
    }

    // ---
    // SignMcCoys
    // ---
    public class SignMcCoys : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.SignMcCoys; }

        public override BasicModelWrapper Model { get { return SignMcCoysModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(+0, +0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+0, +0); } }
        public override float Height { get { return 4.0f; } }

        public SignMcCoys()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            // Reuses Sign.PROP_Sign, so this sign shows the same translated name as a plain Sign
            // and has no key of its own.
            sb.Append(GameImpl.Translate(Sign.PROP_Sign));
        }

        public static SignMcCoys Spawn(TerrainCoord tile, OrientationType orientation)
        {
            SignMcCoys newProp = new SignMcCoys();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }
    }

    // ---
    // SignFatNeils
    // ---
    public class SignFatNeils : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.SignFatNeils; }

        public override BasicModelWrapper Model { get { return SignFatNeilsModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(+0, +0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+0, +0); } }
        public override float Height { get { return 4.0f; } }

        public SignFatNeils()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            // Also reuses Sign.PROP_Sign, so it is named the same as a plain Sign.
            sb.Append(GameImpl.Translate(Sign.PROP_Sign));
        }

        public static SignFatNeils Spawn(TerrainCoord tile, OrientationType orientation)
        {
            SignFatNeils newProp = new SignFatNeils();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }
    }

    // ---
    // SolarPanel
    // ---
    public class SolarPanel : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.SolarPanel; }

        public override BasicModelWrapper Model { get { return SolarPanelModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(0, 0); } }
        /// <summary>
        /// Min (0,0) and max (1,1) give a two-by-two block that extends only in the positive
        /// directions from Tile.
        /// </summary>
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(1, 1); } }
        public override float Height { get { return 1.0f; } }

        /// <summary>
        /// Overrides the damage rules: the panel is not explosion-proof, can burn and takes up to
        /// 10 damage. ResourceType.Invalid gives it no repair resource.
        /// </summary>
        public override bool IsExplosionProof() { return false; }
        public override bool IsFlammable() { return true; }
        public override float GetMaxDamage() { return 10.0f; }
        public override ResourceType GetRepairResourceType() { return ResourceType.Invalid; }

        public SolarPanel()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_SolarPanel));
        }

        public static SolarPanel Spawn(TerrainCoord tile, OrientationType orientation)
        {
            SolarPanel newProp = new SolarPanel();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_SolarPanel = StringUtil.JenkinsHash("PROP_SolarPanel");
    }

    // ---
    // SolarPanelFridge
    // ---
    public class SolarPanelFridge : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.SolarPanelFridge; }

        public override BasicModelWrapper Model { get { return SolarPanelFridgeModel; } }
        /// <summary>
        /// Footprint of x -1..+1 by y 0..1.
        /// </summary>
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-1, 0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(1, 1); } }
        public override float Height { get { return 2.0f; } }
        public override float GetMaxInventoryWeight() { return 20.0f; }

        /// <summary>
        /// Same burnable, non-repairable rules as SolarPanel, with a higher damage cap of 15.
        /// </summary>
        public override bool IsExplosionProof() { return false; }
        public override bool IsFlammable() { return true; }
        public override float GetMaxDamage() { return 15.0f; }
        public override ResourceType GetRepairResourceType() { return ResourceType.Invalid; }

        public SolarPanelFridge()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_SolarPanelFridge));
        }

        public static SolarPanelFridge Spawn(TerrainCoord tile, OrientationType orientation)
        {
            SolarPanelFridge newProp = new SolarPanelFridge();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_SolarPanelFridge = StringUtil.JenkinsHash("PROP_SolarPanelFridge");
    }

    // ---
    // Swing
    // ---
    public class Swing : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.Swing; }

        public override BasicModelWrapper Model { get { return SwingModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(0, 0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(0, 0); } }
        public override float Height { get { return 1.0f; } }

        public Swing()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_Swing));
        }

        public static Swing Spawn(TerrainCoord tile, OrientationType orientation)
        {
            Swing newProp = new Swing();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_Swing = StringUtil.JenkinsHash("PROP_Swing");
    }

    // ---
    // Crate
    // ---
    public class Crate : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.Crate; }

        public override BasicModelWrapper Model { get { return CrateModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(0, 0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(0, 0); } }
        public override float Height { get { return 1.0f; } }
        /// <summary>
        /// Single-tile container that holds up to 50 weight.
        /// </summary>
        public override float GetMaxInventoryWeight() { return 50.0f; }

        public Crate()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_Crate));
        }

        public static Crate Spawn(TerrainCoord tile, OrientationType orientation)
        {
            Crate newProp = new Crate();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_Crate = StringUtil.JenkinsHash("PROP_Crate");
    }

    // ---
    // TrashCanLarge
    // ---
    public class TrashCanLarge : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.TrashCanLarge; }

        public override BasicModelWrapper Model { get { return TrashCanLargeModel; } }
        /// <summary>
        /// x -1..0, the same two-offset row as Barrier and Sandbags.
        /// </summary>
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(-1, +0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(+0, +0); } }
        public override float Height { get { return 1.6f; } }

        public TrashCanLarge()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_TrashCanLarge));
        }

        public static TrashCanLarge Spawn(TerrainCoord tile, OrientationType orientation)
        {
            TrashCanLarge newProp = new TrashCanLarge();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_TrashCanLarge = StringUtil.JenkinsHash("PROP_TrashCanLarge");
    }

    // ---
    // TrashCanMedium
    // ---
    public class TrashCanMedium : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.TrashCanMedium; }

        public override BasicModelWrapper Model { get { return TrashCanMediumModel; } }
        /// <summary>
        /// The medium and small cans occupy only the anchor offset and differ from each other only
        /// in height, 1.4 against 1.2.
        /// </summary>
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(0, 0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(0, 0); } }
        public override float Height { get { return 1.4f; } }

        public TrashCanMedium()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_TrashCanMedium));
        }

        public static TrashCanMedium Spawn(TerrainCoord tile, OrientationType orientation)
        {
            TrashCanMedium newProp = new TrashCanMedium();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_TrashCanMedium = StringUtil.JenkinsHash("PROP_TrashCanMedium");
    }

    // ---
    // TrashCanSmall
    // ---
    public class TrashCanSmall : Prop
    {
        public override GameObjectType GetGameObjectType() { return GameObjectType.TrashCanSmall; }

        public override BasicModelWrapper Model { get { return TrashCanSmallModel; } }
        public override TerrainCoord ExtentsMin { get { return new TerrainCoord(0, 0); } }
        public override TerrainCoord ExtentsMax { get { return new TerrainCoord(0, 0); } }
        /// <summary>
        /// Lowest of the three bins; otherwise built exactly like TrashCanMedium.
        /// </summary>
        public override float Height { get { return 1.2f; } }

        public TrashCanSmall()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_TrashCanSmall));
        }

        public static TrashCanSmall Spawn(TerrainCoord tile, OrientationType orientation)
        {
            TrashCanSmall newProp = new TrashCanSmall();
            newProp.Tile = tile;
            newProp.Orientation = orientation;
            newProp.Init();
            return newProp;
        }

        static int PROP_TrashCanSmall = StringUtil.JenkinsHash("PROP_TrashCanSmall");
    }
}
