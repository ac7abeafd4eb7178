/*
 * Fence segment and post models numbered 0 to 6; Count equals 7.
 */
namespace ZombieApocalypse
{
    public enum FenceModelType
    {
        Fence_NS,
        FencePost,
        FencePost_N,
        FencePost_NE,
        FencePost_NES,
        FencePost_NESW,
        FencePost_NS,

        Count
    }
}
