/*
 * Fills the nomenclature group's object field with one SQL UPDATE, built from the denotation,
 * name, variant name and, when revisions are supported, the revision, joined by " - ". The group
 * is loaded through a parameter-groups gateway, and the method returns without changes when the
 * group, the object parameter or the name parameter is missing. The value is composed as SQL
 * expressions through SysFunc and a CASE builder and is written only to rows whose variant name is
 * not equal to an empty string.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using static SelroLia.DOCs.Common.SystemParameterGroups;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Действие для установки значения поля "Имя объекта" в деталях в номенклатуре с учетом варианта использования
	/// </summary>
	public class SetPdmObjectNameWithVariantAction : SetupAction
	{
		/// <inheritdoc />
		public SetPdmObjectNameWithVariantAction()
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

			// On PostgreSQL the variant name is cast to string before it is concatenated, and the
			// CASE below compares the denotation with the null value string instead of an empty
			// string.
			var isPostgreSql = database.DatabaseServer == DatabaseServerType.PostgreSql;

			var denotationParameter = nomenclatureGroup.Parameters.Find(ImportPdmObjectAction.Fields.Denotation);
			var nameParameter = nomenclatureGroup.Parameters.Find(ImportPdmObjectAction.Fields.Name);
			var variantNameParameter = nomenclatureGroup.Parameters.Find(ImportPdmObjectAction.Fields.VariantName);

			if (nameParameter == null)
				return;


			var nameField = Field(nameParameter.FieldName);
			var denotationObject = SysFunc.Concat(
				Field(denotationParameter.FieldName),
				(string)database.Escape(" - "),
				Field(nameParameter.FieldName));

			var variantNameField = Field(variantNameParameter);
			if (isPostgreSql)
				variantNameField = SysFunc.CastToString(variantNameField);

			// IsNull gives an empty string when the variant is null. For example, denotation "D1",
			// name "Bolt" and variant "V2" give "D1 - Bolt - V2".
			var postfix = SysFunc.IsNull(SysFunc.Concat((string)database.Escape(" - "), variantNameField), (string)database.Escape(string.Empty));

			nameField = SysFunc.Concat(nameField, postfix);
			denotationObject = SysFunc.Concat(denotationObject, postfix);

			if (nomenclatureGroup.SupportsRevisions)
			{
				// The revision suffix uses the same null fallback, so revision "3" turns the
				// example into "D1 - Bolt - V2 - 3".
				var revisionField = SysFunc.IsNull(
					SysFunc.Concat((string)database.Escape(" - "), Field(SystemFields.Revision)),
					(string)database.Escape(string.Empty));
				nameField = SysFunc.Concat(nameField, revisionField);
				denotationObject = SysFunc.Concat(denotationObject, revisionField);
			}

			var extraValue = isPostgreSql ? database.ValuesManager.NullValueString : string.Empty;

			var query = UpdateQueryBuilder.Create(nomenclatureGroup, database);

			// When the denotation equals extraValue, the object gets only the name with its
			// suffixes; otherwise it gets the denotation-prefixed value.
			var setValue = CaseFieldBuilder.BuildTemplateForField(query, nomenclatureGroup.TableName, denotationParameter.FieldName)
				.When(extraValue, !isPostgreSql).Then(nameField)
				.Else(denotationObject);

			query.SetFieldValue(objectParameter, setValue);

			// The term limits the update to rows whose variant name is not equal to an empty
			// string.
			query
				.WithTerm(variantNameField, OperationType.NotEqual
					.GetOperation(), database.Escape(string.Empty))
				.ExecuteNonQuery();
		}

		/// <inheritdoc />
		public override string ActionComment => Strings.Texts.SetPdmObjectNameWithVariantAction;
	}
}
