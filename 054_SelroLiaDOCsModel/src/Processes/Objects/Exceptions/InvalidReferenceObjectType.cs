using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Resources.Strings;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Objects.Exceptions
{
	/// <summary>
	/// Raised when a process event handler runs on an object of another class.
	/// </summary>
	[Serializable]
	public class InvalidReferenceObjectType : Exception
	{
		public InvalidReferenceObjectType(ReferenceObject referenceObject, Guid classGuid)
			: base(string.Format(Texts.InvalidReferenceObjectTypeFormat, referenceObject, classGuid))
		{
		}
	}
}
