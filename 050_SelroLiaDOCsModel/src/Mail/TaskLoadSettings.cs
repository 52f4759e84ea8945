using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Mail
{
	/// <summary>
	/// Task loading options on top of mail options: which linked users to load and where to keep
	/// the linked objects.
	/// </summary>
	public class TaskLoadSettings : MailLoadSettings
	{
		/// <summary>
		/// Загружать ли связанное с задачей поручения ведение
		/// </summary>
		public bool LoadControllerUser { get; set; }
		/// <summary>
		/// Загружать ли связанное с задачей поручения поручение действия от имени
		/// </summary>
		public bool LoadOnBehalfUser { get; set; }
		/// <summary>
		/// Хранилище связанных объектов раздела Сотрудники
		/// </summary>
		public ReferencesStorage Storage { get; set; }
	}
}
