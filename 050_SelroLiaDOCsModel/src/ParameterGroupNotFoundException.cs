namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее об отсутствии переданной в параметры запроса группы параметров.
	/// </summary>
	[Serializable]
	public class ParameterGroupNotFoundException : ServerErrorException
	{
		/// <summary>
		/// Has no extra state, so base serialization is enough.
		/// </summary>
		internal ParameterGroupNotFoundException()
			: base(Messages.ParameterGroupNotFoundExceptionMessage, Common.FaultType.ParameterGroupNotFound)
		{
		}
	}
}
