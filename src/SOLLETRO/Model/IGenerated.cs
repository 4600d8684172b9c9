namespace SOLLETRO.Model
{
	/// <summary>
	/// Marks what is generated at run time
	/// </summary>
	public interface IGenerated
	{
	}

	public interface IGenerated<T> : IGenerated
	{
	}
}
