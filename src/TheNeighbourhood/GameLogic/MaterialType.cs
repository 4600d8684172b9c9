/*
 * Names the material kinds; None comes first, so it is the value a default MaterialType holds.
 */
namespace TheNeighbourhood.GameLogic
{
    public enum MaterialType { None, Wood, Cowpeople, Flowers, Furniture }
}
