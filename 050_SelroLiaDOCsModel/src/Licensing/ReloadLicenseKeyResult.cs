namespace SelroLia.DOCs.Model.Licensing
{
	/// <summary>
	/// Результат загрузки ключа лицензии на сервер.
	/// </summary>
	public class ReloadLicenseKeyResult
	{
		/// <summary>
		/// Takes its values from the data-layer result of the same name, so this object does not
		/// change afterwards.
		/// </summary>
		internal ReloadLicenseKeyResult(SelroLia.DOCs.Data.ReloadLicenseKeyResult data)
		{
			Success = data.Success;
			// May be null.
			Message = data.Message;
		}

		/// <summary>
		/// Признак успешного выполнения загрузки лицензионного ключа.
		/// </summary>
		public bool Success { get; }

		/// <summary>
		/// Сообщение об ошибке.
		/// </summary>
		public string? Message { get; }
	}
}
