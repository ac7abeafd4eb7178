/*
 * Transfer outcome; CanTransfer is 0 and the default, and every other member is a refusal reason.
 */
namespace ZombieApocalypse
{
    public enum CantTransferReason
    {
        CanTransfer,
        NotOnCorrectPage,
        SourceTooHeavyWithoutMe,
        WantToKeepMe,
        NotUsableYet,
        TooHeavy,
        QuantityTooSmallToTrade,
        CantAfford,
        CantTransferToAmbientCharacter,
    }
}
