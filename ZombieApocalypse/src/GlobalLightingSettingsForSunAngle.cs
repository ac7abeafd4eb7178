/*
 * Pairs a sun angle with the GlobalLightingSettings used at it. Copies of the struct share that
 * same class instance.
 */
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
    public struct GlobalLightingSettingsForSunAngle
    {
        public GlobalLightingSettingsForSunAngle(float sun_angle, GlobalLightingSettings lighting_settings)
        {
            this.SunAngle = sun_angle;
            this.LightingSettings = lighting_settings;
        }

        public float SunAngle;
        public GlobalLightingSettings LightingSettings;
    }
}
