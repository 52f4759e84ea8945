/*
 * Fills the nomenclature group's Object field with one UPDATE whose value is a SQL CASE built from
 * the denotation, the name and, when the group supports revisions, the revision, joined with " -
 * ". Rows with a NULL or empty denotation get the name part alone; other rows get the denotation
 * followed by it. Only rows whose Object field still equals the basic empty string value are
 * changed, so values already filled in are kept. A missing nomenclature group or Object parameter
 * ends the action without changes, while a missing Name parameter only logs a warning.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using static SelroLia.DOCs.Common.SystemParameterGroups;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие для установки значения поля "Имя объекта" в деталях в номенклатуре
	/// </summary>
	public class SetPdmObjectNameAction : SetupAction
	{
		/// <inheritdoc />
		public SetPdmObjectNameAction()
		{
		}

		/// <inheritdoc />
		protected override void Run(DatabaseSession session)
		{
			var database = session.Database;

			var groupsGateway = new ParameterGroupsGateway(database, DefaultSession);

			var nomenclatureGroup = groupsGateway.GetParameterGroup(Nomenclature, true, true, true, true);

			if (nomenclatureGroup == null)
				return;

			var objectParameter = nomenclatureGroup.Parameters.Find(ImportPdmObjectAction.Fields.Object);

			if (objectParameter == null)
				return;

			string nameField;
			string nameSuffix;

			var nameParameter = nomenclatureGroup.Parameters.Find(ImportPdmObjectAction.Fields.Name);

			if (nameParameter == null)
			{
				NLogHelper.Log.Warn(Strings.Texts.NomenclatureParameterNameIsNotExistWarning);
				nameField = null;
				nameSuffix = null;
			}
			else
			{
				nameField = Field(nameParameter.FieldName);
				// nameSuffix is " - " followed by the name, e.g. the name Bolt gives " - Bolt",
				// which is appended to the denotation below.
				nameSuffix = SysFunc.Concat((string)database.Escape(" - "), nameField);
			}

			var denotationParameter = nomenclatureGroup.Parameters.Find(ImportPdmObjectAction.Fields.Denotation);

			var denotationField = Field(denotationParameter.FieldName);

			var denotationObject = nameSuffix == null ? denotationField : SysFunc.Concat(denotationField, nameSuffix);

			var valuesManager = Database.ValuesManager;
			var emptyValue = valuesManager.EmptyStringValue;

			if (nomenclatureGroup.SupportsRevisions)
			{
				var revisionField = Field(SystemFields.Revision);
				if (nameField == null)
				{
					revisionField = SysFunc.IsNull(revisionField, emptyValue);
					nameField = revisionField;
				}
				else
				{
					// IsNull falls back to the empty value when the revision is NULL, so rows
					// without a revision keep the rest of the text; denotation A1, name Bolt and
					// revision 2 give A1 - Bolt - 2.
					revisionField = SysFunc.IsNull(SysFunc.Concat((string)database.Escape(" - "), revisionField), emptyValue);
					nameField = SysFunc.Concat(nameField, revisionField);
				}

				denotationObject = SysFunc.Concat(denotationObject, revisionField);
			}

			// This is the value used when there is no denotation: the name part, or the empty
			// value if the group has no Name parameter and no revisions.
			var extraValue = nameField ?? emptyValue;

			var query = UpdateQueryBuilder.Create(nomenclatureGroup, database);

			var setValue = CaseFieldBuilder.BuildTemplate(query, string.Empty)
				.When(new Term(denotationField, OperationType.Is, valuesManager.NullValueString)).Then(extraValue)
				.When(new Term(denotationField, OperationType.Equal, emptyValue)).Then(extraValue)
				.Else(denotationObject);

			query.SetFieldValue(objectParameter, setValue);

			var objectField = Field(objectParameter);
			// On PostgreSQL the Object field is cast to string before it is compared with the
			// empty string value in the WHERE term.
			if (DatabaseServer == DatabaseServerType.PostgreSql)
				objectField = SysFunc.CastToString(objectField);

			query
				.WithTerm(objectField, OperationType.Equal, query.Escape(valuesManager.BasicEmptyStringValue))
				.ExecuteNonQuery();
		}

		/// <inheritdoc />
		public override string ActionComment => Strings.Texts.SetPdmObjectNameAction;
	}
}
