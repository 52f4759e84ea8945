namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о том, что экспорт данных был отменен.
	/// </summary>
	[Serializable]
	public class ExportCanceledException : ServerErrorException
	{
		/// <summary>
		/// Has no extra state, so base serialization is enough.
		/// </summary>
		internal ExportCanceledException()
			: base(Messages.ExportCanceledExceptionMessage, FaultType.ExportCanceled)
		{
		}
	}
}
