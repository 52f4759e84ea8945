using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.DatabaseObjects.Gateways;

using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Добавляет автоинкрементное поле в системное поле ObjectId таблицы с объектами справочников, структуры и документами, создавая для этого последовательность.
	/// </summary>
	[DatabasePlatform(DatabaseEngine.AllSupported)]
	public class AddObjectIdsSequencesAction : SetupAction
	{
		private static readonly List<ParameterGroupType> _groupTypes =
			new List<ParameterGroupType>
			{
				ParameterGroupType.Reference,
				ParameterGroupType.HierarchyTable,
				ParameterGroupType.Reference,
				ParameterGroupType.Reference
			};

		/// <summary>
		/// Выполняет действие.
		/// </summary>
		/// <param name="session">Базовая сессия базы данных.</param>
		protected override void Run(DatabaseSession session)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportType(this.GetType(), this.Database.DatabaseServer);

			DatabaseGateway gateway = session.Database;
			// On engines without sequences this does nothing and succeeds, even though the
			// attribute allows every platform.
			if (!gateway.Features.IsSupported_Sequences)
				return;

			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(gateway, DefaultSession);
			ParameterGroupCollection collection = parameterGroupsGateway.GetParameterGroups(_groupTypes, 0);
			foreach (ParameterGroup parameterGroup in collection)
			{
				String tableName = parameterGroup.TableName;
				// Each sequence is named from the table name with the "SQI_" prefix. Its value
				// type is integer, to match ObjectId.
				CreateSequenceAction action = new CreateSequenceAction(tableName, ParameterTypeId.Int, "SQI_");
				// A sequence is attached only when this call creates it. An existing sequence is
				// left alone, so running the step again does not recreate the tables.
				if (action.PerformCreateSequence(session))
					SequencesBuilder.AttachSequenceToTableColumn(gateway, tableName, SystemFields.ObjectId.EnumToString(), action.SequenceName, recreateTable: true);
			}
		}
		
		/// <summary>
		/// Возвращает или задает булево значение, показывающее нужно ли отображать данное действие.
		/// </summary>
		public override Boolean Visible
		{
			get { return true; }
		}
		
		/// <summary>
		/// Комментарий действия.
		/// </summary>
		public override String ActionComment
		{
			get { return Name; }
		}

		/// <summary>
		/// Возвращает или задает имя действия.
		/// </summary>
		public override String Name { get; set; } = Strings.Texts.AddObjectIdsSequences;
	}
}
