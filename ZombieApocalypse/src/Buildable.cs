/*
 * Builds a static catalogue of constructible objects at content load time. Each entry pairs a game
 * object type with a translated name, an icon, a level, a per-resource cost array, a factory
 * delegate and an optional half-built model. LoadBuildableContent must run before any lookup,
 * because FindByType and FindIndexByType scan the shared Buildables list that Setup fills.
 * UnderConstructionInfo holds one site's builder and the resources put in so far. It looks up its
 * owner's catalogue entry by type to compute progress, raycast and draw the half-built model, and
 * draws the shared ConstructionSiteCordon around the footprint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    public class Buildable
    {
        /// <summary>
        /// Shared catalogue in registration order. Setup appends to it and nothing in this file
        /// clears it, so lookups return the first entry registered for a type.
        /// </summary>
        public static List<Buildable> Buildables = new List<Buildable>();
        /// <summary>
        /// Cordon piece drawn on every edge tile of a construction site by
        /// UnderConstructionInfo.Draw and DrawForShadowMap; it is null until LoadBuildableContent
        /// runs.
        /// </summary>
        public static BasicModelWrapper ConstructionSiteCordon;

        public GameObjectType Type;
        public string Name;
        public Texture2D Icon;
        /// <summary>
        /// Cost per resource, indexed by the integer value of ResourceType and sized to
        /// ResourceType.Count; slots not set through SetResources stay zero.
        /// </summary>
        public int[] Resources = new int[(int)ResourceType.Count];
        public int Level;
        /// <summary>
        /// Factory signature; each registered lambda returns a new instance of the matching object
        /// class.
        /// </summary>
        public delegate TileObject CreateBuilding();
        public CreateBuilding CreateFunc;
        /// <summary>
        /// Model shown once any resource has gone into the site. It is null for the corrugated
        /// fence, its gate, the wire fence, its gate, the well and the solar panel fridge, and
        /// those sites show only the cordon.
        /// </summary>
        public BasicModelWrapper Model;

        public static void LoadBuildableContent(GraphicsDevice graphicsDevice, ContentManager content)
        {
            // Loaded before any entry so the cordon exists before any site can be drawn.
            ConstructionSiteCordon = new BasicModelWrapper(graphicsDevice, content, @"Models\Building\ConstructionSiteCordon", false);

            Buildable b;

            // Every entry follows the same pattern: Setup, then SetResources calls. Setup has
            // already appended b to Buildables, so each SetResources call changes the stored
            // entry.
            b = Setup(content,
                GameObjectType.CorrugatedFence,
                "CorrugatedFenceIcon",
                "PROP_CorrugatedFence",
                1,
                () => { return new CorrugatedFence(); },
                null);
            b.SetResources(ResourceType.Wood, 1);

            b = Setup(content,
                GameObjectType.CorrugatedFenceGate,
                "CorrugatedFenceGateIcon",
                "PROP_CorrugatedGate",
                1,
                () => { return new CorrugatedFenceGate(); },
                null);
            b.SetResources(ResourceType.Wood, 2);


            b = Setup(content,
                GameObjectType.Fence,
                "FenceIcon",
                "PROP_WireFence",
                2,
                () => { return new Fence(); },
                null);
            b.SetResources(ResourceType.ChickenWire, 1);
            b = Setup(content,
                GameObjectType.FenceGate,
                "FenceGateIcon",
                "PROP_WireGate",
                2,
                () => { return new FenceGate(); },
                null);
            b.SetResources(ResourceType.ChickenWire, 2);

            b = Setup(content,
                GameObjectType.Shack,
                "ShackIcon",
                "BUILDING_Shack",
                2,
                () => { return new Shack(); },
                Building.ShackHalfBuiltModel);
            b.SetResources(ResourceType.Wood, 8);

            b = Setup(content,
                GameObjectType.Outhouse,
                "OuthouseIcon",
                "BUILDING_Outhouse",
                2,
                () => { return new Outhouse(); },
                Building.OuthouseHalfBuiltModel);
            b.SetResources(ResourceType.Wood, 4);

            b = Setup(content,
                GameObjectType.Well,
                "WellIcon",
                "PROP_Well",
                3,
                () => { return new Well(); },
                null);
            // Calls for different resources combine: the well costs 2 wood and 2 cement, 4 units
            // in total as far as GetProgress is concerned.
            b.SetResources(ResourceType.Wood, 2);
            b.SetResources(ResourceType.Cement, 2);

            b = Setup(content,
                GameObjectType.WatchTower,
                "WatchTowerIcon",
                "BUILDING_WatchTower",
                3,
                () => { return new WatchTower(); },
                Building.WatchTowerHalfBuiltModel);
            b.SetResources(ResourceType.Wood, 12);

            b = Setup(content,
                GameObjectType.Pillbox,
                "PillboxIcon",
                "BUILDING_Pillbox",
                4,
                () => { return new Pillbox(); },
                Building.PillboxHalfBuiltModel);
            b.SetResources(ResourceType.Cement, 8);

            b = Setup(content,
                GameObjectType.Barn,
                "BarnIcon",
                "BUILDING_Barn",
                5,
                () => { return new Barn(); },
                Building.BarnHalfBuiltModel);
            b.SetResources(ResourceType.Wood, 12);

            b = Setup(content,
                GameObjectType.WaterTower,
                "WaterTowerIcon",
                "BUILDING_WaterTower",
                5,
                () => { return new WaterTower(); },
                Building.WaterTowerHalfBuiltModel);
            b.SetResources(ResourceType.Wood, 12);

            b = Setup(content,
                GameObjectType.SolarPanelFridge,
                "SolarPanelIcon",
                "PROP_SolarPanelFridge",
                6,
                () => { return new SolarPanelFridge(); },
                null);
            // Three distinct resources at one unit each, so each unit put in moves progress by a
            // third.
            b.SetResources(ResourceType.SolarPanel, 1);
            b.SetResources(ResourceType.Battery, 1);
            b.SetResources(ResourceType.Fridge, 1);

            // Registered after the level 6 entry even though its level is 5; positions in
            // Buildables follow these calls, not level, and FindIndexByType reports those
            // positions.
            b = Setup(content,
                GameObjectType.ConcreteWatchTower,
                "ConcreteTowerIcon",
                "BUILDING_ConcreteWatchTower",
                5,
                () => { return new ConcreteWatchTower(); },
                Building.ConcreteWatchTowerHalfBuiltModel);
            b.SetResources(ResourceType.Cement, 12);
        }

        /// <summary>
        /// Releases nothing; Buildables and the cordon model stay populated.
        /// </summary>
        public static void UnloadBuildableContent()
        {
        }

        /// <summary>
        /// Loads the icon by name from the Textures\BuildingIcons folder, builds the entry, appends
        /// it to Buildables and returns it so the caller can set costs. If the icon asset cannot be
        /// loaded, the content manager throws before the entry is appended.
        /// </summary>
        static Buildable Setup(ContentManager content, GameObjectType type, string icon_name, 
            string name, int level, CreateBuilding createFunc, BasicModelWrapper model)
        {
            var icon = content.Load<Texture2D>(@"Textures\BuildingIcons\" + icon_name);
            var b = new Buildable(type, icon, name, level, createFunc, model);
            Buildables.Add(b);
            return b;
        }

        /// <summary>
        /// Linear scan that returns the first entry with the given type, or null when the type was
        /// never registered. The UnderConstructionInfo methods use the result directly, so any
        /// object under construction needs a registered type.
        /// </summary>
        public static Buildable FindByType(GameObjectType type)
        {
            foreach (var b in Buildables)
            {
                if (b.Type == type)
                    return b;
            }
            return null;
        }

        /// <summary>
        /// Same scan as FindByType, but returns the position in Buildables, or -1 if the type is
        /// absent. Positions follow the order of LoadBuildableContent: CorrugatedFence is 0 and
        /// Shack is 4.
        /// </summary>
        public static int FindIndexByType(GameObjectType type)
        {
            for (int i=0; i<Buildables.Count; i++)
            {
                if (Buildables[i].Type == type)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The name argument is not stored as given: it is hashed with JenkinsHash and the hash is
        /// translated, so the string acts as a translation key.
        /// </summary>
        public Buildable(GameObjectType type, Texture2D icon, string name, int level, CreateBuilding createFunc, BasicModelWrapper model)
        {
            Type = type;
            Name = GameImpl.Translate(StringUtil.JenkinsHash(name));
            Icon = icon;
            Level = level;
            CreateFunc = createFunc;
            Model = model;
        }

        /// <summary>
        /// Overwrites the slot rather than adding to it, so a second call for the same resource
        /// keeps only the last amount.
        /// </summary>
        public void SetResources(ResourceType resourceType, int amount)
        {
            Resources[(int)resourceType] = amount;
        }
    }

    /// <summary>
    /// Per-site construction state: the character doing the building and the units of each resource
    /// put in so far, indexed like Buildable.Resources.
    /// </summary>
    public class UnderConstructionInfo
    {
        public Character Builder;
        public int[] ResourcesUsed = new int[(int)ResourceType.Count];

        /// <summary>
        /// Hashes compared with owner.GetUniqueID() in Reflect; they are computed once, when the
        /// class is first used.
        /// </summary>
        private static int UNIQUEID_GulchBarn = CoreLib.StringUtil.JenkinsHash("UNIQUEID_GulchBarn");
        private static int UNIQUEID_GulchTower = CoreLib.StringUtil.JenkinsHash("UNIQUEID_GulchTower");
        private static int UNIQUEID_GulchShack = CoreLib.StringUtil.JenkinsHash("UNIQUEID_GulchShack");

        /// <summary>
        /// True as soon as any resource slot is positive. An all-zero array means nothing has been
        /// added yet, so only the cordon is drawn and raycasts miss.
        /// </summary>
        public bool ShowHalfBuiltModel()
        {
            for (int i = 0; i < ResourcesUsed.Length; i++)
            {
                if (ResourcesUsed[i] > 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sums units used and units required over every resource and returns used/needed capped at
        /// 1. A well with 1 wood and 1 cement in gives 2/4 = 0.5, and units beyond the cost still
        /// give 1. Every registered entry has a nonzero total cost, so needed is never 0 for a
        /// registered type.
        /// </summary>
        public float GetProgress(TileObject owner)
        {
            var building = Buildable.FindByType(owner.GetGameObjectType());

            int used = 0;
            int needed = 0;
            for (int i=0; i<building.Resources.Length; i++)
            {
                used += ResourcesUsed[i];
                needed += building.Resources[i];
            }
            return Math.Min((float)used / needed, 1);
        }

        /// <summary>
        /// Hands the reflector every resource slot in ResourceType order and then Builder, always
        /// in that order.
        /// </summary>
        public void Reflect(Reflector reflector, TileObject owner)
        {
            for (int i = 0; i < (int)ResourceType.Count; i++)
                reflector.Add(ref ResourcesUsed[i]);
            reflector.Add<Character>(ref Builder);

            // The X mod has a bug where it is missing some building resources from the
            // base game.  This is the only way to ensure that these forts can be repaired
            // without a mod upgrade.
            if (reflector.Version < 218)
            {
                // Only exact counts are changed; a barn with 15 wood keeps 15. The check applies
                // only when the reflector version is below 218.
                if (owner.GetUniqueID() == UNIQUEID_GulchBarn && ResourcesUsed[(int)ResourceType.Wood] == 16)
                    ResourcesUsed[(int)ResourceType.Wood] = 8;

                if (owner.GetUniqueID() == UNIQUEID_GulchTower && ResourcesUsed[(int)ResourceType.Wood] == 7)
                    ResourcesUsed[(int)ResourceType.Wood] = 6;

                if (owner.GetUniqueID() == UNIQUEID_GulchShack && ResourcesUsed[(int)ResourceType.Wood] == 6)
                    ResourcesUsed[(int)ResourceType.Wood] = 4;
            }
        }

        /// <summary>
        /// Can only hit the half-built model, and only after resources are in. It returns null for
        /// an empty site or for a type with no Model, so the cordon is never hit.
        /// </summary>
        public float? Raycast(TileObject owner, Ray ray, ref Matrix world, ref Vector3 normal)
        {
            if (ShowHalfBuiltModel())
            {
                var building = Buildable.FindByType(owner.GetGameObjectType());
                if (building.Model != null)
                    return building.Model.Raycast(ray, ref world, false, ref normal);
            }
            return null;
        }

        /// <summary>
        /// Draws one cordon piece per edge tile on all four sides, then, once resources are in, the
        /// half-built model and its damage decals.
        /// </summary>
        public void Draw(TileObject owner, ref DrawParams drawParams, ref Matrix world)
        {
            var terrain = Terrain.Instance;
            float half = terrain.HalfSize;
            // The cordon uses the owner's world height, so it sits at the same Y as the object.
            float y = world.Translation.Y;

            var minTile = owner.GetMinTile();
            var maxTile = owner.GetMaxTile();

            // Draw the construction site cordon markers around the building
            for (int x = minTile.X; x <= maxTile.X; x++)
            {
                var rot = Matrix.CreateRotationY(0);
                // Tile coordinates become world coordinates by subtracting the terrain's half
                // size. With half 64 and a footprint from (3,5) to (4,5), the near-edge pieces
                // land at x -61 and -60, z -59.
                var trans = Matrix.CreateTranslation(x - half, y, minTile.Y - half);
                var m = BasicModelObject.FBXToModelSpaceTransform * rot * trans;
                Buildable.ConstructionSiteCordon.Draw(ref drawParams, ref m, null);

                // The far-edge piece is turned 180 degrees and shifted one tile in both X and Z.
                // In the example above it lands at x -60 and -59, z -58, covering the same tiles
                // from the opposite corner.
                rot = Matrix.CreateRotationY((float)Math.PI);
                trans = Matrix.CreateTranslation(x - half + 1, y, maxTile.Y - half + 1);
                m = BasicModelObject.FBXToModelSpaceTransform * rot * trans;
                Buildable.ConstructionSiteCordon.Draw(ref drawParams, ref m, null);
            }

            for (int z = minTile.Y; z <= maxTile.Y; z++)
            {
                // Side pieces use quarter turns, and each +1 offset pairs with its rotation. The
                // left side starts at minTile.X, and the right side sits one tile past maxTile.X.
                var rot = Matrix.CreateRotationY((float)Math.PI / 2);
                var trans = Matrix.CreateTranslation(minTile.X - half, y, z - half + 1);
                var m = BasicModelObject.FBXToModelSpaceTransform * rot * trans;
                Buildable.ConstructionSiteCordon.Draw(ref drawParams, ref m, null);

                rot = Matrix.CreateRotationY((float)-Math.PI / 2);
                trans = Matrix.CreateTranslation(maxTile.X - half + 1, y, z - half);
                m = BasicModelObject.FBXToModelSpaceTransform * rot * trans;
                Buildable.ConstructionSiteCordon.Draw(ref drawParams, ref m, null);
            }

            // Draw the half built model
            if (ShowHalfBuiltModel())
            {
                var building = Buildable.FindByType(owner.GetGameObjectType());
                if (building.Model != null)
                {
                    building.Model.Draw(ref drawParams, ref world, null);

                    // Draw the decals -- typically these represent the bullet holes in the wall
                    var prop = owner as Prop;
                    // Decals are drawn only for Prop owners with at least one damage point. The
                    // blend state is switched for the decal pass and set back to Opaque
                    // afterwards, so later draws keep opaque blending.
                    if (prop != null && prop.DamagePoints.Count > 0)
                    {
                        drawParams.GraphicsDevice.BlendState = MyStateObjects.NonPremultipliedNoAlpha;

                        for (int i = 0; i < prop.DamagePoints.Count; i++)
                            building.Model.DrawDecal(ref drawParams, ref world, prop.DamagePoints[i].InvDecalTransform);

                        drawParams.GraphicsDevice.BlendState = BlendState.Opaque;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors Draw for the shadow pass with the same cordon placement but without decals. A
        /// change to piece placement in Draw needs the same change here, or shadows will not line
        /// up.
        /// </summary>
        public void DrawForShadowMap(TileObject owner, GraphicsDevice graphicsDevice, Camera camera,
            ref Matrix world)
        {
            var terrain = Terrain.Instance;
            float half = terrain.HalfSize;
            float y = world.Translation.Y;

            var minTile = owner.GetMinTile();
            var maxTile = owner.GetMaxTile();

            // Draw the construction site cordon markers around the building
            for (int x = minTile.X; x <= maxTile.X; x++)
            {
                var rot = Matrix.CreateRotationY(0);
                var trans = Matrix.CreateTranslation(x - half, y, minTile.Y - half);
                var m = BasicModelObject.FBXToModelSpaceTransform * rot * trans;
                Buildable.ConstructionSiteCordon.DrawModelForShadowMap(graphicsDevice, camera, ref m);

                rot = Matrix.CreateRotationY((float)Math.PI);
                trans = Matrix.CreateTranslation(x - half + 1, y, maxTile.Y - half + 1);
                m = BasicModelObject.FBXToModelSpaceTransform * rot * trans;
                Buildable.ConstructionSiteCordon.DrawModelForShadowMap(graphicsDevice, camera, ref m);
            }

            for (int z = minTile.Y; z <= maxTile.Y; z++)
            {
                var rot = Matrix.CreateRotationY((float)Math.PI / 2);
                var trans = Matrix.CreateTranslation(minTile.X - half, y, z - half + 1);
                var m = BasicModelObject.FBXToModelSpaceTransform * rot * trans;
                Buildable.ConstructionSiteCordon.DrawModelForShadowMap(graphicsDevice, camera, ref m);

                rot = Matrix.CreateRotationY((float)-Math.PI / 2);
                trans = Matrix.CreateTranslation(maxTile.X - half + 1, y, z - half);
                m = BasicModelObject.FBXToModelSpaceTransform * rot * trans;
                Buildable.ConstructionSiteCordon.DrawModelForShadowMap(graphicsDevice, camera, ref m);
            }

            // Draw the half built model
            if (ShowHalfBuiltModel())
            {
                var building = Buildable.FindByType(owner.GetGameObjectType());
                if (building.Model != null)
                    building.Model.DrawModelForShadowMap(graphicsDevice, camera, ref world);
            }
        }
    }
}
