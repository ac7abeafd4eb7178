// Stands in for the XNA content pipeline and the missing music: each song is half a minute of
// silence, written as MonoGame DesktopGL's Song .xnb (the .ogg file name and duration) plus the
// Ogg Vorbis file beside it, which this file encodes itself: a mono stream whose setup declares
// one trivial codebook, floor 1, residue 0, mapping and mode, and whose audio packets mark every
// channel unused (the spec's way to say "silence").
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentBuilder
{
	public static class Songs
	{
		private const int SampleRate = 22050;
		private const int BlockExponent = 11;
		private const int SamplesPerPacket = (1 << BlockExponent) / 2;
		private const int AudioPackets = 1 + 30 * SampleRate / SamplesPerPacket;

		/// <summary>Audio packets per Ogg page (one lacing value each, at most 255).</summary>
		private const int PacketsPerPage = 250;

		/// <summary>Samples decoded: every audio packet but the first yields half a block.</summary>
		private const long TotalSamples = (long)(AudioPackets - 1) * SamplesPerPacket;

		public static void Write(string musicDir, string songName)
		{
			Directory.CreateDirectory(musicDir);
			string oggName = songName + ".ogg";
			File.WriteAllBytes(Path.Combine(musicDir, oggName), WriteSilentOgg());

			// Song: the file name relative to the .xnb, then the duration (ms) through ReadObject<int>.
			var x = new XnbWriter();
			x.BeginObject(XnbWriter.Content + "SongReader");
			x.W.Write(oggName);
			x.WriteObject((int)(TotalSamples * 1000 / SampleRate), typeof(int));
			File.WriteAllBytes(Path.Combine(musicDir, songName + ".xnb"), x.ToArray());
		}

		public static byte[] WriteSilentOgg()
		{
			var ogg = new MemoryStream();
			int sequence = 0;
			const int serial = 0x5A11E7;
			WritePage(ogg, 0x02, 0, serial, sequence++, new List<byte[]> { IdentificationHeader() });
			WritePage(ogg, 0x00, 0, serial, sequence++, new List<byte[]> { CommentHeader(), SetupHeader() });
			for (int first = 0; first < AudioPackets; first += PacketsPerPage)
			{
				int count = Math.Min(PacketsPerPage, AudioPackets - first);
				var audio = new List<byte[]>();
				for (int i = 0; i < count; ++i)
				{
					// Bit 0: audio packet; mode number takes no bits (one mode); bit 1: floor unused.
					audio.Add(new byte[] { 0 });
				}
				// The granule position is the number of samples decoded by the page's last packet.
				long granule = (long)(first + count - 1) * SamplesPerPacket;
				bool last = first + count >= AudioPackets;
				WritePage(ogg, (byte)(last ? 0x04 : 0x00), granule, serial, sequence++, audio);
			}
			return ogg.ToArray();
		}

		private static byte[] IdentificationHeader()
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write((byte)1);
			w.Write(Encoding.ASCII.GetBytes("vorbis"));
			w.Write(0u);
			w.Write((byte)1);
			w.Write((uint)SampleRate);
			w.Write(0);
			w.Write(0);
			w.Write(0);
			w.Write((byte)(BlockExponent | (BlockExponent << 4)));
			w.Write((byte)1);
			w.Flush();
			return ms.ToArray();
		}

		private static byte[] CommentHeader()
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			byte[] vendor = Encoding.ASCII.GetBytes("placeholder silence");
			w.Write((byte)3);
			w.Write(Encoding.ASCII.GetBytes("vorbis"));
			w.Write((uint)vendor.Length);
			w.Write(vendor);
			w.Write(0u);
			w.Write((byte)1);
			w.Flush();
			return ms.ToArray();
		}

		private static byte[] SetupHeader()
		{
			var bits = new BitWriter();
			foreach (byte b in new byte[] { 5 }) bits.Write(b, 8);
			foreach (byte b in Encoding.ASCII.GetBytes("vorbis")) bits.Write(b, 8);
			// Codebooks: one, 1 dimension, 2 entries of length 1, no lookup.
			bits.Write(0, 8);
			bits.Write(0x564342, 24);
			bits.Write(1, 16);
			bits.Write(2, 24);
			bits.Write(0, 1);
			bits.Write(0, 1);
			bits.Write(0, 5);
			bits.Write(0, 5);
			bits.Write(0, 4);
			// Time domain transforms: one placeholder.
			bits.Write(0, 6);
			bits.Write(0, 16);
			// Floors: one floor 1 with no partitions, multiplier 1, 8 range bits.
			bits.Write(0, 6);
			bits.Write(1, 16);
			bits.Write(0, 5);
			bits.Write(0, 2);
			bits.Write(8, 4);
			// Residues: one residue 0 covering nothing, one classification, classbook 0, no books.
			bits.Write(0, 6);
			bits.Write(0, 16);
			bits.Write(0, 24);
			bits.Write(0, 24);
			bits.Write(0, 24);
			bits.Write(0, 6);
			bits.Write(0, 8);
			bits.Write(0, 3);
			bits.Write(0, 1);
			// Mappings: one mapping 0, one submap, no coupling; submap uses floor 0 and residue 0.
			bits.Write(0, 6);
			bits.Write(0, 16);
			bits.Write(0, 1);
			bits.Write(0, 1);
			bits.Write(0, 2);
			bits.Write(0, 8);
			bits.Write(0, 8);
			bits.Write(0, 8);
			// Modes: one short-block mode using mapping 0.
			bits.Write(0, 6);
			bits.Write(0, 1);
			bits.Write(0, 16);
			bits.Write(0, 16);
			bits.Write(0, 8);
			// Framing bit.
			bits.Write(1, 1);
			return bits.ToArray();
		}

		/// <summary>An Ogg page: capture pattern, version, flags, granule, serial, sequence, CRC, lacing, data.</summary>
		private static void WritePage(Stream output, byte flags, long granule, int serial, int sequence, List<byte[]> packets)
		{
			var lacing = new List<byte>();
			var data = new MemoryStream();
			foreach (byte[] p in packets)
			{
				int left = p.Length;
				while (left >= 255)
				{
					lacing.Add(255);
					left -= 255;
				}
				lacing.Add((byte)left);
				data.Write(p, 0, p.Length);
			}
			if (lacing.Count > 255)
			{
				throw new InvalidOperationException("Too many segments for one Ogg page");
			}
			var page = new MemoryStream();
			var w = new BinaryWriter(page);
			w.Write(Encoding.ASCII.GetBytes("OggS"));
			w.Write((byte)0);
			w.Write(flags);
			w.Write(granule);
			w.Write(serial);
			w.Write(sequence);
			w.Write(0);
			w.Write((byte)lacing.Count);
			w.Write(lacing.ToArray());
			w.Write(data.ToArray());
			w.Flush();
			byte[] bytes = page.ToArray();
			uint crc = Crc(bytes);
			BitConverter.GetBytes(crc).CopyTo(bytes, 22);
			output.Write(bytes, 0, bytes.Length);
		}

		/// <summary>Ogg's CRC-32: polynomial 0x04C11DB7, initial 0, no reflection.</summary>
		private static uint Crc(byte[] data)
		{
			uint crc = 0;
			foreach (byte b in data)
			{
				crc ^= (uint)b << 24;
				for (int i = 0; i < 8; ++i)
				{
					crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
				}
			}
			return crc;
		}

		/// <summary>Vorbis bit packing: values go in least significant bit first.</summary>
		private class BitWriter
		{
			private readonly List<byte> _bytes = new List<byte>();
			private int _bit;

			public void Write(long value, int count)
			{
				for (int i = 0; i < count; ++i)
				{
					if (this._bit == 0)
					{
						this._bytes.Add(0);
					}
					if (((value >> i) & 1) != 0)
					{
						this._bytes[this._bytes.Count - 1] |= (byte)(1 << this._bit);
					}
					this._bit = (this._bit + 1) & 7;
				}
			}

			public byte[] ToArray()
			{
				return this._bytes.ToArray();
			}
		}
	}
}
