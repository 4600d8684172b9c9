namespace SOLLETRO.Model
{
	/// <summary>
	/// A controller of a model
	/// </summary>
	public interface IModelCtrl
	{
		AbstractModel GetModel();
	}
}
