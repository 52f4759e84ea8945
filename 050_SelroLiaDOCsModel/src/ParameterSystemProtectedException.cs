/*
 * Signals that a parameter is system-protected by passing a fixed resource message and the
 * matching fault type to ServerErrorException through an internal constructor.
 */
namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о системном характере параметра.
	/// </summary>
	[Serializable]
	public class ParameterSystemProtectedException : ServerErrorException
	{
		internal ParameterSystemProtectedException()
			: base(Messages.ParameterSystemProtectedExceptionMessage, Common.FaultType.ParameterSystemProtected)
		{
		}
	}
}
