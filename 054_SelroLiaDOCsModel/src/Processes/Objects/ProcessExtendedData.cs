/*
 * Holds a process's settings and data that go to and from XML: its task send mode as an attribute,
 * with variables, events and parameters handled by the base class. It can be built from a live
 * process, whose procedure is loaded through GetProcedure, or copied from procedure or process
 * data. Copies keep the connection, events and parameters, and take variables through Clone.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Processes.Events.Handlers;

namespace SelroLia.DOCs.Model.Processes.Objects
{
	/// <summary>
	/// Представляет данные процесса, сериализуемые в представление XML.
	/// </summary>
	[Serializable]
	public sealed class ProcessExtendedData : BaseExtendedData
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessExtendedData"/>.
		/// </summary>
		public ProcessExtendedData() { }

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProcessExtendedData"/>, используя объект данных процесса.
		/// </summary>
		/// <param name="process"> Объект данных процесса. </param>
		public ProcessExtendedData(SelroLia.DOCs.Model.References.Processes.ProcessReferenceObject process) : base(GetProcedure(process))
		{
			// The base constructor has already run GetProcedure, which returns null for a null
			// process, so the missing argument is reported here.
			if (process == null)
			{
				throw new ArgumentNullException("process");
			}

			Connection = process.Reference.Connection;
		}

		internal ProcessExtendedData(ProcedureExtendedData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			Connection = data.Connection;
			Events = data.Events;
			Parameters = data.Parameters;
			// Variables go through Clone (null stays null), while Events and Parameters are
			// assigned as they are.
			Variables = data.Variables?.Clone();
		}

		internal ProcessExtendedData(ProcessExtendedData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			Connection = data.Connection;
			Events = data.Events;
			Parameters = data.Parameters;
			Variables = data.Variables?.Clone();
		}

		/// <summary>
		/// Свойство определяет режим отправки задач процесса.
		/// </summary>
		public TaskSendMode TaskSendMode { get; set; }

		internal static SelroLia.DOCs.Model.References.Procedures.ProcedureReferenceObject GetProcedure(SelroLia.DOCs.Model.References.Processes.ProcessReferenceObject process)
		{
			if (process == null)
			{
				return null;
			}

			// The VariablesData field is added to the procedure reference's load settings before
			// StorageProcedure is read.
			process.ProcedureReference.LoadSettings.AddParameters(new[] { ProcedureReferenceObject.FieldKeys.VariablesData });
			return process.StorageProcedure;
		}

		protected override bool UseStaticData
		{
			get
			{
				// Always false for process data, unlike the base setting.
				return false;
			}
		}

		protected override void ReadXml(XmlReader reader)
		{
			// Read before base.ReadXml, while the reader is on the element; a missing attribute
			// gives mode 0.
			TaskSendMode = (TaskSendMode)reader.GetIntAttribute(nameof(TaskSendMode), 0);

			base.ReadXml(reader);
		}

		protected override void WriteXml(XmlWriter writer)
		{
			// Written as its integer value, the form ReadXml parses back.
			writer.WriteAttributeString(nameof(TaskSendMode), ((int)TaskSendMode).ToString());

			base.WriteXml(writer);
		}
	}
}
