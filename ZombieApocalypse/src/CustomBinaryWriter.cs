using System;
using System.IO;

namespace ZombieApocalypse
{
	/// <summary>
	/// The writing side of the Reflector: every Add stores the field's value. Bytes gather in
	/// _buffer (the first _index bytes are written so far) and go to the stream whenever the
	/// buffer is full and on Dispose.
	/// </summary>
	public class CustomBinaryWriter : Reflector, IDisposable
	{
		public byte[] _buffer;
		public int _index;

		private Stream _stream;

		public CustomBinaryWriter(Stream stream)
			: this(stream, 65536)
		{
		}

		protected CustomBinaryWriter(Stream stream, int capacity)
			: base(true)
		{
			this._stream = stream;
			this._buffer = new byte[capacity];
		}

		protected override void AddBytes(Span<byte> bytes)
		{
			if (this._index + bytes.Length > this._buffer.Length)
				this.MakeRoom(bytes.Length);

			bytes.CopyTo(new Span<byte>(this._buffer, this._index, bytes.Length));
			this._index += bytes.Length;
		}

		/// <summary>
		/// Makes room for count more bytes: the buffer is emptied into the stream, and grown if
		/// one piece is bigger than the whole buffer.
		/// </summary>
		protected virtual void MakeRoom(int count)
		{
			this._stream.Write(this._buffer, 0, this._index);
			this._index = 0;
			if (count > this._buffer.Length)
				this._buffer = new byte[count];
		}

		/// <summary>
		/// Writes out what is still buffered. The stream stays open: its owner closes it.
		/// </summary>
		public void Dispose()
		{
			if (this._stream != null)
			{
				this._stream.Write(this._buffer, 0, this._index);
				this._index = 0;
				this._stream.Flush();
				this._stream = null;
			}
		}
	}
}
