using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Processes;

namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal
{
	/// <summary>
	/// Содержит данные процесса обслуживания данных в процессе.
	/// </summary>
	[Serializable]
	public class ChangeProcessData : BusinessProcessContextData
	{
		/// <summary>
		/// Parameterless constructor for XML serialization, which leaves Comment null.
		/// </summary>
		public ChangeProcessData()
		{
		}

		/// <summary>
		/// Attaches the comment to the process it belongs to. The comment may be null.
		/// </summary>
		public ChangeProcessData(ProcessReferenceObject process, CommentInfo comment) : base(process)
		{
			Comment = comment;
		}

		/// <summary>
		/// Получает комментарий, относящийся к обрабатываемому действию.
		/// </summary>
		public CommentInfo Comment { get; set; }

		/// <inheritdoc />
		[XmlIgnore]
		public override ReferenceObject ReferenceObject => Process;
	}
}
