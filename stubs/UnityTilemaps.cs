// Stand-in for Unity's tilemaps (UnityEngine.Grid and UnityEngine.Tilemaps). Not Unity's code:
// written from how the game calls it, with Unity's documented meaning.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Unity's GridLayout, with cell size 1.</summary>
    public class Grid : Component
    {
        public Vector3Int WorldToCell(Vector3 world)
        {
            var p = transform.position;
            // The grid's rotation and scale are ignored; Unity's WorldToCell converts through the
            // grid's full transform.
            return new Vector3Int((int)Math.Floor(world.x - p.x), (int)Math.Floor(world.y - p.y), 0);
        }
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject
    {
        public virtual void GetTileData(Vector3Int position, ITilemap tilemap, ref TileData tileData) { }
    }

    public class ITilemap { }

    public struct TileData
    {
        public Sprite sprite;
        public GameObject gameObject;
        public TileFlags flags;
        public Color color;
    }

    [Flags]
    public enum TileFlags { None = 0, LockColor = 1, LockTransform = 2, InstantiateGameObjectRuntimeOnly = 4, LockAll = 3 }

    public class Tilemap : Component
    {
        private Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        private Dictionary<Vector3Int, GameObject> instances = new Dictionary<Vector3Int, GameObject>();
        private static readonly ITilemap view = new ITilemap();

        public void SetTile(Vector3Int pos, TileBase tile)
        {
            if (instances.TryGetValue(pos, out var old)) {
                instances.Remove(pos);
                Destroy(old);
            }
            if (tile == null) {
                tiles.Remove(pos);
                return;
            }
            tiles[pos] = tile;
            if (gameObject.activeInHierarchy && awoken) MakeInstance(pos);
        }

        public TileBase GetTile(Vector3Int pos) => tiles.TryGetValue(pos, out var t) ? t : null;
        public bool HasTile(Vector3Int pos) => tiles.ContainsKey(pos);

        private void MakeInstance(Vector3Int pos)
        {
            var data = new TileData { color = Color.white };
            tiles[pos].GetTileData(pos, view, ref data);
            // Only the tile data's gameObject is used: its sprite, colour and flags change nothing
            // here, while Unity draws the sprite with that colour.
            if (data.gameObject == null) return;
            var grid = transform.parent?.gameObject.GetComponent<Grid>();
            var origin = grid != null ? grid.transform.position : transform.position;
            var centre = origin + new Vector3(pos.x + 0.5f, pos.y + 0.5f, 0);
            var instance = Instantiate(data.gameObject, centre, data.gameObject.transform.localRotation);
            instance.transform.parent = transform;
            instances[pos] = instance;
        }

        /// <summary>Makes the instances of the cells that have none: a copied tilemap, or one filled before it was live.</summary>
        private void Awake()
        {
            foreach (var pos in new List<Vector3Int>(tiles.Keys)) {
                if (!instances.TryGetValue(pos, out var i) || !i) MakeInstance(pos);
            }
        }

        internal override void Cloned(Component source, Dictionary<Object, Object> map)
        {
            var src = (Tilemap)source;
            tiles = new Dictionary<Vector3Int, TileBase>(src.tiles);
            instances = new Dictionary<Vector3Int, GameObject>();
            // The copied tree holds copies of the source's instances: drop them unawoken, Awake makes new ones.
            foreach (var i in src.instances.Values) {
                if (i != null && map.TryGetValue(i, out var copy)) {
                    ((GameObject)copy).SetActive(false);
                    Destroy(copy);
                }
            }
        }
    }
}
