/*
 * Forwards messages to Unity's Debug log. Warnings and errors also pass a context object, which
 * the Unity console highlights when the message is selected.
 */
using UnityEngine;

namespace SOLLETRO
{
	/// <summary>
	/// The framework's log, onto Unity's
	/// </summary>
	public static class SOLLETROLogger
	{
		public static void Info(string message)
		{
			Debug.Log(message);
		}

		public static void Warning(string message, Object context)
		{
			Debug.LogWarning(message, context);
		}

		public static void Error(string message, Object context)
		{
			Debug.LogError(message, context);
		}
	}
}
