using System.Collections.Generic;

namespace ZombieApocalypse
{
	/// <summary>
	/// Pool of TileContents shared by the terrain's lookup squares, which keep only an index into
	/// it. Freed entries are chained through TileContents.NextFreeIndex and handed out again
	/// before the pool grows.
	/// </summary>
	public class TileContentsManager
	{
		List<TileContents> _contents = new List<TileContents>();
		int _firstFreeIndex = -1;

		public int CreateContents()
		{
			if (this._firstFreeIndex != -1)
			{
				int index = this._firstFreeIndex;
				TileContents contents = this._contents[index];
				this._firstFreeIndex = contents.NextFreeIndex;
				contents.NextFreeIndex = -1;
				return index;
			}

			this._contents.Add(new TileContents());
			return this._contents.Count - 1;
		}

		public void DeleteContents(int index)
		{
			TileContents contents = this._contents[index];
			contents.Objects.Clear();
			contents.NextFreeIndex = this._firstFreeIndex;
			this._firstFreeIndex = index;
		}

		public TileContents GetContents(int index)
		{
			return this._contents[index];
		}
	}
}
