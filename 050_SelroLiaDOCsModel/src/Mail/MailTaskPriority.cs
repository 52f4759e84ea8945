using System.ComponentModel;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Приоритет задачи
	/// </summary>
	[TypeConverter(typeof(MailTaskPriorityConverter))]
	public enum MailTaskPriority : short
	{
		/// <summary>
		/// низкий
		/// </summary>
		Low = -1,

		/// <summary>
		/// нормальный
		/// </summary>
		Normal = 0,

		/// <summary>
		/// высокий
		/// </summary>
		Hight = 1
	}
}
