using System;
using System.Text;
using CoreLib;
using Microsoft.Xna.Framework;

namespace ZombieApocalypse
{
	/// <summary>
	/// A named tile the story points at by unique id, for example a character's hang-out spot or
	/// where something is built.
	/// </summary>
	public class Marker : FixedSingleTileObject
	{
		protected int _uniqueID;

		public override GameObjectType GetGameObjectType()
		{
			return GameObjectType.Marker;
		}

		public override float GetHeight()
		{
			return 1f;
		}

		/// <summary>
		/// Markers can be picked only in the editor.
		/// </summary>
		public override bool IsTargetable()
		{
			return Session.Instance.Editor;
		}

		public override int GetUniqueID()
		{
			return _uniqueID;
		}

		public override void SetUniqueID(int id)
		{
			if (_uniqueID != 0)
				GameObjectManager.Instance.UnregisterUniqueID(_uniqueID, this);

			_uniqueID = id;

			if (_uniqueID != 0)
				GameObjectManager.Instance.RegisterUniqueID(_uniqueID, this);
		}

		public override void Init()
		{
			base.Init();

			if (_uniqueID != 0)
				GameObjectManager.Instance.RegisterUniqueID(_uniqueID, this);
		}

		public override void Delete()
		{
			if (_uniqueID != 0)
				GameObjectManager.Instance.UnregisterUniqueID(_uniqueID, this);

			base.Delete();
		}

		public override void Reflect(Reflector reflector)
		{
			base.Reflect(reflector);
			reflector.Add(ref _uniqueID);
		}

		public override void BuildDisplayName(StringBuilder sb, bool noStrangers)
		{
			sb.Append("Marker");
		}
	}
}
