/*
 * Contract for objects that can be reset to a given world position.
 */
using UnityEngine;
public interface IResettable
{
    void Reset(Vector3 where);
}
