/*
 * Structure subtype adding an empty virtual Turn that subclasses may override.
 */
using SOLLETRO.Utils;

namespace TheNeighbourhood.GameModel
{
    public class NeutralStructure : Structure
    {
        public NeutralStructure() : base()
        {
            
        }

        public virtual void Turn()
        {
        }
    }
}
