/*
 * Implemented by types that expose a single Reflect call taking a Reflector.
 */
namespace ZombieApocalypse
{
    public interface IReflectable
    {
        void Reflect(Reflector reflector);
    }
}
