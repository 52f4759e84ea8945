using System;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Extended data of a procedure or process whose XML could not be read; the message names the
	/// text read.
	/// </summary>
	[Serializable]
	public class XmlDataException : Exception
	{
		public XmlDataException(string data, Exception innerException)
			: base(innerException?.Message + Environment.NewLine + data, innerException)
		{
		}
	}
}
