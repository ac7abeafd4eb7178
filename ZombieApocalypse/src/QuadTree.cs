using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ZombieApocalypse
{
    /// <summary>
    /// A terrain representation that allows the renderer to cull objects that it's not
    /// doing much good to render with a scene traversal that is O(n log n) for n renderable items.
    /// 
    /// As of this writing, the quad tree is used to find visible tiles and prestored objects.
    /// </summary>
    public class QuadTreeLevel : IReflectable
    {
        /// <summary>
        /// Nodes per side; each level halves it, and each node covers TileSize terrain tiles per
        /// side.
        /// </summary>
        public int Size;    // in elements

        private int Level;  // just informational
        private int TileSize;   // in world space elements
        private QuadTreeNode[,] Nodes;
        private QuadTree _tree;

        //
        // expose the nodes as read-only
        // 
        public QuadTreeNode GetNode(int x, int y)
        {
            return Nodes[x, y];
        }

        public QuadTreeLevel(QuadTree tree, QuadTreeLevel prev_level)
        {
            _tree = tree;
            Size = prev_level.Size / 2;
            Level = prev_level.Level + 1;
            // One node here covers 2x2 nodes of the previous level, so the world span doubles.
            TileSize = prev_level.TileSize * 2;
        }

        public QuadTreeLevel(QuadTree tree, Terrain terrain)
        {
            _tree = tree;
            Size = terrain.Size;
            Level = 0;
            TileSize = 1;
        }

        public void Reflect(Reflector reflector)
        {
            // don't serialize the base levels, they're always built from terrain
            if (Level >= 3)
            {
                // allocate on load
                if (Nodes == null)
                    Nodes = new QuadTreeNode[Size,Size];

                for (int i = 0; i < Size; i++)
                {
                    for (int j = 0; j < Size; j++)
                    {
                        reflector.Add(ref Nodes[i,j].MinHeight);
                        reflector.Add(ref Nodes[i,j].MaxHeight);
                    }
                }
            }
        }

        /// <summary>
        /// Build this layers node value from the previous layer
        /// </summary>
        public void Build(QuadTreeLevel prev_level, TerrainCoord tl, TerrainCoord br)
        {
            if (Nodes == null)
                Nodes = new QuadTreeNode[this.Size, this.Size];

            // tl and br are inclusive; x*2 and x*2+1 are the child indices, so br must be below
            // Size.
            for (int x = tl.X; x <= br.X; x++)
            {
                int tlx = x * 2;
                for (int y = tl.Y; y <= br.Y; y++)
                {
                    int tly = y * 2;
                    Nodes[x,y].MinHeight = MathUtil.Min(prev_level.Nodes[tlx,tly].MinHeight,
                                                        prev_level.Nodes[tlx+1,tly].MinHeight,
                                                        prev_level.Nodes[tlx,tly+1].MinHeight,
                                                        prev_level.Nodes[tlx+1,tly+1].MinHeight);
                    Nodes[x,y].MaxHeight = MathUtil.Max(prev_level.Nodes[tlx,tly].MaxHeight,
                                                        prev_level.Nodes[tlx+1,tly].MaxHeight,
                                                        prev_level.Nodes[tlx,tly+1].MaxHeight,
                                                        prev_level.Nodes[tlx+1,tly+1].MaxHeight);

                }
            }
        }

        /// <summary>
        /// Build this layers node values from the terrain (warning slow)
        /// </summary>
        public void Build(Terrain terrain, TerrainCoord tl, TerrainCoord br)
        {
            if (Nodes == null)
                Nodes = new QuadTreeNode[this.Size, this.Size];

            for (int x = tl.X; x <= br.X; x++)
            {
                for (int y = tl.Y; y <= br.Y; y++)
                {
                    terrain.GetTileMinMaxHeightIncludingObjects(x, y, 
                        out Nodes[x, y].MinHeight,
                        out Nodes[x, y].MaxHeight);
                }
            }
        }

        public void BuildVisibleTileBlocksList(BoundingFrustum frustum, ref List<TerrainCoord> visibleTileBlocksList, 
            ref List<TileObject> visibleObjectsList, TerrainCoord tile)
        {
            Terrain terrain = _tree.Terrain;
            float half_size = terrain.HalfSize;

            // Checks the 2x2 children of the parent node passed in as tile, which already holds
            // this level's coordinates.
            for (int x = tile.X; x <= tile.X + 1; x++)
            {
                // A node's box spans TileSize tiles in X and Z and its min/max height in Y,
                // shifted by half_size to line up with the world-space terrain vertices.
                float data_x = TileSize * x;
                for (int y = tile.Y; y <= tile.Y + 1; y++)
                {
                    float data_y = TileSize * y;
                    BoundingBox box = new BoundingBox(new Vector3(data_x - half_size, Nodes[x, y].MinHeight, data_y - half_size),
                        new Vector3(data_x + TileSize - half_size, Nodes[x, y].MaxHeight, data_y + TileSize - half_size));

                    switch (frustum.Contains(box))
                    {
                        case ContainmentType.Contains:  // everything in this bounds is visible, so just add it all
                            // Lookup squares are 8 tiles wide, so a fully contained node adds
                            // (TileSize/8)^2 blocks; this needs a level of at least 3, or
                            // divisions is 0 and nothing is added.
                            int divisions = TileSize / 8;
                            int loopx = x * divisions;
                            int loopy = y * divisions;
                            for (int i = loopx; i < loopx + divisions; i++)
                            {
                                for (int j = loopy; j < loopy + divisions; j++)
                                {
                                    visibleTileBlocksList.Add(new TerrainCoord(i, j));
                                    // Objects in contained nodes are added without a frustum test
                                    // or a duplicate check; duplicates are removed afterwards in
                                    // QuadTree.BuildVisibleTileBlocksList.
                                    List<TileObject> objectList = terrain.GetObjectsInLookupSquareUsingLookupCoords(i, j);
                                    if (objectList != null)
                                    {
                                        for (int k = 0; k < objectList.Count; k++)
                                            visibleObjectsList.Add(objectList[k]);
                                    }
                                }
                            }
                            break;
                        case ContainmentType.Intersects:  // part of this bounds is visible, so split it up
                            // Level 3 nodes are 8 tiles wide, one lookup square each, so the
                            // descent stops here; each object is then tested against the frustum
                            // on its own.
                            if (Level == 3)
                            {
                                visibleTileBlocksList.Add(new TerrainCoord(x, y));
                                List<TileObject> objectList = terrain.GetObjectsInLookupSquareUsingLookupCoords(x, y);
                                if (objectList != null)
                                {
                                    foreach (TileObject obj in objectList)
                                    {
                                        // IndexOf is a linear scan, so it gets slow when many
                                        // objects are already listed.
                                        if (visibleObjectsList.IndexOf(obj) == -1)
                                        {
                                            if (frustum.Contains(obj.GetBoundingBox()) != ContainmentType.Disjoint)
                                            {
                                                visibleObjectsList.Add(obj);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                QuadTreeLevel childLevel = _tree.GetLevel(Level - 1);
                                childLevel.BuildVisibleTileBlocksList(frustum, ref visibleTileBlocksList, ref visibleObjectsList, new TerrainCoord(x * 2, y * 2));
                            }
                            break;
                        default:    // not visible
                            break;
                    }
                }
            }
        }
    }

    public class QuadTree : IReflectable
    {
        private QuadTreeLevel[] _levels;

        private Terrain _terrain;

        // expose terrain as read-only
        public Terrain Terrain { get { return _terrain; } }

        public QuadTree(Terrain terrain)
        {
            _terrain = terrain;

            // figure out # of levels we need based on size of terrain
            int levels = 0;
            // One level for each halving down to size 1; e.g. a size of 256 gives 9 levels, the
            // last being a single node.
            for (int size = terrain.Size; size >= 2; size /= 2)
                levels++;
            _levels = new QuadTreeLevel[levels];

            // build all the levels solely to allocate memory for them
            _levels[0] = new QuadTreeLevel(this, terrain);
            for (int i = 1; i < levels; i++)
                _levels[i] = new QuadTreeLevel(this, _levels[i - 1]);
        }

        public void Reflect(Reflector reflector)
        {
            for (int i = 0; i < _levels.Length; i++)
            {
                _levels[i].Reflect(reflector);
            }
        }

        public int NumLevels
        {
            get { return _levels.Length; }
        }

        public QuadTreeLevel GetLevel(int i)
        {
            return _levels[i];
        }

        /// <summary>
        /// Inform the quad tree that terrain information has changed. It will update mipmap levels
        /// up to terrain size maximum, only for the inclusive range of coordinates specified.
        /// </summary>
        public void OnHeightChanged(TerrainCoord tl, TerrainCoord br)
        {
            // always start from the terrain directly
            _levels[0].Build(_terrain, tl, br);

            // propagate changes up
            for (int i = 1; i < NumLevels; i++)
            {
                // Halving the inclusive bounds gives the parents that cover them; e.g. tiles 5..9
                // become nodes 2..4 and then 1..2.
                tl = tl / 2;
                br = br / 2;
                _levels[i].Build(_levels[i - 1], tl, br);
            }
        }

        // build entire quad tree from the terrain directly
        public void BuildAll()
        {
            _levels[0].Build(_terrain, new TerrainCoord(0,0), 
                new TerrainCoord(_levels[0].Size-1,_levels[0].Size-1));
            for (int i = 1; i < NumLevels; i++)
            {
                _levels[i].Build(_levels[i - 1], new TerrainCoord(0, 0), 
                    new TerrainCoord(_levels[i].Size-1, _levels[i].Size-1));
            }
        }

        public void BuildVisibleTileBlocksList(BoundingFrustum frustum, 
            ref List<TerrainCoord> visibleTileBlocksList,
            ref List<TileObject> visibleObjectsList)
        {
            visibleTileBlocksList.Clear();
            visibleObjectsList.Clear();
            // Starts at the single root node; the 2x2 loop reads one index past it, so the root
            // level must have room for (1,1).
            _levels[NumLevels - 1].BuildVisibleTileBlocksList(frustum, ref visibleTileBlocksList, ref visibleObjectsList, new TerrainCoord(0, 0));
            // objects aren't actually added to exactly one lookup-square, so we need to purge
            // the duplicates
            TileObjectsSorter.RemoveDuplicates(visibleObjectsList);
        }
    }
}
