using System;
using System.IO;

namespace ZombieApocalypse
{
	/// <summary>
	/// The reading side of the Reflector: every Add overwrites the field with the next stored
	/// value. The whole stream is read into memory when the reader is made, so Progress (bytes
	/// used so far) against TotalSize can drive a loading bar from another thread.
	/// </summary>
	public class CustomBinaryReader : Reflector, IDisposable
	{
		protected byte[] _buffer;
		protected int _index;

		private int _totalSize;

		public CustomBinaryReader(Stream stream)
			: this(CustomBinaryReader.ReadAll(stream))
		{
		}

		protected CustomBinaryReader(byte[] buffer)
			: base(false)
		{
			this._buffer = buffer;
			this._totalSize = buffer.Length;
		}

		private static byte[] ReadAll(Stream stream)
		{
			using (MemoryStream memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}

		/// <summary>
		/// Bytes read so far.
		/// </summary>
		public int Progress
		{
			get { return this._index; }
		}

		/// <summary>
		/// Size of the data in bytes.
		/// </summary>
		public int TotalSize
		{
			get { return this._totalSize; }
		}

		/// <summary>
		/// Reads one int outside any Reflect method, e.g. a file's version header.
		/// </summary>
		public void Read(out int v)
		{
			v = 0;
			this.Add(ref v);
		}

		protected override void AddBytes(Span<byte> bytes)
		{
			if (bytes.Length > this._totalSize - this._index)
				throw new EndOfStreamException("Unexpected end of data at byte " + this._index + " of " + this._totalSize);

			new ReadOnlySpan<byte>(this._buffer, this._index, bytes.Length).CopyTo(bytes);
			this._index += bytes.Length;
		}

		/// <summary>
		/// Lets go of the data. Progress still reports how far reading got.
		/// </summary>
		public void Dispose()
		{
			this._buffer = null;
		}
	}
}
