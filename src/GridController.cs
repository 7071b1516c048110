/*
 * Edits the foreground and overlays tilemaps under this grid using world positions. The public
 * methods offset a position by one cell in a compass direction, then add or remove the tile there.
 * Adding never replaces a foreground tile and clears the overlay. RemoveBlock returns true when a
 * tile is present but left in place, and false both for an empty cell and for a dug tile.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class GridController : MonoBehaviour
{
	private Grid grid;
	private Tilemap foreground;
	private Tilemap overlays;

	void Start()
	{
		grid = this.gameObject.GetComponent<Grid>();
		foreground = transform.Find("foreground").GetComponent<Tilemap>();
		overlays = transform.Find("overlays").GetComponent<Tilemap>();
	}

	private void AddBlock(Vector3 worldPos, TileBase tileBase)
	{
		Vector3Int cell = grid.WorldToCell(worldPos);
		if (foreground.HasTile(cell))
			return;

		foreground.SetTile(cell, tileBase);
		overlays.SetTile(cell, null);
		Debug.Log("Added block " + tileBase.name + " at " + cell);
	}

	private bool RemoveBlock(Vector3 worldPos)
	{
		Vector3Int cell = grid.WorldToCell(worldPos);
		if (!foreground.HasTile(cell))
			return false;
		else if(App.game.BlockCount == 3 && foreground.HasTile(cell))
        {
			return true;
		}
		else if(!((DiggerForegroundTile)foreground.GetTile(cell)).isDiggable)
        {
			return true;
        }
		App.telemetry.IncrementCounter("totalDigs");
		foreground.SetTile(cell, null);
		overlays.SetTile(cell, null);
		return false;
	}

	public void TryToCreateBlock(Vector3 position, BlockType blockType, Direction direction)
	{
		Vector3 target = Vector3.zero;
		TileBase block = App.prefabs.GhostBlock;
		switch (direction)
		{
			case Direction.E:
				target = Vector3.right;
				break;
			case Direction.W:
				target = Vector3.left;
				break;
			case Direction.S:
				target = Vector3.down;
				break;
			case Direction.N:
				target = Vector3.up;
				break;
		}
		// Only LevelCheckpoint changes the tile; every other type places GhostBlock.
		if (blockType == BlockType.LevelCheckpoint)
		{
			block = App.prefabs.LevelCheckpoint;
		}
		AddBlock(position + target, block);
	}

	public bool TryToRemoveBlock(Vector3 position, Direction direction)
	{
		Vector3 target = Vector3.zero;
		switch (direction)
		{
			case Direction.E:
				target = Vector3.right;
				break;
			case Direction.W:
				target = Vector3.left;
				break;
			case Direction.S:
				target = Vector3.down;
				break;
			case Direction.N:
				target = Vector3.up;
				break;
		}
		return RemoveBlock(position + target);
	}
}
