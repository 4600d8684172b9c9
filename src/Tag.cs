/*
 * Unity tag names as constants. Each value must exactly match a tag defined in the project,
 * including spaces and case, or tag comparisons will fail.
 */
using UnityEngine;

public class Tag
{
    public const string BOUNDARY = "Boundary";
    public const string BULLET = "Bullet";
    public const string TEAM_SPAWN_POINT = "Team spawn";
    public const string NEUTRAL_SPAWN_POINT = "Neutral spawn";
    public const string TEAM_ZONE = "Team zone";
    public const string SELECTOR = "Selector";
    public const string GROUND_ONLY = "Ground Only";
    public const string GROUND = "Ground";
    public const string TRAMPOLINE = "Trampoline";
    public const string DETONATOR = "Detonator";
    public const string DYNAMIC = "Dynamic";
}
