namespace ZombieApocalypse
{
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Groups the four light colours that make up one lighting state. The fields are public and the
    /// type is a class, so edits reach every holder of the same instance.
    /// </summary>
    public class GlobalLightingSettings
    {
        public GlobalLightingSettings(Color ambient, Color diffuse, Color fill, Color back)
        {
            this.Ambient = ambient;
            this.Diffuse = diffuse;
            this.Fill = fill;
            this.Back = back;
        }

        /// <summary>
        /// The ambient light color. This will have different intensities depending on the ToD.
        /// </summary>
        public Color Ambient;

        /// <summary>
        /// Color of light that will adjust intensity according to the direction of the sun.
        /// </summary>
        public Color Diffuse;
        public Color Fill;
        public Color Back;
    }
}
