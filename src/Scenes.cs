/*
 * Scene names for the in-game, menu and creation scenes.
 */
using UnityEngine;

public class Scenes
{
   public const string INGAME = "Main";
   public const string MENU = "Menu";
   public const string CREATION = "Creation";
}
