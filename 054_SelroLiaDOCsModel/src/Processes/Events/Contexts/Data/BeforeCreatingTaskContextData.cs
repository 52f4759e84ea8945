/*
 * Carries the data for the event that fires before a process task is created. Each non-default
 * constructor copies the state data and sets exactly one of MailTask or Assignment, leaving the
 * other null.
 */
using System;
using System.Xml.Serialization;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.References.Assignments;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
	[Serializable]
	public class BeforeCreatingTaskContextData : StateContextData
	{
		public BeforeCreatingTaskContextData()
		{
		}

		public BeforeCreatingTaskContextData(StateContextData data, ProcessMailTask mailTask)
			: base(data)
		{
			// A null mail task throws instead of leaving both properties empty.
			MailTask = mailTask ?? throw new ArgumentNullException(nameof(mailTask));
		}

		public BeforeCreatingTaskContextData(StateContextData data, ProcessAssignmentReferenceObject assignment)
			: base(data)
		{
			Assignment = assignment ?? throw new ArgumentNullException(nameof(assignment));
		}

		/// <summary>
		/// Почтовое задание, для которого готовится задание бизнес-процесса.
		/// </summary>
		[XmlIgnore]
		public ProcessMailTask MailTask { get; }

		/// <summary>
		/// Задание бизнес-процесса, которое будет создано.
		/// </summary>
		[XmlIgnore]
		public ProcessAssignmentReferenceObject Assignment { get; }
	}
}
