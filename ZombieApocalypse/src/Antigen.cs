/*
 * Base for antigen syringes. The infection type is None unless a subclass overrides
 * GetInfectionType.
 */
namespace ZombieApocalypse
{
    public abstract class Antigen : Syringe
    {
        public virtual InfectionType GetInfectionType()
        {
            return InfectionType.None;
        }
    }
}
