using System;
using UnityEngine;

/// <summary>
/// One step of a map: the tile's type and the time the player reaches it.
/// </summary>
[Serializable]
public class PlayerState
{
    public MapType mapType;
    public float atTime;
    public bool isJump;
    public bool isStar;
    public bool isSmall;
    public bool isCamera;
    public Vector3 point;
    public int index;

    public Vector3 GetVelocity()
    {
        return GetVelocity((int)mapType);
    }

    /// <summary>
    /// The heading after a tile of the given type: up, or 45 degrees to either side.
    /// </summary>
    public static Vector3 GetVelocity(int type)
    {
        float rotate = GetRotate((MapType)type) * Mathf.Deg2Rad;
        return new Vector3(-Mathf.Cos(rotate), Mathf.Sin(rotate), 0);
    }

    /// <summary>
    /// The angle a of the heading (-cos a, sin a), as PlayerController.MovementUpdate reads it.
    /// </summary>
    public float GetRotate()
    {
        return GetRotate(mapType);
    }

    static float GetRotate(MapType type)
    {
        switch (type)
        {
            case MapType.LEFTUP:
                return 45;
            case MapType.RIGHTUP:
                return 135;
            case MapType.LEFT:
                return 0;
            case MapType.RIGHT:
                return 180;
            case MapType.DOWN:
                return 270;
            default:
                return 90;
        }
    }
}
