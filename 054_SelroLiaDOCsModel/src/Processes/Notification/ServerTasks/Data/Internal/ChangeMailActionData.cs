using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal
{
	/// <summary>
	/// Содержит данные для изменения действия процесса из почты.
	/// </summary>
	[Serializable]
	public class ChangeMailActionData : ProcessActionContextData
	{
		/// <summary>
		/// Parameterless constructor for XML serialization.
		/// </summary>
		public ChangeMailActionData()
		{
		}

		/// <summary>
		/// Binds the change to the active step edited from mail.
		/// </summary>
		public ChangeMailActionData(ActiveActionReferenceObject activeAction) : base(activeAction)
		{
		}

		/// <summary>
		/// Получает значение, определяющее, указан ли плановый срок выполнения задания.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool ChangeEndDate { get; set; }

		/// <summary>
		/// Получает или задает плановый срок выполнения.
		/// </summary>
		[XmlAttribute]
		public DateTime EndDate { get; set; }

		/// <summary>
		/// Получает значение, определяющее, изменился ли объем выполненных работ.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool UpdateProgress { get; set; }

		/// <summary>
		/// Получает значение, определяющее, изменилось ли состояние задания.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool UpdateSuspended { get; set; }

		/// <inheritdoc />
		[XmlIgnore]
		public override ReferenceObject ReferenceObject => ActiveAction;
	}
}
