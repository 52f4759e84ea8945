using System;
namespace SelroLia.Model.Technology.SketchSources.Exceptions
{
	/// <summary>
	/// Represents a wrong source name exception in technology.
	/// </summary>
	public class WrongSourceNameException : Exception
	{
		/// <inheritdoc />
		public WrongSourceNameException(string message)
			: base(message) { }

		/// <inheritdoc />
		public WrongSourceNameException(string message, Exception innerException)
			: base(message, innerException) { }
	}
}
