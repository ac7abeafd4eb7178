using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// Stages of loading a session that a field can be tied to. The value is the data version
	/// after which a field tied to that stage is stored (see Reflector.AddAfter): objects are all
	/// spawned and registered before any of them reads its fields, so in every stored version a
	/// field tied to SPAWNED_GAME_OBJECTS is simply read in its place.
	/// </summary>
	public enum ELoadPhase
	{
		SPAWNED_GAME_OBJECTS = 0,
	}

	/// <summary>
	/// Passes state to or from a file. One Reflect method serves both directions: each Add call
	/// names one field, a writer stores the field's value and a reader overwrites the field with
	/// the stored one, so the order of the Add calls is the file layout.
	///
	/// Values are stored as their raw little-endian bytes (bool and byte 1 byte, int and float 4,
	/// TimeSpan 8, vectors and matrices their floats, enums their underlying integer). A string is
	/// its UTF-8 byte count (-1 for null) and the bytes. A list or array is its count (-1 for
	/// null) and its items. Things that belong to other data are stored as a key to find them
	/// again: a GameObject as its Id (0 for null), a Speech or Quest as its hash, an animation as
	/// its name, a goal as its class name followed by its own fields.
	/// </summary>
	public abstract class Reflector
	{
		public bool IsSerialising;
		public bool IsDeserialising;

		/// <summary>
		/// The data version. A writer writes the current version; a reader keeps the current
		/// version until a stored one is read into this field (reflector.Add(ref reflector.Version)).
		/// </summary>
		public int Version = GameVersion.Current;

		protected Reflector(bool serialising)
		{
			this.IsSerialising = serialising;
			this.IsDeserialising = !serialising;
		}

		/// <summary>
		/// A writer stores these bytes; a reader fills them with the next stored bytes.
		/// </summary>
		protected abstract void AddBytes(Span<byte> bytes);

		/// <summary>
		/// Plain values (no references inside) pass as their memory image.
		/// </summary>
		private void AddRaw<T>(ref T v)
		{
			this.AddBytes(MemoryMarshal.CreateSpan(ref Unsafe.As<T, byte>(ref v), Unsafe.SizeOf<T>()));
		}

		#region Strings
		public void Add(ref string v)
		{
			int length = (v != null) ? Encoding.UTF8.GetByteCount(v) : -1;
			this.Add(ref length);
			if (length < 0)
			{
				v = null;
				return;
			}

			byte[] bytes = this.IsSerialising ? Encoding.UTF8.GetBytes(v) : new byte[length];
			this.AddBytes(bytes);
			if (this.IsDeserialising)
				v = Encoding.UTF8.GetString(bytes);
		}
		#endregion

		#region Things stored by key
		/// <summary>
		/// Stored as the speech's hash and found again in the loaded story.
		/// </summary>
		public void Add(ref Speech v)
		{
			int hash = (v != null) ? v.Hash : 0;
			this.Add(ref hash);
			if (this.IsDeserialising)
				v = (hash != 0) ? StoryManager.Story.SpeechesByHash.GetValueOrDefault(hash) : null;
		}

		/// <summary>
		/// Stored as the quest's hash and found again in the loaded story.
		/// </summary>
		public void Add(ref Quest v)
		{
			int hash = (v != null) ? v.Hash : 0;
			this.Add(ref hash);
			if (this.IsDeserialising)
				v = (hash != 0) ? StoryManager.Story.QuestsByDescriptionHash.GetValueOrDefault(hash) : null;
		}

		/// <summary>
		/// Stored as the animation's name and found again in the AnimationManager.
		/// </summary>
		public void Add(ref AnimationWrapper v)
		{
			string name = (v != null) ? v.Name : null;
			this.Add(ref name);
			if (this.IsDeserialising)
				v = (name != null) ? AnimationManager.Instance.GetByName(name) : null;
		}

		/// <summary>
		/// A goal is stored as its class name and then its own fields, so the reader can make a
		/// goal of the same class (through its parameterless constructor) and fill it.
		/// </summary>
		public void Add(ref Goal v, Character owner)
		{
			string typeName = (v != null) ? v.GetType().FullName : null;
			this.Add(ref typeName);
			if (this.IsDeserialising)
				v = (typeName != null) ? (Goal)Activator.CreateInstance(typeof(Reflector).Assembly.GetType(typeName, true), true) : null;

			if (v != null)
				v.Reflect(this, owner);
		}

		/// <summary>
		/// A goal's target is one of its owner's Targets, stored as the object it is about. On load
		/// it is the owner's Target for that object (loaded before the goals), so goals and owner
		/// share it again; one is made and added to the owner if the owner has none.
		/// </summary>
		public void Add(ref Target v, Character owner)
		{
			TileObject obj = (v != null) ? v.Object : null;
			this.AddGameObjectRef(ref obj);
			if (this.IsDeserialising)
			{
				Target target = null;
				if (obj != null && !owner.Targets.TryGetValue(obj, out target))
				{
					target = new Target(obj);
					owner.Targets.Add(obj, target);
				}
				v = target;
			}
		}

		/// <summary>
		/// Story event buckets are stored as their hashes; buckets the loaded story no longer has
		/// are left out.
		/// </summary>
		public void AddEventBucketList(ref List<EventBucket> v)
		{
			int count = this.AddListCount(ref v);

			for (int i = 0; i < count; ++i)
			{
				int hash = this.IsSerialising ? v[i].Hash : 0;
				this.Add(ref hash);
				EventBucket bucket;
				if (this.IsDeserialising && StoryManager.Story.EventBucketsByHash.TryGetValue(hash, out bucket))
					v.Add(bucket);
			}
		}

		/// <summary>
		/// A list of references to game objects, stored as their Ids. Objects that can't be found
		/// on load (deleted before the save) are left out.
		/// </summary>
		public void AddGameObjectRefList<T>(ref List<T> v) where T : GameObject
		{
			int count = this.AddListCount(ref v);

			for (int i = 0; i < count; ++i)
			{
				T obj = this.IsSerialising ? v[i] : null;
				this.AddGameObjectRef(ref obj);
				if (this.IsDeserialising && obj != null)
					v.Add(obj);
			}
		}

		/// <summary>
		/// A game object that another object refers to is stored as its Id. Loading creates and
		/// registers every object before any of them reads its fields, so the Id finds the loaded
		/// object; an Id that finds nothing (or an object of another type) gives null.
		/// </summary>
		private void AddGameObjectRef<T>(ref T v)
		{
			GameObject obj = (GameObject)(object)v;
			int id = (obj != null) ? obj.Id : 0;
			this.Add(ref id);
			if (this.IsDeserialising)
			{
				object found = (id != 0) ? GameObjectManager.Instance.FindGameObjectByID(id) : null;
				v = (found is T) ? (T)found : default(T);
			}
		}
		#endregion

		#region Generic fields, lists and reflectable objects
		/// <summary>
		/// Any field type: game objects by reference, IReflectable structs and classes through
		/// their own Reflect, keyed things as above, and plain values (bool, numbers, enums,
		/// TimeSpan, vectors, matrices, TerrainCoord: structs without references) as their bytes.
		/// </summary>
		public void Add<T>(ref T v)
		{
			if (typeof(GameObject).IsAssignableFrom(typeof(T)))
				this.AddGameObjectRef(ref v);
			else if (typeof(IReflectable).IsAssignableFrom(typeof(T)))
				this.AddReflectable(ref v);
			else if (typeof(T) == typeof(string))
				this.Add(ref Unsafe.As<T, string>(ref v));
			else if (typeof(T) == typeof(Speech))
				this.Add(ref Unsafe.As<T, Speech>(ref v));
			else if (typeof(T) == typeof(Quest))
				this.Add(ref Unsafe.As<T, Quest>(ref v));
			else if (typeof(T) == typeof(AnimationWrapper))
				this.Add(ref Unsafe.As<T, AnimationWrapper>(ref v));
			else if (!RuntimeHelpers.IsReferenceOrContainsReferences<T>())
				this.AddRaw(ref v);
			else
				throw new NotSupportedException("A Reflector can't store a " + typeof(T).FullName);
		}

		/// <summary>
		/// A struct is reflected in place. A class is stored with a flag saying whether it is
		/// there; when reading, a missing instance is made with its parameterless constructor.
		/// </summary>
		private void AddReflectable<T>(ref T v)
		{
			if (typeof(T).IsValueType)
			{
				IReflectable boxed = (IReflectable)v;
				boxed.Reflect(this);
				v = (T)boxed;
				return;
			}

			bool present = (v != null);
			this.Add(ref present);
			if (!present)
			{
				v = default(T);
				return;
			}

			if (v == null)
				v = (T)Activator.CreateInstance(typeof(T), true);
			((IReflectable)v).Reflect(this);
		}

		/// <summary>
		/// An object the caller owns and has already made: only its fields pass.
		/// </summary>
		public void Add<T>(T v) where T : IReflectable
		{
			v.Reflect(this);
		}

		public void Add<T>(ref List<T> v)
		{
			int count = this.AddListCount(ref v);
			for (int i = 0; i < count; ++i)
			{
				T item = this.IsSerialising ? v[i] : default(T);
				this.Add(ref item);
				if (this.IsDeserialising)
					v.Add(item);
			}
		}

		/// <summary>
		/// Passes a list's count (-1 for null). A reader makes the list null, or empty with room
		/// for count items, ready for the items that follow.
		/// </summary>
		private int AddListCount<T>(ref List<T> v)
		{
			int count = (v != null) ? v.Count : -1;
			this.Add(ref count);
			if (this.IsDeserialising)
			{
				if (count < 0)
					v = null;
				else if (v == null)
					v = new List<T>(count);
				else
					v.Clear();
			}
			return count;
		}

		public void AddIntList(ref List<int> v)
		{
			this.Add<int>(ref v);
		}

		public void AddFloatArray(ref float[] v)
		{
			int count = (v != null) ? v.Length : -1;
			this.Add(ref count);
			if (this.IsDeserialising)
			{
				if (count < 0)
				{
					v = null;
					return;
				}
				if (v == null || v.Length != count)
					v = new float[count];
			}
			this.AddBytes(MemoryMarshal.AsBytes(v.AsSpan()));
		}
		#endregion

		#region Version gating
		/// <summary>
		/// A field that files store only from a later version on: it is always written, and read
		/// only from data whose version is after the given one. Older data leaves the field as it
		/// is.
		/// </summary>
		public void AddAfter<T>(ref T v, int version)
		{
			if (this.IsSerialising || this.Version > version)
				this.Add(ref v);
		}

		public void AddAfter(ref int v, ELoadPhase phase)
		{
			this.AddAfter(ref v, (int)phase);
		}
		#endregion
	}
}
