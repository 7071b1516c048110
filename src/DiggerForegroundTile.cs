/*
 * Tile asset that shows m_Sprite only in the editor; at play time it draws no sprite and places
 * m_Prefab in its cell at runtime only.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

[CreateAssetMenu]
public class DiggerForegroundTile : TileBase
{
    public Sprite m_Sprite;
    public GameObject m_Prefab;
    public bool isDiggable;

    public override void GetTileData(Vector3Int location, ITilemap tilemap, ref TileData tileData)
    {
        tileData.sprite = Application.isPlaying ? null : m_Sprite;
        tileData.gameObject = m_Prefab;
        tileData.flags = TileFlags.InstantiateGameObjectRuntimeOnly;
    }
}
