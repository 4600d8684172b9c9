namespace SOLLETRO
{
	public enum EnvironmentType
	{
		DEVELOPMENT,
		PRODUCTION
	}

	/// <summary>
	/// The setup the game runs in
	/// </summary>
	public static class GameSetup
	{
		private static EnvironmentType _environment = EnvironmentType.PRODUCTION;

		public static EnvironmentType Environment
		{
			get { return _environment; }
			set { _environment = value; }
		}
	}
}
