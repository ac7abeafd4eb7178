using System;

namespace ZombieApocalypse
{
	/// <summary>
	/// Writes into memory only: the data is the first _index bytes of _buffer, which grows as
	/// needed. Used where the bytes are encrypted before they are stored (awardments) or stored
	/// later on another thread (autosaves).
	/// </summary>
	public class CustomBinaryWriterToMemory : CustomBinaryWriter
	{
		public CustomBinaryWriterToMemory(int capacity)
			: base(null, capacity)
		{
		}

		protected override void MakeRoom(int count)
		{
			Array.Resize(ref this._buffer, Math.Max(this._buffer.Length * 2, this._index + count));
		}
	}
}
