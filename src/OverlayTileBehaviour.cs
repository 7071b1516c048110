/*
 * Empty component that only provides a type to attach.
 */
using UnityEngine;

public class OverlayTileBehaviour : MonoBehaviour
{
}
