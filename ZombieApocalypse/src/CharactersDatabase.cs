/*
 * Holds the reflected list of character records and looks one up by unique ID.
 */
namespace ZombieApocalypse
{
    using System.Collections.Generic;

    public class CharactersDatabase : IReflectable
    {
        public List<CharacterData> Characters = new List<CharacterData>();

        /// <summary>
        /// A linear scan that returns the first record whose ID is equal as a string. A null ID or
        /// no match gives null.
        /// </summary>
        public CharacterData FindCharacterData(string uniqueID)
        {
            if (uniqueID != null)
            {
                for (int i = 0; i < this.Characters.Count; i++)
                {
                    if (this.Characters[i].UniqueID == uniqueID)
                    {
                        return this.Characters[i];
                    }
                }
            }
            return null;
        }

        public void Reflect(Reflector reflector)
        {
            reflector.Add<CharacterData>(ref this.Characters);
        }
    }
}
