using System;
using System.Collections.Generic;
using CoreLib;

namespace ZombieApocalypse
{
	/// <summary>
	/// Keeps the list of buildings in the world and the tile objects that need a PropUpdate each
	/// frame (burning plants, wobbling signs, props marked for deletion). An object stays on the
	/// update list while its PropUpdate reports that it still needs updating.
	/// </summary>
	public class BuildingManager
	{
		public List<Prop> Buildings = new List<Prop>();

		List<TileObject> _objectsThatNeedUpdating = new List<TileObject>();
		List<TileObject> _updatingNow = new List<TileObject>();

		public void AddToObjectsThatNeedUpdating(TileObject obj)
		{
			if (!_objectsThatNeedUpdating.Contains(obj))
				_objectsThatNeedUpdating.Add(obj);
		}

		public void RemoveFromObjectsThatNeedUpdating(TileObject obj)
		{
			_objectsThatNeedUpdating.Remove(obj);
		}

		/// <summary>
		/// Objects marked for deletion are deleted here, at a safe point in the frame. The list is
		/// copied first because updates and deletions take objects off it.
		/// </summary>
		public void Update(TimeSpan dt)
		{
			_updatingNow.Clear();
			_updatingNow.AddRange(_objectsThatNeedUpdating);

			for (int i = 0; i < _updatingNow.Count; ++i)
			{
				TileObject obj = _updatingNow[i];
				if (!_objectsThatNeedUpdating.Contains(obj))
					continue;

				MultiTileObject multiTileObject = obj as MultiTileObject;
				if (multiTileObject != null && multiTileObject.PropWantDelete())
				{
					obj.Delete();
					_objectsThatNeedUpdating.Remove(obj);
					continue;
				}

				bool stillNeedUpdating = false;
				obj.PropUpdate(dt, ref stillNeedUpdating);
				if (!stillNeedUpdating)
					_objectsThatNeedUpdating.Remove(obj);
			}

			_updatingNow.Clear();
		}
	}
}
