/*
 * Keeps every live maize plant in one list, steps them all on a fixed interval and deletes the
 * decayed ones. It also groups plants by community into rectangular patches, used to count and
 * locate a community's crops. Maize.Init calls Add and Maize.Delete calls Remove, so a deletion
 * during Update shrinks both AllMaize and the matching patch. Patch bounds are the plants' tile
 * range padded by PatchExtra. Adding a plant can grow a patch until it overlaps others of its
 * community, which are then merged into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreLib;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ZombieApocalypse
{
    /// <summary>
    /// Padded tile rectangle holding plants of one community; CommunityId 0 means no community.
    /// </summary>
    public class MaizePatch
    {
        public int CommunityId;
        public TerrainCoord MinTile;
        public TerrainCoord MaxTile;
        public List<Maize> MaizeInPatch = new List<Maize>();

        public Community GetCommunity()
        {
            if (CommunityId == 0)
            {
                return null;
            }
            else
            {
                return GameObjectManager.Instance.FindGameObjectByID(CommunityId) as Community;
            }
        }
    }

    public class MaizeManager : IReflectable
    {
        public List<Maize> AllMaize = new List<Maize>();
        public List<MaizePatch> Patches = new List<MaizePatch>();
        /// <summary>
        /// Step length that Maize uses to derive its per-step growth and drying amounts.
        /// </summary>
        public static TimeSpan TimeBetweenUpdates = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Padding around a patch's plants; one plant at (30,40) gives bounds from (20,30) to
        /// (40,50).
        /// </summary>
        static TerrainCoord PatchExtra = new TerrainCoord(10, 10);
        /// <summary>
        /// Game time of the last step, and the only state saved here; plants register again through
        /// Init when loaded.
        /// </summary>
        TimeSpan _lastUpdate;

        public MaizeManager()
        {
        }

        public void Reflect(Reflector reflector)
        {
            reflector.Add(ref _lastUpdate);
        }

        public void Add(Maize maize)
        {
            AllMaize.Add(maize);

            // A plant joins the first patch of its community whose bounds contain its tile.
            foreach (MaizePatch patch in Patches)
            {
                if (patch.CommunityId == maize.CommunityId &&
                    maize.Tile.IsWithinBounds(patch.MinTile, patch.MaxTile))
                {
                    // Add to patch. Patch may become invalid and need to be merged with other patches.

                    patch.MinTile = TerrainCoord.Min(patch.MinTile, maize.Tile - PatchExtra);
                    patch.MaxTile = TerrainCoord.Max(patch.MaxTile, maize.Tile + PatchExtra);

                    patch.MaizeInPatch.Add(maize);

                    // Growing can make this patch overlap others of the same community. Those are
                    // absorbed and removed, iterating backwards so removals don't shift entries
                    // not yet visited.
                    for (int i = Patches.Count - 1; i >= 0; --i)
                    {
                        MaizePatch patch2 = Patches[i];
                        if (patch != patch2 &&
                            patch2.CommunityId == maize.CommunityId &&
                            TerrainCoord.Overlaps(patch.MinTile, patch.MaxTile, patch2.MinTile, patch2.MaxTile))
                        {
                            patch.MinTile = TerrainCoord.Min(patch.MinTile, patch2.MinTile);
                            patch.MaxTile = TerrainCoord.Max(patch.MaxTile, patch2.MaxTile);
                            patch.MaizeInPatch.AddRange(patch2.MaizeInPatch);
                            Patches.Remove(patch2);
                        }
                    }

                    // Returning at once is required because Patches may have been changed inside
                    // the foreach, and continuing the enumeration would throw.
                    return;
                }
            }

            // Didn't find a patch. Create a new one.

            MaizePatch newPatch = new MaizePatch();
            // A new patch spans 10 tiles each way around its only plant.
            newPatch.CommunityId = maize.CommunityId;
            newPatch.MinTile = maize.Tile - PatchExtra;
            newPatch.MaxTile = maize.Tile + PatchExtra;
            newPatch.MaizeInPatch.Add(maize);
            Patches.Add(newPatch);
        }

        public void Remove(Maize maize)
        {
            AllMaize.Remove(maize);

            foreach (MaizePatch patch in Patches)
            {
                if (patch.MaizeInPatch.Contains(maize))
                {
                    // Remove from patch. 
                    patch.MaizeInPatch.Remove(maize);

                    // An empty patch is dropped. Otherwise its bounds are rebuilt from the
                    // remaining plants so the patch can shrink; plants at (5,5) and (8,12) give
                    // (-5,-5) to (18,22).
                    if (patch.MaizeInPatch.Count == 0)
                    {
                        // Patch is no longer required.
                        Patches.Remove(patch);
                    }
                    else
                    {
                        // Determine new bounds.
                        TerrainCoord min = patch.MaizeInPatch[0].Tile;
                        TerrainCoord max = patch.MaizeInPatch[0].Tile;

                        for (int i = 1; i < patch.MaizeInPatch.Count; ++i)
                        {
                            min = TerrainCoord.Min(min, patch.MaizeInPatch[i].Tile);
                            max = TerrainCoord.Max(max, patch.MaizeInPatch[i].Tile);
                        }

                        patch.MinTile = min - PatchExtra;
                        patch.MaxTile = max + PatchExtra;
                    }

                    // Return at once, since Patches may have been changed inside the foreach.
                    return;
                }
            }
        }

        /// <summary>
        /// Counts only the plants held in this community's patches.
        /// </summary>
        public int GetCommunityMaizeCount(int communityId)
        {
            int count = 0;

            foreach (MaizePatch patch in Patches)
            {
                if (patch.CommunityId == communityId)
                {
                    count += patch.MaizeInPatch.Count;
                }
            }

            return count;
        }

        public MaizePatch GetPatch(TerrainCoord tile, int communityId)
        {
            foreach (MaizePatch patch in Patches)
            {
                if (patch.CommunityId == communityId &&
                    tile.IsWithinBounds(patch.MinTile, patch.MaxTile))
                {
                    return patch;
                }
            }
            return null;
        }

        public MaizePatch GetNearestPatch(TerrainCoord tile, int communityId)
        {
            MaizePatch nearestPatch = null;
            float nearestDist = float.MaxValue;

            foreach (MaizePatch patch in Patches)
            {
                if (patch.CommunityId == communityId)
                {
                    // Distance is squared and measured to the rectangle's centre rather than its
                    // edge; the result is null when the community has no patch.
                    float dist = tile.GetDistSquared((patch.MaxTile + patch.MinTile) / 2);
                    if (dist < nearestDist)
                    {
                        nearestPatch = patch;
                        nearestDist = dist;
                    }
                }
            }

            return nearestPatch;
        }

        public void Update()
        {
            if (Session.Instance.Time - _lastUpdate > TimeBetweenUpdates)
            {
                // Advancing by one interval instead of jumping to the current time runs at most
                // one step per call, and later calls catch up after a stall.
                _lastUpdate += TimeBetweenUpdates;

                int i = 0;
                // Delete removes the plant from AllMaize through Remove, so the index only
                // advances when the plant survives.
                while (i < AllMaize.Count)
                {
                    Maize maize = AllMaize[i];
                    maize.Update();
                    if (maize.IsDecayed())
                    {
                        maize.Delete();
                    }
                    else
                    {
                        i++;
                    }
                }
            }
        }
    }
}
