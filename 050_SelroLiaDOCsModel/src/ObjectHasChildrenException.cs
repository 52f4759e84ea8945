namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о наличии дочерних объектов у удаляемого объекта.
	/// </summary>
	[Serializable]
	public class ObjectHasChildrenException : ServerErrorException
	{
		/// <summary>
		/// Has no extra state, so base serialization is enough.
		/// </summary>
		internal ObjectHasChildrenException()
			: base(Messages.ObjectHasChildrenExceptionMessage, FaultType.ObjectHasChildren)
		{
		}
	}
}
