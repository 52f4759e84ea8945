using System;
using System.ComponentModel;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal
{
	/// <summary>
	/// Содержит данные процесса обслуживания данных в процессе.
	/// </summary>
	[Serializable]
	public class ChangeProcessActionData : BusinessProcessContextData
	{
		/// <summary>
		/// Parameterless constructor for XML serialization.
		/// </summary>
		public ChangeProcessActionData()
		{
		}

		/// <summary>
		/// Binds the data to the process itself. PlanEndTime is applied only when ChangePlanEndTime
		/// is true.
		/// </summary>
		public ChangeProcessActionData(ProcessReferenceObject process) : base(process)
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

		/// <inheritdoc />
		[XmlIgnore]
		public override ReferenceObject ReferenceObject => Process;
	}
}
