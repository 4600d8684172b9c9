/// <summary>
/// Path name constants for structures and characters.
/// </summary>
public class Paths
{
    public const string STRUCTURES = "Structures";
    public const string BABS = "Characters";
}
