/*
 * Base for wrecked vehicle props. It adds a reflected VehicleAngle that steps between Upright and
 * Overturned, and rebuilds the world transform and bounds after each step.
 */
using System;
using System.Text;
using CoreLib;

namespace ZombieApocalypse
{
    public abstract class Vehicle : Prop
    {
        public VehicleAngle VehicleAngle;

        /// <summary>
        /// Indexed by the enum's integer value in BuildVehicleAngleString.
        /// </summary>
        public static string[] VehicleAngleNames = StringUtil.GetEnumNames<VehicleAngle>();

        public void IncrementVehicleAngle()
        {
            // Clamped at Overturned, so a step past the end leaves the angle unchanged. The
            // transform is rebuilt so that the new pose shows.
            VehicleAngle = (VehicleAngle)Math.Min((int)VehicleAngle + 1, (int)ZombieApocalypse.VehicleAngle.Overturned);
            UpdateWorldTransformAndBounds();
        }

        public void DecrementVehicleAngle()
        {
            // Clamped at Upright in the same way.
            VehicleAngle = (VehicleAngle)Math.Max((int)VehicleAngle - 1, (int)ZombieApocalypse.VehicleAngle.Upright);
            UpdateWorldTransformAndBounds();
        }

        public void BuildVehicleAngleString(ref StringBuilder value)
        {
            value.Append(VehicleAngleNames[(int)VehicleAngle]);
        }

        public override void Reflect(Reflector reflector)
        {
            base.Reflect(reflector);
            reflector.Add(ref VehicleAngle);
        }
    }
}
