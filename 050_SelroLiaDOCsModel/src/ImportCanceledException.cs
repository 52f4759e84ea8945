namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о том, что импорт данных был отменен.
	/// </summary>
	[Serializable]
	public class ImportCanceledException : ServerErrorException
	{
		/// <summary>
		/// Has no extra state, so base serialization is enough.
		/// </summary>
		internal ImportCanceledException()
			: base(Messages.ImportCanceledExceptionMessage, FaultType.ImportCanceled)
		{
		}
	}
}
