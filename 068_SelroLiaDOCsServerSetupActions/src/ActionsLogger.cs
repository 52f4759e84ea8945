using SelroLia.DOCs.NLog.Extensions;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Класс, отвечающий за запись логов по выполнению действий обновления базы данных.
	/// </summary>
	internal static class ActionsLogger
	{
		/// <summary>
		/// Запись логов по выполнению действий обновления базы данных.
		/// </summary>
		public static readonly global::NLog.Logger NLog = NLogHelper.Log;
	}
}
