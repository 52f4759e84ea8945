/*
 * Moves signing-parameter settings out of the XML attributes of base classes into the
 * SigningParameters table, with one row per parameter group. It selects classes with BaseClassID 0
 * and non-empty attributes, inner-joined to parameter groups of type 1. For each class it parses
 * the attributes XML and rewrites GUID entries as bracketed tokens. For the Files system group it
 * also appends the file-content token when that token is missing. One multi-row insert writes
 * every collected pair, and nothing is written when none are found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    internal class ConvertSigningParametersDataFromClassAttributesAction : SetupAction
    {
        /// <summary>
        /// XML element inside the class attributes that holds the comma-separated parameter list.
        /// </summary>
        private const string _signingParametersAttributeName = "SigningParameters";
        private const string _signingParametersSeparator = ",";
        /// <summary>
        /// Token added for the Files system group so that file content is part of the signed data.
        /// </summary>
        private const string _fileContentSigningParameter = "[$FileContent]";

        public override string ActionComment => Strings.Texts.ConvertSigningParametersDataFromClassAttributesAction;

        protected override void Run(DatabaseSession session)
        {
            var database = Database;
            var classesAlias = AliasBuilder.BuildForEnumTable(SystemTables.Classes);
            var parameterGroupsAlias = AliasBuilder.BuildForEnumTable(SystemTables.ParameterGroups);

            // Columns are read back by position: 0 is the group id, 1 is the attributes and 2 is
            // the group GUID. Changing the order of the AddField calls breaks the reads below.
            var query = SelectQueryBuilder.Create(SystemTables.Classes, classesAlias, database)
                .AddField(classesAlias, Classes.GroupID)
                .AddField(classesAlias, Classes.Attributes)
                .AddField(parameterGroupsAlias, ParameterGroups.Guid)
                .WithTerm(classesAlias, Classes.BaseClassID, OperationType.Equal, 0)
                .WithTerm(classesAlias, Classes.Attributes, OperationType.NotEqual, database.ValuesManager.EmptyStringValue)
                .WithTerm(parameterGroupsAlias, ParameterGroups.Type, OperationType.Equal, database.Escape(1));

            // The inner join drops classes whose GroupID has no matching parameter group row.
            query.AddJoin(SystemTables.ParameterGroups, parameterGroupsAlias, JoinType.Inner).On
                .AddTerm(parameterGroupsAlias, ParameterGroups.PK, OperationType.Equal, classesAlias, Classes.GroupID);

            var signingParametersByClasses = new Dictionary<int, string>();
            using (DbDataReader reader = query.ExecuteReader())
            {
                while (reader.Read())
                {
                    var groupId = reader.GetInt32(0);
                    // Only the first row per group is used. Later rows are skipped, which also
                    // keeps Dictionary.Add from throwing on a duplicate key.
                    if (signingParametersByClasses.ContainsKey(groupId))
                    {
                        continue;
                    }

                    var attributes = reader.GetString(1);
                    var signingParameters = GetSigningParametersDataFromClassAttributes(attributes);
                    // Classes whose XML has no SigningParameters element, or an empty one, add
                    // nothing.
                    if (signingParameters.IsNullOrEmpty())
                    {
                        continue;
                    }

                    var groupGuid = reader.GetGuid(2);
                    // Contains is a substring test. For example, "[a],[b]" in the Files group
                    // becomes "[a],[b],[$FileContent]", while a list that already holds the token
                    // is left as it is.
                    if (groupGuid == SystemParameterGroups.Files && !signingParameters.Contains(_fileContentSigningParameter))
                    {
                        signingParameters = $"{signingParameters}{_signingParametersSeparator}{_fileContentSigningParameter}";
                    }

                    signingParametersByClasses.Add(groupId, signingParameters);
                }
            }

            if (signingParametersByClasses.IsNullOrEmpty())
            {
                return;
            }

            var insertQuery = InsertQueryBuilder.Create(SystemTables.SigningParameters, database);
            // Both SetFieldValues calls enumerate the same unchanged dictionary, so the group ids
            // and data values line up row by row.
            insertQuery.UseMultipleOptions(signingParametersByClasses.Count);
            insertQuery.SetFieldValues(SigningParameters.GroupID,
                    signingParametersByClasses.Select(kvp => kvp.Key))
                .SetFieldValues(SigningParameters.Data,
                    signingParametersByClasses.Select(kvp => insertQuery.Escape(kvp.Value)));

            insertQuery.ExecuteNonQuery(false);
        }

        /// <summary>
        /// Returns an empty string for null or whitespace input, or for a self-closing root.
        /// Otherwise it walks the root's child elements, skipping any that are not
        /// SigningParameters. If several SigningParameters elements appear, the last one wins.
        /// Malformed XML raises an XmlException that is not caught here.
        /// </summary>
        private static string GetSigningParametersDataFromClassAttributes(string attributes)
        {
            if (string.IsNullOrWhiteSpace(attributes))
            {
                return string.Empty;
            }

            var data = string.Empty;
            // Ignoring whitespace, comments and processing instructions makes child elements
            // follow one another directly, which the NodeType loop below relies on.
            var settings = new XmlReaderSettings
            {
                IgnoreComments = true,
                IgnoreProcessingInstructions = true,
                IgnoreWhitespace = true,
            };
            using (TextReader textReader = new StringReader(attributes))
            using (XmlReader reader = XmlReader.Create(textReader, settings))
            {
                reader.MoveToContent();
                if (reader.IsEmptyElement)
                {
                    return string.Empty;
                }

                reader.ReadStartElement();
                // The loop ends at the root's end tag or at the first node that is not an element,
                // such as text placed directly under the root.
                while (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name != _signingParametersAttributeName)
                    {
                        reader.Skip();
                        continue;
                    }

                    // ReadSigningParametersData moves the reader past the element, so the loop
                    // goes on with the next sibling.
                    data = ReadSigningParametersData(reader);
                }
            }

            return data;
        }

        /// <summary>
        /// Expects the reader on the SigningParameters start tag and leaves it after that element.
        /// Each comma-separated entry that parses as a GUID becomes "[guid]" in the default
        /// lowercase hyphenated form; other entries are kept unchanged. Example:
        /// "{3F2504E0-4F89-11D3-9A0C-0305E82C3301},Name" becomes
        /// "[3f2504e0-4f89-11d3-9a0c-0305e82c3301],Name".
        /// </summary>
        private static string ReadSigningParametersData(XmlReader reader)
        {
            // IsEmptyElement has to be read before ReadStartElement, because the reader has moved
            // on after that call.
            var isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmpty)
            {
                return string.Empty;
            }

            var signingParameters = reader.ReadContentAsString();

            // An empty string such as "," still yields entries, so the join keeps separators and
            // empty entries as they were.
            reader.ReadEndElement();

            var signingParametersList = signingParameters.Split(_signingParametersSeparator, StringSplitOptions.None);
            if (signingParametersList.Length == 0)
            {
                return string.Empty;
            }

            var convertedSigningParametersList = new List<string>();
            foreach (var parameter in signingParametersList)
            {
                if (Guid.TryParse(parameter, out var parameterGuid))
                {
                    convertedSigningParametersList.Add($"[{parameterGuid}]");
                    continue;
                }

                convertedSigningParametersList.Add(parameter);
            }

            return string.Join(_signingParametersSeparator, convertedSigningParametersList);
        }
    }
}
