/*
 * Defines the wrecked pickup truck prop, a Vehicle with a fixed model, a six-tile-long footprint,
 * height 2 and an inventory cap of 400. Spawn creates one at a tile and orientation.
 * GetCustomModelTransform poses the model for the current VehicleAngle with a tile-seeded yaw, so
 * a given tile gives the same yaw on each load.
 */
using Microsoft.Xna.Framework;
using System.Text;
using CoreLib;

namespace ZombieApocalypse
{
    public class PickupTruck : Vehicle
    {
        /// <summary>
        /// Hashed string key that GameImpl.Translate turns into the display name.
        /// </summary>
        private static int PROP_WreckedPickup = StringUtil.JenkinsHash("PROP_WreckedPickup");

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.PickupTruck;
        }

        public override BasicModelWrapper Model
        {
            get { return Prop.PickupTruckModel; }
        }

        /// <summary>
        /// Together with ExtentsMax, the footprint spans X from -2 to 3 and Z from -1 to 0, six
        /// tiles by two.
        /// </summary>
        public override TerrainCoord ExtentsMin
        {
            get { return new TerrainCoord(-2, -1); }
        }

        public override TerrainCoord ExtentsMax
        {
            get { return new TerrainCoord(3, 0); }
        }

        public override float Height
        {
            get { return 2; }
        }

        public override float GetMaxInventoryWeight()
        {
            return 400;
        }

        public PickupTruck()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_WreckedPickup));
        }

        public static PickupTruck Spawn(TerrainCoord tile, OrientationType orientation)
        {
            PickupTruck truck = new PickupTruck();
            // GetCustomModelTransform hashes Tile, so the tile assigned here also fixes the
            // truck's yaw.
            truck.Tile = tile;
            truck.Orientation = orientation;
            truck.Init();
            return truck;
        }

        protected override Matrix GetCustomModelTransform()
        {
            // Getting the rotation to be consistent each time I spawn a game or reload has always been terrible,
            // so we're getting brutal and just going to use the tile id to seed the offset.
            float rotation = MathHelper.ToRadians((int)MathUtil.JenkinsHash((uint)Tile.GetHashCode()) % 15);
            switch (VehicleAngle)
            {
                case VehicleAngle.OnSide:
                    // Rolls 113.7 degrees rather than 90, then lifts by 1.416 and shifts -0.878 in
                    // Z, before the yaw and the final shift are applied.
                    return Matrix.CreateRotationX(MathHelper.ToRadians(113.7f))
                         * Matrix.CreateTranslation(0, 1.416f, -0.878f)
                         * Matrix.CreateRotationY(rotation)
                         * Matrix.CreateTranslation(0.5f, 0, -0.5f);
                case VehicleAngle.Overturned:
                    // Flips the truck upside down and lifts it by 1.95, higher than the Mustang's
                    // 1.4, in line with the taller Height.
                    return Matrix.CreateRotationX(MathHelper.Pi)
                         * Matrix.CreateTranslation(0, 1.95f, 0)
                         * Matrix.CreateRotationY(rotation)
                         * Matrix.CreateTranslation(0.5f, 0, -0.5f);
            }

            // The final shift of 0.5 in X and -0.5 in Z equals the centre of the footprint, X from
            // -2 to 3 and Z from -1 to 0.
            return Matrix.CreateRotationY(rotation)
                 * Matrix.CreateTranslation(0.5f, 0, -0.5f);
        }
    }
}
