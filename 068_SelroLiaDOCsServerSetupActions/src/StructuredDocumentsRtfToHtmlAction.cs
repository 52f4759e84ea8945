/*
 * Converts rich-text values stored as RTF into HTML in up to two tables, structured documents and
 * requirements. Each table is found through a fixed group GUID paired with its rich-text
 * parameter. A group is processed only if it exists and its table is present in the database.
 * Every row with a non-empty value is read, converted with RtfPipe's Rtf.ToHtml, and patched so
 * that each table's inline style starts with border-collapse: collapse;. The result is then
 * written back by row Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using RtfPipe;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// <see cref="SetupAction"/> для преобразования значений поля в формате RTF к HTML
	/// </summary>
	public class StructuredDocumentsRtfToHtmlAction : SetupAction
	{
		/// <summary>
		/// Matches the opening of a table's inline style attribute, ignoring case; the text is
		/// inserted right after the opening quote.
		/// </summary>
		private static Regex _regex = new Regex("<table style=\"", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private const string _stringToAdd = "border-collapse: collapse;";

		private static readonly Guid _requirementsGuid = new Guid("48c51985-0f22-4315-a965-7b49888f4098");

		private static readonly Guid _structuredDocumentsGuid = new Guid("2b610882-d4a3-41b3-859d-8545191f8671");

		private static readonly Guid _richTextStructuredDocumentsGuid = new Guid("533cbfa4-a165-4c43-9ff2-fe8d648d1e8c");

		private static readonly Guid _richTextRequirements = new Guid("eb330278-a3ce-4982-89b1-1362527d30f0");

		private static readonly Guid _actionGuid = new Guid("CD31F7DA-19BF-48B1-A4FA-0B25E8D5B6E8");

		/// <inheritdoc />
		public StructuredDocumentsRtfToHtmlAction()
		{
			ActionGuid = _actionGuid;
		}

		/// <inheritdoc />
		public override string Name => Strings.Texts.RtfHtmlConvertion;

		/// <inheritdoc />
		public override bool Visible => true;

		/// <inheritdoc />
		protected override void Run(DatabaseSession session)
		{
			ActionComment = Strings.Texts.RtfHtmlConvertion;

			var gateway = new ParameterGroupsGateway(Database, DefaultSession);
			var parametersGateway = new ParametersGateway(Database, DefaultSession);

			var structuredDocumentsGroup = gateway
				.GetParameterGroup(_structuredDocumentsGuid);
			
			List<(ParameterGroup ParameterGroup, ParameterInfo ParameterInfo)> input = new List<(ParameterGroup ParameterGroup, ParameterInfo ParameterInfo)>();
			
			if (structuredDocumentsGroup != null 
				&& TableExistCache.Instance.CheckTableExists(Database, structuredDocumentsGroup.TableName))
			{
				var richTextStructuredDocuments = parametersGateway
					.GetParameter(_richTextStructuredDocumentsGuid);

				input.Add((structuredDocumentsGroup, richTextStructuredDocuments));
			}

			var requirementsGroup = gateway.GetParameterGroup(_requirementsGuid);

			if (requirementsGroup != null 
				&& TableExistCache.Instance.CheckTableExists(Database, requirementsGroup.TableName))
			{
				var richTextRequirements = parametersGateway.GetParameter(_richTextRequirements);

				input.Add((requirementsGroup, richTextRequirements));
			}

			foreach ((var group, var parameter) in input)
			{
				var selectQuery = SelectQueryBuilder
					.Create(Table(group), Database)
					.AddField(SystemFields.Id)
					.AddField(parameter.FieldName);
				// Updates go through a cloned database object, separate from the Database instance
				// that the open reader uses.
				using (var tDatabaseGateway = Database.Clone())
				using (var reader = selectQuery.ExecuteReader())
				{
					while (reader.Read())
					{
						var id = reader.GetInt32(0);
						var value = reader.IsDBNull(1) ? null : reader.GetString(1);

						// NULL and empty values are skipped and stay as they are.
						if (string.IsNullOrEmpty(value))
							continue;

						string result = Rtf.ToHtml(value);

						var matches = _regex.Matches(result);

						StringBuilder htmlValue = new StringBuilder(result);

						// i counts earlier insertions, because match positions come from the
						// unchanged string and each insert shifts later ones by the 26-character
						// addition. With matches at 0 and 100, the 14-character pattern gives
						// inserts at 14 and at 100 + 14 + 26 = 140.
						var i = 0;

						foreach (Match match in matches.OfType<Match>())
						{
							htmlValue.Insert(match.Index + match.Length + i * _stringToAdd.Length, _stringToAdd);
							i++;
						}

						// Each converted value is written back with its own UPDATE, filtered on
						// the row Id read above.
						var updateQuery = UpdateQueryBuilder.Create(Table(group), tDatabaseGateway)
							.WithTerm(SystemFields.Id, OperationType.Equal.GetOperation(), id);

						updateQuery.SetFieldValue(updateQuery.Field(parameter.FieldName),
							updateQuery.Escape(htmlValue.ToString()));

						updateQuery.ExecuteNonQuery(true);
					}
				}
			}
		}
	}
}
