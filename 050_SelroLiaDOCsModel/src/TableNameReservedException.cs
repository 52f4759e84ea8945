namespace SelroLia.DOCs.Model
{
	using System;
	using SelroLia.DOCs.Model.Diagnostics;
	using SelroLia.DOCs.Resources.Strings;

	/// <summary>
	/// Исключение, сообщающее о том, что адрес файлу или папке зарезервирован.
	/// </summary>
	[Serializable]
	public class TableNameReservedException : ServerErrorException
	{
		/// <summary>
		/// Has no extra state, so base serialization is enough.
		/// </summary>
		internal TableNameReservedException()
			: base(Messages.TableNameReservedExceptionMessage, Common.FaultType.TableNameReserved)
		{
		}
	}
}
