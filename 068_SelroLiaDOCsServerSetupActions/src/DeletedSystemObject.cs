namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Системный объект, удаляемый в сценарии обновления.
	/// </summary>
	public enum DeletedSystemObject
	{
		/// <summary>
		/// Пользовательские лицензии.
		/// </summary>
		UserLicenses,
	}
}
