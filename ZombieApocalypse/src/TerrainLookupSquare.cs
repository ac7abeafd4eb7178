/*
 * Keeps a terrain square's tile objects in a list owned by the terrain's contents manager, storing
 * that list's index plus one so a zero field means no list. Adding creates the list on first use;
 * removing deletes it once empty and clears the field.
 */
using System.Collections.Generic;
namespace ZombieApocalypse
{
    public struct TerrainLookupSquare
    {        
        private int ContentsIndex;

        public int OwnerCommunityId;

        public void AddObject(TileObject obj)
        {
            var cManager = Terrain.Instance.TileContentsManager;
            if (ContentsIndex == 0)
            {
                // A manager index of 0 is stored as 1.
                ContentsIndex = cManager.CreateContents() + 1;
            }
            var contents = cManager.GetContents(ContentsIndex - 1);
            contents.Objects.Add(obj);
        }

        public void RemoveObject(TileObject obj)
        {
            var cManager = Terrain.Instance.TileContentsManager;
            var contents = cManager.GetContents(ContentsIndex - 1);
            contents.Objects.Remove(obj);
            if (contents.Objects.Count == 0)
            {
                cManager.DeleteContents(ContentsIndex - 1);
                ContentsIndex = 0;
            }
        }

        public List<TileObject> Objects
        {
            // Returns null, not an empty list, when the square holds nothing.
            get { return (ContentsIndex == 0) ? (null) : (Terrain.Instance.TileContentsManager.GetContents(ContentsIndex - 1).Objects); }
        }
    }
}
