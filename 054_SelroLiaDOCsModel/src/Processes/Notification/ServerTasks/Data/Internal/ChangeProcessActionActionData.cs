using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal
{
	/// <summary>
	/// Содержит данные процесса обслуживания данных в процессе.
	/// </summary>
	[Serializable]
	public class ChangeProcessActionActionData : ProcessActionContextData
	{
		/// <summary>
		/// Parameterless constructor for XML serialization.
		/// </summary>
		public ChangeProcessActionActionData()
		{
		}

		/// <summary>
		/// Binds the data to an active step. The process deadline and the step deadline each have
		/// their own flag.
		/// </summary>
		public ChangeProcessActionActionData(ActiveActionReferenceObject activeAction) : base(activeAction)
		{
		}

		/// <summary>
		/// Получает значение, определяющее, задан ли плановый срок окончания процесса.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool ChangePlanEndTime { get; set; }

		/// <summary>
		/// Получает или задает значение планового срока окончания процесса.
		/// </summary>
		[XmlAttribute]
		public DateTime PlanEndTime { get; set; }

		/// <summary>
		/// Получает значение, определяющее, задан ли плановый срок окончания действия процесса.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool ChangePlanEndTimeInProcess { get; set; }

		/// <summary>
		/// Получает или задает значение планового срока окончания действия процесса.
		/// </summary>
		[XmlAttribute]
		public DateTime PlanEndTimeInProcess { get; set; }

		/// <inheritdoc />
		[XmlIgnore]
		public override ReferenceObject ReferenceObject => ActiveAction;
	}
}
