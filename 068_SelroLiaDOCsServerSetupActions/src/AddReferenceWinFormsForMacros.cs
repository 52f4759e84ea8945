/*
 * Adds System.Windows.Forms.dll to the reference list of C# macros whose code imports the
 * System.Windows.Forms namespace but whose references do not yet name that assembly. Run finds the
 * Macros parameter group and its code and references parameters. ReadMacros then fills _macros,
 * UpdateMacroReferences rewrites the reference text in memory, and SaveMacros writes each entry
 * back by id. Any exception is logged, not rethrown, so a failure ends the action quietly and
 * leaves earlier saves in place.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public class AddReferenceWinFormsForMacros : SetupAction
    {
        /// <summary>
        /// Fixed ids of the macro code and references parameters, and of the class that marks a
        /// macro as C#.
        /// </summary>
        private static class Keys
        {
            public static readonly Guid MacroParamCode = new Guid("3d654359-8567-49b3-8060-516f5f2f2ad2");
            public static readonly Guid MacroParamReferences = new Guid("d43afbd2-46e3-45a9-8f70-8910291e40c8");
            public static readonly Guid MacroTypeCSharp = new Guid("2CE848D8-1418-4896-8BEC-768F84CCD3F7");
        }

        //Макрос: ID => (код, ссылки)
        private Dictionary<string, (string Code, string References)> _macros = new Dictionary<string, (string, string)>();

        private const string _usingWinForms = "System.Windows.Forms";
        private const string _dllWinForms = "System.Windows.Forms.dll";

        private DatabaseSession _session;

        protected override void Run(DatabaseSession session)
        {
            try
            {
                _session = session;

                var macroReferenceGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
                var macroReference = macroReferenceGateway.GetParameterGroup(SystemParameterGroups.Macros, true);
                var referencesParam = macroReference?.Parameters.Find(Keys.MacroParamReferences);
                var codeParam = macroReference?.Parameters.Find(Keys.MacroParamCode);

                // If the Macros group is missing, both lookups return null through ?., so this
                // check also covers that case.
                if (codeParam is null || referencesParam is null)
                    return;

                var paramTuple = (codeParam, referencesParam);

                ReadMacros(macroReference, paramTuple);

                UpdateMacroReferences();

                SaveMacros(macroReference, paramTuple);
            }
            catch (Exception exception)
            {
                ActionLogger.Error(exception);
            }
        }

        private void ReadMacros(ParameterGroup macroReference, (ParameterInfo Code, ParameterInfo References) macroParams)
        {
            var builder = SelectQueryBuilder
                .Create(macroReference, "m", _session.Database)
                .AddField(SystemFields.Id)
                .AddField(macroParams.Code)
                .AddField(macroParams.References);

            builder.WithTerm("m", SystemFields.MacrosType, OperationType.Equal, 1);
            // LIKE pre-filter: the code holds using, at least one more character, then the
            // namespace, and later a semicolon. The regex in the reader loop then requires
            // whitespace between using and the namespace.
            builder.WithTerm("m", macroParams.Code, OperationType.Like, Database.Escape($"%using_%{_usingWinForms}%;%"));
            // References are lowercased before the NOT LIKE, so the assembly name counts as
            // present in any casing.
            builder.WithTerm(builder.SysFunc.Lower(builder.Field("m", macroParams.References)), OperationType.NotLike, Database.Escape($"%{_dllWinForms.ToLower()}%"));

            var join = builder.AddJoin(SystemTables.Classes, "cl", JoinType.Inner, false);
            join.On.AddTerm("m", SystemFields.ClassId, OperationType.Equal, "cl", Classes.PK);
            join.On.AddTerm("cl", Classes.Guid, OperationType.Equal, builder.Escape(Keys.MacroTypeCSharp));

            using(var reader = builder.ExecuteReader())
            {
                while (reader.Read())
                {
                    var code = reader[1].ToString();
                    var refs = reader[2].ToString();

                    if (Regex.IsMatch(code, $@"using\s+{_usingWinForms}"))
                    {
                        _macros[reader[0].ToString()] = (code, refs);
                    }
                }
            }
        }

        private void UpdateMacroReferences()
        {
            var temp = new Dictionary<string, (string Code, string References)>(_macros.Count);

            foreach(var macro in _macros)
            {
                var code = macro.Value.Code;
                var refs = macro.Value.References;

                // Leading and trailing newline characters are trimmed so no blank line comes
                // before the appended name. For example, with a Windows newline "A.dll\r\n"
                // becomes "A.dll\r\nSystem.Windows.Forms.dll", while an empty list becomes just
                // "System.Windows.Forms.dll".
                refs = refs.Trim(Environment.NewLine.ToCharArray());

                var newLine = string.IsNullOrEmpty(refs) ? string.Empty : Environment.NewLine;
                temp[macro.Key] = (code, refs + newLine + _dllWinForms);
            }

            _macros = temp;
        }

        private void SaveMacros(ParameterGroup macroReference, (ParameterInfo Code, ParameterInfo References) macroParams)
        {
            foreach(var k in _macros)
            {
                // Runs one UPDATE per macro, matched on Id; the code is written back unchanged
                // alongside the new references.
                var builder = UpdateQueryBuilder.Create(macroReference, _session.Database);

                builder.SetFieldValue(macroParams.Code, builder.Escape(k.Value.Code));
                builder.SetFieldValue(macroParams.References, builder.Escape(k.Value.References));

                builder.Where.AddTerm(SystemFields.Id, OperationType.Equal, builder.Escape(k.Key.GetInt32Value()));

                builder.ExecuteNonQuery();
            }
        }

        public override string ActionComment => Texts.UpdateMacroReferences_ActionComment;
    }
}
