using System;
using System.Collections.Generic;
using System.Text;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Root of everything that lives in a session: terrain, communities, characters, props,
	/// equipment, effects and quests. Init registers the object with the GameObjectManager, which
	/// gives it its Id, and Delete takes it out again. Saves refer to objects by that Id.
	/// </summary>
	public abstract class GameObject : IReflectable
	{
		/// <summary>
		/// Hash of each GameObjectType name, indexed by the type's value, so story data can name an
		/// object type by its hashed name: (GameObjectType)TypeNameHashes.IndexOf(hash).
		/// </summary>
		public static List<int> TypeNameHashes = StringUtil.GetEnumNameHashes<GameObjectType>();

		/// <summary>
		/// Session-wide id, given by the GameObjectManager when the object is first added and kept
		/// in saves. 0 means the object has never been added.
		/// </summary>
		public int Id;

		private static StringBuilder _displayNameBuilder = new StringBuilder(64);

		public virtual GameObjectType GetGameObjectType()
		{
			return GameObjectType.Invalid;
		}

		/// <summary>
		/// Called once the object's fields are set, both after spawning and after loading.
		/// </summary>
		public virtual void Init()
		{
			GameObjectManager.Instance.Add(this);
		}

		public virtual void Delete()
		{
			GameObjectManager.Instance.Remove(this);
		}

		/// <summary>
		/// The story's id for this object (a hash of its unique name), or 0 for anonymous objects.
		/// Objects that carry one override both accessors.
		/// </summary>
		public virtual int GetUniqueID()
		{
			return 0;
		}

		public virtual void SetUniqueID(int id)
		{
		}

		public virtual void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append(GetGameObjectType().ToString());
		}

		/// <summary>
		/// Builds the display name into a shared builder, so this must only be called from the main
		/// thread.
		/// </summary>
		public string GetDisplayNameString()
		{
			_displayNameBuilder.Length = 0;
			BuildDisplayName(_displayNameBuilder, false);
			return _displayNameBuilder.ToString();
		}

		public virtual void Reflect(Reflector reflector)
		{
			reflector.Add(ref Id);
		}
	}
}
