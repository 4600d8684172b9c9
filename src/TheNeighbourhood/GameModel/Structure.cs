/*
 * Abstract base for structures that holds a name and a list of materials as change-notifying
 * properties. Subclasses may write the protected fields directly, which skips the notification.
 */
using SOLLETRO.Model;
using System.Collections.Generic;

namespace TheNeighbourhood.GameModel
{
	public abstract class Structure : AbstractModel
    {
        #region Protexted fields
        protected string _name;
        /// <summary>
        /// Null until assigned, because the constructor creates no list.
        /// </summary>
        protected IList<StructureMaterial> _materials;
        #endregion

        #region Constructors
        protected Structure()
        {
        }
        #endregion

        #region Public properties
        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value, () => Name); }
        }
        public IList<StructureMaterial> Materials
        {
            get { return _materials; }
            set { SetField(ref _materials, value, () => Materials); }
        }
        #endregion
    }
}
