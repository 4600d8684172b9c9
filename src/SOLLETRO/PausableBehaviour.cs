/*
 * Declares a GameBehaviour subclass that adds nothing to its base.
 */
namespace SOLLETRO
{
	public class PausableBehaviour : GameBehaviour
	{
	}
}
