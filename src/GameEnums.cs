/// <summary>
/// Enumerates block kinds and the logical input axes GdInput reads.
/// </summary>
public enum BlockType
{
    Sand, Stone, Floor, LevelCheckpoint
}

public enum Axis
{
    Vertical, Horizontal, Jump, Dig, Throw, Do, Menu
}
