/*
 * A spawn point that stands for a town with a radius, an infection level, a visited flag and an
 * optional unique ID, where 0 means no ID. Init adds the town to the community manager's town list
 * and registers a nonzero ID with the game object manager. Delete undoes both, and SetUniqueID
 * moves the registration when the ID changes. Reflect persists the fields, loading the ID only
 * after the spawned game objects phase. The display name is the translation keyed by the ID, or a
 * fixed "Town" when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;
using Color = Microsoft.Xna.Framework.Color;
using Microsoft.Xna.Framework.Graphics;
using BF = System.Reflection.BindingFlags;

namespace ZombieApocalypse
{
    public class Town : SpawnPoint
    {
        /// <summary>
        /// Hash of this name string, computed once when the type is first used.
        /// </summary>
        public static int TOWN_MonkeyWrenchGulch = StringUtil.JenkinsHash("TOWN_MonkeyWrenchGulch");

        public float Radius;
        public InfectionType Infection = InfectionType.Green;
        public bool Visited;
        protected int _uniqueID;

        static string DisplayNameStr = "Town";

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.Town;
        }
        public float GetRadius()
        {
            return Radius;
        }
        public void SetRadius(float radius)
        {
            Radius = radius;
        }
        /// <summary>
        /// The tile is set before Init, so the town already has its position when it joins the town
        /// list.
        /// </summary>
        public static Town Spawn(TerrainCoord tile)
        {
            Town newSpawn = new Town();
            newSpawn._tile = tile;
            newSpawn.Init();
            return newSpawn;
        }
        public void IncrementInfectionType()
        {
            // The level is clamped to 0..5, so incrementing at 5 leaves it at 5.
            Infection = (InfectionType)Math.Min((int)Infection + 1, 5);
        }
        public void DecrementInfectionType()
        {
            // The level is clamped at 0, so decrementing Green (0) leaves Green.
            Infection = (InfectionType)Math.Max((int)Infection - 1, 0);
        }
        public void BuildInfectionTypeString(ref StringBuilder value)
        {
            // The infection value is used as an index, so the names array needs an entry for every
            // value from 0 to 5.
            value.Append(CharacterModelManager.InfectionTypeNames[(int)Infection]);
        }

        public override int GetUniqueID()
        {
            return _uniqueID;
        }

        /// <summary>
        /// The old nonzero ID is unregistered first so the registry never keeps a stale entry. An
        /// ID of 0 is cleared without registering anything.
        /// </summary>
        public override void SetUniqueID(int id)
        {
            if (this._uniqueID != 0)
            {
                GameObjectManager.Instance.UnregisterUniqueID(this._uniqueID, this);
            }

            this._uniqueID = id;

            if (_uniqueID != 0)
            {
                GameObjectManager.Instance.RegisterUniqueID(this._uniqueID, this);
            }
        }

        public override float GetHeight()
        {
            return 2f;
        }
        public override Color GetColor()
        {
            // Any level other than the four named ones falls through to orange.
            switch (Infection)
            {
                case InfectionType.Green:
                    return new Color(0, 255, 0);
                case InfectionType.Blue:
                    return Color.Blue;
                case InfectionType.Red:
                    return new Color(255, 0, 128);
                case InfectionType.Black:
                    return Color.Black;
                default:
                    return Color.Orange;
            }
        }

        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);
            reflector.Add(ref Infection);
            reflector.Add(ref Radius);
            reflector.Add(ref Visited);

            // The ID is restored in a later load phase than the other fields.
            reflector.AddAfter(ref this._uniqueID, ELoadPhase.SPAWNED_GAME_OBJECTS );
        }

        public override void Init()
        {
            base.Init();

            // The ID is registered here only if it is already nonzero when Init runs.
            if (_uniqueID != 0)
            {
                GameObjectManager.Instance.RegisterUniqueID(this._uniqueID, this);
            }

            Session.Instance.CommunityManager.Towns.Add(this);
        }

        public override void Delete()
        {
            // The town leaves the town list and the ID registry before the base deletion runs.
            Session.Instance.CommunityManager.Towns.Remove(this);

            if (_uniqueID != 0)
            {
                GameObjectManager.Instance.UnregisterUniqueID(_uniqueID, this);
            }
 	        base.Delete();
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            // A nonzero ID doubles as the translation key for the town's name.
            if (_uniqueID != 0)
            {
                sb.Append(GameImpl.Translate(this._uniqueID));
                return;
            }
            sb.Append(DisplayNameStr);
        }
    }
}
