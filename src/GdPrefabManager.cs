/*
 * Holds inspector-assigned prefabs and tiles in one component so other code can instantiate them,
 * as GdSfx does with enemyDeathEffect through App.prefabs.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class GdPrefabManager : MonoBehaviour
{
    public GameObject hopper;
    public GameObject characterSelector;

    public GameObject ghostCharacter, ball, shovelProjectile;
    public GameObject diggerCharacter;

    public GameObject lavaPlane;
    /// <summary>
    /// Header attributes only group the fields in the inspector.
    /// </summary>
    [Header("Effects")]
    public GameObject digEffect;
    public GameObject diggerDrownEffect;
    public GameObject enemyDeathEffect;
    public GameObject collectEffect;
    public GameObject hopperPop;
    public GameObject slashEffect;
    public GameObject tiltEffect;
    public GameObject endGameEffect;

    [Header("Blocks")]
    public TileBase LevelCheckpoint;
    public TileBase GhostBlock;
}
