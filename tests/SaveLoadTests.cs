using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Xunit;

namespace ZombieApocalypse.Tests
{
	/// <summary>
	/// In the "GameObjectManager" collection because the tests set GameObjectManager.Instance.
	/// </summary>
	[Collection("GameObjectManager")]
	public class SaveLoadTests
	{
		private class Thing : GameObject
		{
		}

		private struct Point : IReflectable
		{
			public int X;
			public Vector3 Pos;

			public void Reflect(Reflector reflector)
			{
				reflector.Add(ref X);
				reflector.Add(ref Pos);
			}
		}

		/// <summary>
		/// A record laid out like the game's own: the version first, a field stored only from
		/// version 231 on, and a reference to another object.
		/// </summary>
		private class Record : IReflectable
		{
			public bool OldLayout;
			public int Count;
			/// <summary>
			/// -1 marks "never read", so a skipped field is visible.
			/// </summary>
			public float Late = -1f;
			public string Name;
			public string Missing;
			public TimeSpan Time;
			public Matrix World;
			public GameObjectType Type;
			public List<Point> Points = new List<Point>();
			public Thing Other;

			public void Reflect(Reflector reflector)
			{
				// The version is stored first so the reader knows the layout before any AddAfter
				// field.
				reflector.Add(ref reflector.Version);
				reflector.Add(ref Count);
				// OldLayout writes as data from before 231 did, with Late left out entirely.
				if (!OldLayout)
					reflector.AddAfter(ref Late, 231);
				reflector.Add(ref Name);
				reflector.Add(ref Missing);
				reflector.Add(ref Time);
				reflector.Add(ref World);
				reflector.Add(ref Type);
				reflector.Add<Point>(ref Points);
				reflector.Add<Thing>(ref Other);
			}
		}

		private static Record MakeRecord(Thing other)
		{
			Record record = new Record();
			record.Count = 42;
			record.Late = 2.5f;
			record.Name = "Ünïcode name";
			record.Time = TimeSpan.FromSeconds(90.25);
			record.World = Matrix.CreateRotationY(1f) * Matrix.CreateTranslation(1f, 2f, 3f);
			record.Type = GameObjectType.Character;
			record.Points.Add(new Point { X = 7, Pos = new Vector3(1f, 2f, 3f) });
			record.Points.Add(new Point { X = -3, Pos = Vector3.UnitZ });
			record.Other = other;
			return record;
		}

		private static byte[] Write(Record record, int version)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (CustomBinaryWriter writer = new CustomBinaryWriter(stream))
				{
					writer.Version = version;
					record.Reflect(writer);
				}
				return stream.ToArray();
			}
		}

		private static Record Read(byte[] data)
		{
			Record record = new Record();
			using (CustomBinaryReader reader = new CustomBinaryReader(new MemoryStream(data)))
			{
				record.Reflect(reader);
				// Reading to exactly the last byte shows that writer and reader agree on the
				// layout.
				Assert.Equal(data.Length, reader.Progress);
				Assert.Equal(data.Length, reader.TotalSize);
			}
			return record;
		}

		[Fact]
		public void WrittenRecordReadsBackTheSame()
		{
			// Other must be registered by Init so the reference can be resolved by Id on load.
			new GameObjectManager();
			Thing other = new Thing();
			other.Init();

			Record read = Read(Write(MakeRecord(other), GameVersion.Current));

			Assert.Equal(42, read.Count);
			Assert.Equal(2.5f, read.Late);
			Assert.Equal("Ünïcode name", read.Name);
			Assert.Null(read.Missing);
			Assert.Equal(TimeSpan.FromSeconds(90.25), read.Time);
			Assert.Equal(MakeRecord(other).World, read.World);
			Assert.Equal(GameObjectType.Character, read.Type);
			Assert.Equal(2, read.Points.Count);
			Assert.Equal(7, read.Points[0].X);
			Assert.Equal(Vector3.UnitZ, read.Points[1].Pos);
			Assert.Same(other, read.Other);
		}

		[Fact]
		public void FieldAddedInALaterVersionIsSkippedInOlderData()
		{
			new GameObjectManager();
			Record old = MakeRecord(null);
			old.OldLayout = true;

			// 230 is below 231, so AddAfter skips Late and it stays -1.
			Record read = Read(Write(old, 230));

			Assert.Equal(-1f, read.Late);
			Assert.Equal("Ünïcode name", read.Name);
			Assert.Equal(2, read.Points.Count);
			Assert.Null(read.Other);
		}

		[Fact]
		public void MemoryWriterGrowsAndMemoryReaderReadsItsBytes()
		{
			new GameObjectManager();
			Record record = MakeRecord(null);
			for (int i = 0; i < 100; ++i)
				record.Points.Add(new Point { X = i });

			// Sixteen bytes is far too small for the record, so the buffer has to grow.
			CustomBinaryWriterToMemory writer = new CustomBinaryWriterToMemory(16);
			record.Reflect(writer);
			// _index counts the bytes written. The buffer behind it may be larger.
			byte[] data = new byte[writer._index];
			Array.Copy(writer._buffer, data, writer._index);

			Record read = new Record();
			read.Reflect(new CustomBinaryReaderFromMemory(data));

			// The two points from MakeRecord plus the 100 added give 102, and the last one has X =
			// 99.
			Assert.Equal(102, read.Points.Count);
			Assert.Equal(99, read.Points[101].X);
		}

		[Fact]
		public void ReadingPastTheEndFails()
		{
			CustomBinaryReader reader = new CustomBinaryReaderFromMemory(new byte[2]);
			int v;
			// Two bytes cannot hold an int.
			Assert.Throws<EndOfStreamException>(() => reader.Read(out v));
		}
	}
}
