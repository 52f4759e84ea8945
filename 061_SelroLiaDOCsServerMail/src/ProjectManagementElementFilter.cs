/*
 * Builds the SQL terms that match mail items by the project-management element of a mail task, for
 * extended-data searches. AddFilterTerms first loads the project-management parameter group once
 * into static fields. It then turns the search value into item guids and ids, or into a pattern
 * for text operations. It joins the mail task parameters, the XML data and the mail attachments,
 * taking attachment ids from a subquery over this group's attached objects, and adds terms to the
 * XML join and to that subquery. Each operation branch then puts not-null or null checks on both
 * joins into the caller's OR or AND filter block, and operations it does not handle go to the base
 * filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Server.Mail.Cache;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Database.Terms.XML;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Mail;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.Server.Mail
{
	internal class ProjectManagementElementFilter : CommonExtFilter
	{
		#region Methods

		public static ProjectManagementElementFilter       Instance                   =
			   new ProjectManagementElementFilter();
		/// <summary>
		/// Id of the project-management parameter group. Zero means it is not loaded yet, and
		/// LoadProjectManagementGroupParameters queries only while it is zero; the value also feeds
		/// the AttachSource term of the attachment subquery.
		/// </summary>
		public static volatile int                         ProjectManagementGroupID;
		/// <summary>
		/// Group name read from the caption column, passed as the table name to item lookups and to
		/// the text-search subquery.
		/// </summary>
		public static string                               ProjectManagementGroupName = string.Empty;
		public static string                               ProjectManagementDefaultParameter = string.Empty;


		/// <summary>
		/// Null args or non-extended data give false; otherwise the field must compare equal to the
		/// project element key.
		/// </summary>
		public override bool IsSuitable(object field, ReaderFieldFilterArgs args)
		{
			bool val = args?.IsExtendedData ?? false;
			return val && ObjectsCompareHelper
				.CompareTo("ProjectManagementMailTask.Fields.ProjectElement", field) == 0;
		}

		public override bool AddFilterTerms(ReaderFieldFilterArgs args)
		{
			if (args == null)
			{
				throw new ArgumentNullException(nameof(args));
			}

			// Get search data.

			SearchTerm searchTerm = args.SearchTerm ?? throw new ArgumentNullException(nameof(args.SearchTerm));
			// The extended field supplies the XQuery field type, element path and attribute name
			// used for every XML term below.
			ExtendedMailSearchField extensions = searchTerm.First as ExtendedMailSearchField ??
												 throw new ArgumentException(
													 $"{nameof(args.SearchTerm)}.{searchTerm.First} is not {nameof(ExtendedMailSearchField)}");

			// Several attachment rows can join to one mail item, so the query is made distinct.
			SelectQueryBuilder q = args.Query.Distinct(true);
			DatabaseGateway database = args.Database;
			SystemFunctions functions = database.SystemFunctions;
			DatabaseValuesManager valuesManager = database.ValuesManager;
			OperationType operation = searchTerm.Operation;
			object value = args.Value;


			string nullValueString = valuesManager.NullValueString;
			string mai = MailCache.Aliases[SystemTables.MailItems];
			// Placeholder alias that is replaced, right after the attachment join is added, by the
			// alias AddJoin actually assigns.
			string matAlias = "%%AutoAlias%%";

			// Must run before the group id, name and default parameter are read below, since they
			// start empty.
			LoadProjectManagementGroupParameters(args);

			InternalAddFinalTerms(args);
			Join joinXml = AddJoinXML(args, JoinType.FullOuterJoin);
			ParameterTypeId valueParameterTypeId = valuesManager.GetValueParameterTypeID(value);


			ICollection enm             = value as ICollection;
			Guid userGuid         = Guid.Empty;
			List<int> userIdList         = new List<int>();
			List<string> userGuidList     = new List<string>();
			string userStrId = string.Empty;

			if (operation == OperationType.Equals || operation == OperationType.NotEqual
												  || operation == OperationType.Any ||
												  operation == OperationType.NotAny)
			{
				//--------------------------------- Одиночное или множественное сравнение ---------------------------
				if (enm != null)
				{
					//--------------------------------- Множественное ---------------------------

					foreach (object o in enm)
					{
						// The collection scan stops at the first non-int, so only the leading ints
						// are kept: [3, 5, "x", 7] gives ids 3 and 5, while the guid lookup still
						// receives the whole collection.
						if (!(o is int i))
						{
							break;
						}

						userIdList.Add(i);
					}

					userGuidList = BaseReaderFieldFilter.GetItemIDs(
							args, enm, ProjectManagementGroupName,
							ProjectManagementDefaultParameter, false)
						.ConvertAll(g => g.ToString());
				}
				else if (valueParameterTypeId == ParameterTypeId.Int)
				{
					//--------------------------------- Одиночное c id---------------------------
					userGuid = BaseReaderFieldFilter.GetItemID(args, (int)value, ProjectManagementGroupName);
				}
				else
				{
					//--------------------------------- Одиночное c parameter---------------------------
					userGuid = BaseReaderFieldFilter.GetItemID(args, value, ProjectManagementGroupName,
															   ProjectManagementDefaultParameter, false);
				}
			}
			else
			{
				//--------------------------------- Линковка ---------------------------
				userStrId = ValuesHelper.GetStringValue(value, string.Empty, (CultureInfo)null);

				// Like patterns are trimmed and wrapped in % unless already present: " abc "
				// becomes "%abc%" and "ab%" becomes "%ab%"; an empty string stays empty.
				if (operation == OperationType.Like || operation == OperationType.NotLike)
				{
					userStrId = userStrId.Trim();
					if (userStrId.Length > 0)
					{
						if (!userStrId.StartsWith('%'))
						{
							userStrId = '%' + userStrId;
						}

						if (!userStrId.EndsWith('%'))
						{
							userStrId += '%';
						}
					}
				}

				// Negated text searches are resolved to the matching items and rewritten as
				// NotAny, on searchTerm too, so they take the Not Equals branch. If nothing
				// matches, enm keeps its earlier value, so a non-collection value takes the single
				// path with userGuid still Guid.Empty.
				if (operation == OperationType.NotBeginsWith || operation == OperationType.NotLike)
				{
					List<ID_Guid> id = BaseReaderFieldFilter.GetItemID(args, userStrId, ProjectManagementGroupName,
						ProjectManagementDefaultParameter);
					userIdList = id.ConvertAll(g => g.s_ObjectID);
					userGuidList = id.ConvertAll(g => g.s_Guid.ToString());

					if (userIdList.Count > 0)
					{
						enm = userIdList;
					}

					operation = OperationType.NotAny;
					searchTerm.Operation = operation;
				}

			}

			// The mail task parameter join is shared and is added only if the query has no pmJoin
			// yet.
			if (q.GetJoinByAlias("pmJoin") == null)
			{
				q.AddJoin(SystemTables.MailTaskParameters,
					"pmJoin",
					JoinType.LeftOuter)
					.On.AddTerm(mai, MailItems.PK,
						OperationType.Equals, "pmJoin",
						MailTaskParameters.MailItemID);
			}

			// Attachments are matched on the mail item, on status 1, and on an id from this
			// group's attached-objects subquery.
			Join matJoin = q.AddJoin(SystemTables.MailAttachments, matAlias, JoinType.FullOuterJoin);
			matAlias = matJoin.Alias;

			matJoin.On.AddTerm(mai, MailItems.PK, OperationType.Equals, matAlias,
						MailAttachments.MailItem);
			matJoin.On.AddTerm(matAlias, MailAttachments.Status,
						OperationType.Equals, q.Escape(1));

			// Terms added to mailAttachments in the branches below narrow this same subquery,
			// which the attachment join already references.
			var mailAttachments = SelectQueryBuilder.Create(SystemTables.MailAttachedObjects, "maoSelect", database)
				.AddField(MailAttachedObjects.MailAttachment)
				.WithTerm(MailAttachedObjects.AttachSource, OperationType.Equals, q.Escape(ProjectManagementGroupID));

			matJoin.On.AddOneOfTerm(matAlias, MailAttachments.PK, mailAttachments);

			//--------------------------------- Equals ---------------------------
			if (operation == OperationType.Equals || operation == OperationType.Any)
			{
				// For equality the XML element must hold the resolved guid, or one of the guid
				// list when the value is a collection.
				TermBlock block = joinXml.On.AddBlock(LogicalOperatorType.None, "", "");

				if (enm == null)
				{
					//--------------------------------- Одиночное ---------------------------
					string sg = userGuid.ToString();
					block.AddXmlTermCompareValue(args.IsXmlDataType, joinXml.Alias, "X", extensions.XQuery_FieldType,
						extensions.XQuery_ElementPath, extensions.XQuery_AttributeName, operation, sg, ParameterTypeId.NVarChar);

				}
				else
				{
					//--------------------------------- Множественное ---------------------------
					block.AddXmlTermValueInCollection(args.IsXmlDataType, joinXml.Alias, "X",
						extensions.XQuery_FieldType, extensions.XQuery_ElementPath, extensions.XQuery_AttributeName, operation, 
						userGuidList, ParameterTypeId.NVarChar);
				}

				if (enm == null)
				{
					// The attachment side compares AttachData with the raw value or the int ids,
					// not with guids.
					mailAttachments.WithTerm(MailAttachedObjects.AttachData, OperationType.Equals, mailAttachments.Escape(value, valueParameterTypeId));
				}
				else
				{
					mailAttachments.WithOneOfTermIf(enm != null, MailAttachedObjects.AttachData, userIdList);
				}

				// A mail passes when either the XML join or the attachment join found a row.
				TermBlock filterBlock = args.FilterORBlock;
				filterBlock.AddTerm(joinXml.Alias, "PK", OperationType.IsNot, nullValueString);
				filterBlock.AddTerm(matAlias, "PK", OperationType.IsNot, nullValueString);

				return true;
			}
			
			// Negation keeps mail items that have no XML data by turning the XML join into a left
			// join and OR-ing the guid comparison with an empty-value test.
			if (operation == OperationType.NotEqual || operation == OperationType.NotAny)
			{
				//--------------------------------- Not Equals ---------------------------
				joinXml.Type = JoinType.LeftOuter;

				TermBlock block = joinXml.On.AddBlock(LogicalOperatorType.Or, "", "");

				if (enm == null)
				{
					//--------------------------------- Одиночное ---------------------------
					string sg = userGuid.ToString();
					block.AddXmlTermCompareValue(false, joinXml.Alias, "X",
						extensions.XQuery_FieldType, extensions.XQuery_ElementPath, extensions.XQuery_AttributeName,
						operation, sg, ParameterTypeId.NVarChar);
				}
				else
				{
					//--------------------------------- Множественное ---------------------------
					block.AddXmlTermValueInCollection(false, joinXml.Alias, "X",
						extensions.XQuery_FieldType, extensions.XQuery_ElementPath, extensions.XQuery_AttributeName,
						operation, userGuidList, ParameterTypeId.NVarChar);
				}

				string resp = XMLTermFactory.GetXmlValue(database.DatabaseServer, joinXml.Alias, "X", extensions.XQuery_FieldType,
					extensions.XQuery_ElementPath, extensions.XQuery_AttributeName);
				string respEmpty = database.ValuesManager.EmptyStringValue;
				string respIsNull = functions.IsNull(resp, respEmpty);

				// A missing element gives IsNull(resp, empty), so the row matches when the value
				// is absent, an empty string or Guid.Empty's text.
				block.AddOneOfTerm(respIsNull, new[] { "''", respEmpty, (string)database.Escape(Guid.Empty.ToString()) },
					false, true);

				if (enm == null)
				{
					//--------------------------------- Одиночное ---------------------------
					mailAttachments.WithTerm(MailAttachedObjects.AttachData, OperationType.Equals, mailAttachments.Escape(value, valueParameterTypeId));
				}
				else
				{
					//--------------------------------- Множественное ---------------------------
					mailAttachments.WithOneOfTerm(MailAttachedObjects.AttachData, userIdList);
				}

				// NotEqual adds the no-attachment condition to the AND block, so it must hold;
				// NotAny adds it to the OR block as one alternative.
				TermBlock nullBlock = operation == OperationType.NotEqual ? args.FilterANDBlock : args.FilterORBlock;
				nullBlock.AddTerm(matAlias, "PK", OperationType.Is, nullValueString);

				return true;
			}

			//--------------------------------- BeginsWith, NotBeginsWith, Like, NotLike ---------------------------
			if (operation == OperationType.StartsWith || operation == OperationType.NotBeginsWith
													  || operation == OperationType.Like ||
													  operation == OperationType.NotLike)
			{
				// For text search the XML element must hold the guid of a group item whose default
				// parameter starts with userStrId, which for Like already carries its % wrapping.
				TermBlock containsBlock = joinXml.On.AddBlock(LogicalOperatorType.None, "", "");

				string uid = q.Field("pmgGuid", SystemFields.Guid.EnumToString());
				SelectQueryBuilder selectQuery = SelectQueryBuilder.Create(ProjectManagementGroupName, "pmgGuid", database, false, false)
					.AddField(functions.CastToString(uid))
					.WithTerm("pmgGuid", ProjectManagementDefaultParameter, OperationType.StartsWith, q.Escape(userStrId));

				OneOfTerm containsTerm = containsBlock.AddXmlTermValueInCollection(joinXml.Alias, "X", extensions.XQuery_FieldType,
					extensions.XQuery_ElementPath, extensions.XQuery_AttributeName, selectQuery);

				containsTerm.Not = operation != OperationType.StartsWith && operation != OperationType.Like;

				if (enm == null)
				{
					//--------------------------------- Одиночное ---------------------------
					OperationType attachType = operation == OperationType.StartsWith || operation == OperationType.Like ? OperationType.StartsWith : OperationType.NotBeginsWith;
					// With a single value, attachments are matched by AttachName using StartsWith,
					// or NotBeginsWith for the negated operations.
					mailAttachments.WithTerm(MailAttachedObjects.AttachName, attachType, (mailAttachments.TopParent ?? mailAttachments).Escape(userStrId));
				}
				else
				{
					// A collection value cannot be used with text operations; the exception lists
					// the field, the operation, the XQuery settings and the value.
					throw new ArgumentException(new StringBuilder()
																		  .AppendLine(
																			  $"args.Field = {args.Field}")
																		  .AppendLine(
																			  $"args.SearchTerm.Operation = {operation}")
																		  .AppendLine(
																			  $"fieldExt.XQuery_ElementPath = {extensions.XQuery_ElementPath}")
																		  .AppendLine(
																			  $"fieldExt.XQuery_AttributeName = {extensions.XQuery_AttributeName}")
																		  .AppendLine(
																			  $"fieldExt.XQuery_FieldType = {extensions.XQuery_FieldType}")
																		  .AppendLine(
																			  $"args.Value = {value}")
																		  .AppendLine(
																			  $"collection = {enm}")
																		  .ToString());
				}

				// Positive text operations add the not-null checks as alternatives; the others
				// require both.
				TermBlock block =
					operation == OperationType.StartsWith || operation == OperationType.Like
						? args.FilterORBlock
						: args.FilterANDBlock;

				block.AddTerm(joinXml.Alias, "PK", OperationType.IsNot, nullValueString);
				block.AddTerm(matAlias, "PK", OperationType.IsNot, nullValueString);

				return true;
			}

			// Is or IsNot with a null value only makes the XML join a left join and adds no terms
			// here.
			if ((operation == OperationType.Is || operation == OperationType.IsNot) &&
				value == null)
			{
				joinXml.Type = JoinType.LeftOuter;

				return true;
			}

			return base.AddFilterTerms(args);
		}

		/// <summary>
		/// Reads the project-management group's id, its caption and the name of its default
		/// parameter from the first matching row; the static fields are set only once a row is
		/// found.
		/// </summary>
		private static void LoadProjectManagementGroupParameters(ReaderFieldFilterArgs args)
		{
			if (ProjectManagementGroupID != 0)
			{
				return;
			}

			SelectQueryBuilder q = SelectQueryBuilder.Create(SystemTables.ParameterGroups, "PG", args.Database)
				.AddField("PG", ParameterGroups.PK)
				.AddField("PG", ParameterGroups.Caption)
				.AddField("PAR", Parameters.Name);

			q.WithTerm("PG", ParameterGroups.Guid, "=", q.Escape(SystemParameterGroups.ProjectManagement));

			Join par = q.AddJoin(SystemTables.Parameters, "PAR", JoinType.LeftOuter);

			par.On.AddTerm("PG", ParameterGroups.PK, "=", "PAR", Parameters.ParameterGroupId);
			// Both conditions pick one parameter: it belongs to the group and it is the group's
			// default.
			par.On.AddTerm("PG", ParameterGroups.DefaultParameterID, "=", "PAR", Parameters.Id);

			using (var reader = q.ExecuteReader())
			{
				// With no row the fields keep their defaults, so the id stays zero and the query
				// runs again on the next call.
				if (reader.Read())
				{
					ProjectManagementGroupID = reader.GetInt32(0);
					ProjectManagementGroupName = reader.GetString(1);
					ProjectManagementDefaultParameter = reader.GetString(2);
				}
			}
		}

		#endregion
	}
}
