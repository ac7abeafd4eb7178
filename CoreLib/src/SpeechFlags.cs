/*
 * Flags are distinct powers of two, 1 to 512, combinable by bitwise OR.
 */
namespace CoreLib
{
	public enum SpeechFlags
	{
		MustFinish = 1,
		CanTalkOutOfRange = 2,
		Run = 4,
		Shakedown = 8,
		Introduction = 16,
		Once = 32,
		ShowBrainScan = 64,
		SuccessfulResponse = 128,
		ForceFailResponse = 256,
		VisibleEvenIfDisabled = 512
	}
}
