/// <summary>
/// Numeric values travel in events, so reordering breaks compatibility between peers.
/// </summary>
public enum Direction
{
    N, Ne, E, Se, S, Sw, W, Nw
}

public enum BlockType
{
    Sand, Stone, Floor, LevelCheckpoint
}

public enum Axis
{
    Vertical, Horizontal, Jump, Dig, Throw, Do, Menu
}
