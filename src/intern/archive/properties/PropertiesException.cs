/*
 * Exception that can be built from a message, from an inner exception, or from both.
 */
namespace seldelio.sm3.intern.archive.properties
{
	using System;
	
	[System.Serializable]
	public class PropertiesException : System.Exception
	{
		private const long serialVersionUID = 8129237261569669044L;
		public PropertiesException(string message) : base (message)
		{
		}
		
		/// <summary>
		/// Reuses the inner exception's message as its own, so a null cause throws
		/// NullReferenceException here.
		/// </summary>
		public PropertiesException(System.Exception cause) : base (cause.Message, cause)
		{
		}
		
		public PropertiesException(string message, System.Exception cause) : base (message, cause)
		{
		}
	}
}
