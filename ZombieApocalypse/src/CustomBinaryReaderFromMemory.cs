namespace ZombieApocalypse
{
	/// <summary>
	/// Reads data that is already in memory, e.g. after it was decrypted.
	/// </summary>
	public class CustomBinaryReaderFromMemory : CustomBinaryReader
	{
		public CustomBinaryReaderFromMemory(byte[] buffer)
			: base(buffer)
		{
		}
	}
}
