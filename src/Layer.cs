/*
 * Unity layer numbers for ground, ground-only and bullet objects.
 */
using UnityEngine;

public class Layer
{
    public const int GROUND = 8;
    public const int GROUND_ONLY = 9;
    public const int BULLET = 10;
}
