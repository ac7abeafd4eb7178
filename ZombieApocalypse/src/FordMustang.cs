/*
 * Defines the wrecked Ford Mustang prop, a Vehicle with a fixed model, footprint, height and
 * inventory cap. Spawn creates one at a tile and orientation. GetCustomModelTransform places the
 * model for the current VehicleAngle and adds a small yaw derived from the tile's hash, so a car
 * on a given tile gets the same yaw on every spawn or reload.
 */
using Microsoft.Xna.Framework;
using System.Text;
using CoreLib;

namespace ZombieApocalypse
{
    public class FordMustang : Vehicle
    {
        /// <summary>
        /// Hashed string key that GameImpl.Translate turns into the display name.
        /// </summary>
        private static int PROP_WreckedCar = StringUtil.JenkinsHash("PROP_WreckedCar");

        public override GameObjectType GetGameObjectType()
        {
            return GameObjectType.FordMustang;
        }

        public override BasicModelWrapper Model
        {
            get { return Prop.FordMustangModel; }
        }

        /// <summary>
        /// Together with ExtentsMax, the footprint spans X from -2 to 2 and Z from -1 to 0, five
        /// tiles by two.
        /// </summary>
        public override TerrainCoord ExtentsMin
        {
            get { return new TerrainCoord(-2, -1); }
        }

        public override TerrainCoord ExtentsMax
        {
            get { return new TerrainCoord(2, 0); }
        }

        public override float Height
        {
            get { return 1.5f; }
        }

        public override float GetMaxInventoryWeight()
        {
            return 200;
        }

        public FordMustang()
        {
        }

        public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
        {
            sb.Append(GameImpl.Translate(PROP_WreckedCar));
        }

        public static FordMustang Spawn(TerrainCoord tile, OrientationType orientation)
        {
            FordMustang car = new FordMustang();
            // GetCustomModelTransform hashes Tile, so the tile assigned here also fixes the car's
            // yaw.
            car.Tile = tile;
            car.Orientation = orientation;
            car.Init();
            return car;
        }

        protected override Matrix GetCustomModelTransform()
        {
            // Getting the rotation to be consistent each time I spawn a game or reload has always been terrible,
            // so we're getting brutal and just going to use the tile id to seed the offset.
            float rotation = MathHelper.ToRadians((int)MathUtil.JenkinsHash((uint)Tile.GetHashCode()) % 15);
            switch (VehicleAngle)
            {
                case VehicleAngle.OnSide:
                    // Matrices apply left to right: roll 90 degrees about X, lift by 0.94 and
                    // shift -0.7 in Z, yaw about the vertical axis, then shift -0.5 in Z.
                    return Matrix.CreateRotationX(MathHelper.PiOver2)
                         * Matrix.CreateTranslation(0, 0.94f, -0.7f)
                         * Matrix.CreateRotationY(rotation)
                         * Matrix.CreateTranslation(0, 0, -0.5f);
                case VehicleAngle.Overturned:
                    return Matrix.CreateRotationX(MathHelper.Pi)
                         * Matrix.CreateTranslation(0, 1.4f, 0)
                         * Matrix.CreateRotationY(rotation)
                         * Matrix.CreateTranslation(0, 0, -0.5f);
            }

            // The upright case only yaws and shifts. The -0.5 Z shift equals the centre of the Z
            // extent from -1 to 0.
            return Matrix.CreateRotationY(rotation)
                 * Matrix.CreateTranslation(0, 0, -0.5f);
        }
    }
}
