/*
 * Holds the eight-way Direction enum and vector helpers. Rotate turns a vector counterclockwise by
 * the given degrees. GetDigDirection turns it by 45 degrees and picks N, E, S or W by quadrant, so
 * (1, 0) becomes (0.71, 0.71) and gives E.
 */
using UnityEngine;

public enum Direction
{
    N,
    Ne,
    E,
    Se,
    S,
    Sw,
    W,
    Nw,
    None
}

public static class Utils
{
    public static Direction GetDigDirection(Vector2 dir)
    {
        dir = Rotate(dir, 45);

        if (dir.y > 0) {
            if (dir.x > 0) {
                return Direction.E;
            }

            return Direction.N;
        }
        else {
            if (dir.x > 0) {
                return Direction.S;
            }

            return Direction.W;
        }
    }

    public static Vector2 Rotate(Vector2 v, float degrees)
    {
        float sin = Mathf.Sin(degrees * Mathf.Deg2Rad);
        float cos = Mathf.Cos(degrees * Mathf.Deg2Rad);

        float tx = v.x;
        float ty = v.y;
        v.x = (cos * tx) - (sin * ty);
        v.y = (sin * tx) + (cos * ty);
        return v;
    }
}
