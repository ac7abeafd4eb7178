/*
 * Stores one character's unique ID and appearance, reflected in that order, so reading and writing
 * must both keep that order.
 */
namespace ZombieApocalypse
{
    using System.Runtime.CompilerServices;

    public class CharacterData : IReflectable
    {
        public string UniqueID;
        public CharacterAppearance Appearance = new CharacterAppearance();

        public void Reflect(Reflector reflector)
        {
            reflector.Add(ref this.UniqueID);
            reflector.Add<CharacterAppearance>(this.Appearance);
        }
    }
}
