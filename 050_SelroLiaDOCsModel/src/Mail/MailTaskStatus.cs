using System.ComponentModel;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Статус задачи
	/// </summary>
	[TypeConverter(typeof(MailTaskStatusConverter))]
	public enum MailTaskStatus : short
	{
		/// <summary>
		/// Новая
		/// </summary>
		New = 0,

		/// <summary>
		/// В работе
		/// </summary>
		InProgress = 1,

		/// <summary>
		/// Завершена
		/// </summary>
		Completed = 2,

		/// <summary>
		/// Отклонена
		/// </summary>
		Rejected = 3,

		/// <summary>
		/// Аннулирована
		/// </summary>
		Canceled = 4,

		/// <summary>
		/// Отложена
		/// </summary>
		Suspended = 5
	}
}
