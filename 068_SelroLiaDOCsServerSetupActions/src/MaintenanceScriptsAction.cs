/*
 * Setup step that runs numbered .sql maintenance scripts from one resource folder. The
 * constructors choose the scripts either by an explicit number list or by a range mode with one or
 * two bounds, and they name the action after that choice. Run lists the folder's script resources
 * for the database server, narrows them with FilterResources and sorts them when no list was
 * given. It then preprocesses and executes each script in turn with a long command timeout. The
 * explicit list takes precedence over the range in both Run and FilterResources.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{   
    public class MaintenanceScriptsAction : SetupAction
    {
        private readonly string _folder;
        private readonly List<int> _numbers;
        private readonly ScriptNumbersRange _range;
        private readonly int? _minValue;
        private readonly int? _maxValue;

        /// <summary>
        /// Selects every script in the folder; no bounds are set.
        /// </summary>
        public MaintenanceScriptsAction(string folder)
        {
            _folder = folder;
            _range = ScriptNumbersRange.All;
            if (string.IsNullOrEmpty(Name))
                Name = Strings.Texts.MaintenanceScriptsAction + ":  " + folder;
        }

        /// <summary>
        /// A single bound for one-sided modes such as Less or GreaterOrEqual. Both fields get the
        /// same number, but FilterResources reads only _minValue for those modes.
        /// </summary>
        public MaintenanceScriptsAction(string folder, int scriptNumber, ScriptNumbersRange range)
        {
            _folder = folder;
            _range = range;
            _minValue = scriptNumber;
            _maxValue = scriptNumber;
            if (string.IsNullOrEmpty(Name))
                Name = Strings.Texts.MaintenanceScriptsAction + $":  {folder} {range.AsString()} {scriptNumber}";
        }

        /// <summary>
        /// Both ends are inclusive; for example, (folder, 3, 7) keeps the scripts numbered 3 to 7
        /// as Repository.InRange matches them.
        /// </summary>
        public MaintenanceScriptsAction(string folder, int minScriptNumber, int maxScriptNumber)
        {
            _folder = folder;
            _minValue = minScriptNumber;
            _maxValue = maxScriptNumber;
            _range = ScriptNumbersRange.InRangeIncludeBoth;
            if (string.IsNullOrEmpty(Name))
                Name = Strings.Texts.MaintenanceScriptsAction + $":  {folder} [{minScriptNumber}..{maxScriptNumber}]";
        }

        /// <summary>
        /// Leaves _range at its default, which FilterResources ignores because it checks the list
        /// first.
        /// </summary>
        public MaintenanceScriptsAction(string folder, params int[] scriptNumbers)
        {
            _folder = folder;
            _numbers = scriptNumbers.ToList();
            if (string.IsNullOrEmpty(Name))
                Name = Strings.Texts.MaintenanceScriptsAction + ":  " + folder +
                       " [" + string.Join(", ", scriptNumbers) + "]";
        }

        /// <summary>
        /// Only list-built actions are shown, except the one built from the single number 0.
        /// </summary>
        public override bool Visible => _numbers != null && (_numbers.Count != 1 || _numbers[0] != 0);

        public override string ActionComment
        {
            get
            {
                if (string.IsNullOrEmpty(Name))
                    return Strings.Texts.MaintenanceScriptsAction;

                return Name;
            }
        }

        protected override void Run(DatabaseSession session)
        {
            // Returns when there is no folder, or when the range is not All yet neither a list nor
            // a bound was supplied.
            if (string.IsNullOrEmpty(_folder) 
                || _range != ScriptNumbersRange.All && (_numbers == null || _numbers.Count == 0) && _minValue == null && _maxValue == null)
                return;

            // The ParameterGroups existence check is skipped only for a list holding exactly
            // script 0, so that script can run on a database lacking the table; every other
            // selection requires the table.
            if (_numbers == null || _numbers.Count != 1 || _numbers[0] != 0)
            {
                if (!TableExistCache.Instance.CheckTableExists(session.Database, DatabaseObjects.SystemTables.ParameterGroups))
                    return;
            }

            var database = session.Database;
            // Script resources are the .sql names for this database server in _folder; a null or
            // empty result ends the run.
            var resources = Repository.WithNumbers(Repository.GetResourceNames(database.DatabaseServer, _folder, ".sql"), _folder);
            if (resources.IsNullOrEmpty())
                return;

            resources = FilterResources(resources);

            // Range selections are sorted with the folder's number comparer; a list keeps the
            // order Repository.InList returns.
            if (_numbers == null)
                resources.Sort(new Repository.ResourceNamesComparer(_folder));

            // Copies the credential view-name map into a new dictionary, which is passed to the
            // preprocessor for every script.
            var predefinedViewNames = new Dictionary<string, object>((Dictionary<string, object>)DatabaseObjects.Gateways.CredentialAccessRightsConsts.GetViewNamesPreprocessorMap(database));            
            foreach (var res in resources)
            {
                string sql = Repository.GetQuery(database.DatabaseServer, res, SqlValidatorMode.None);
                // Each script runs inside its own FixValue scope that sets CommandTimeout to
                // Timeouts.LongSetupOperationTimeout.
                using (new FixValue<int>(database, "CommandTimeout", Timeouts.LongSetupOperationTimeout, true))
                {
                    sql = database.Preprocessor.PreprocessSql(sql, predefinedViewNames);
                    // Scripts run one after another with no catch, so an exception from one stops
                    // the rest.
                    database.ExecuteNonQuery(sql);
                }
            }
        }

        /// <summary>
        /// Missing bounds fall back to 0, and a mode without a case below, such as All, returns the
        /// list unfiltered.
        /// </summary>
        List<string> FilterResources(List<string> resources)
        {
            if (_numbers != null)
            {
                resources = Repository.InList(resources, _folder, _numbers);
                return resources;
            }

            switch (_range)
            {
                case ScriptNumbersRange.Less:
                    resources = Repository.Less(resources, _folder, _minValue ?? 0);
                    break;

                case ScriptNumbersRange.LessOrEqual:
                    resources = Repository.LessOrEqual(resources, _folder, _minValue ?? 0);
                    break;

                case ScriptNumbersRange.Equal:
                    // Equal is an inclusive range from _minValue to itself.
                    resources = Repository.InRange(resources, _folder, _minValue ?? 0, _minValue ?? 0, true, true);
                    break;

                case ScriptNumbersRange.GreaterOrEqual:
                    resources = Repository.GreaterOrEqual(resources, _folder, _minValue ?? 0);
                    break;

                case ScriptNumbersRange.Greater:
                    resources = Repository.Greater(resources, _folder, _minValue ?? 0);
                    break;

                // The two booleans say whether the min and max ends are included, matching each
                // mode's name: both false here, true and false for IncludeMin, false and true for
                // IncludeMax.
                case ScriptNumbersRange.InRange:
                    resources = Repository.InRange(resources, _folder, _minValue ?? 0, _maxValue ?? 0, false, false);
                    break;

                case ScriptNumbersRange.InRangeIncludeMin:
                    resources = Repository.InRange(resources, _folder, _minValue ?? 0, _maxValue ?? 0, true, false);
                    break;

                case ScriptNumbersRange.InRangeIncludeMax:
                    resources = Repository.InRange(resources, _folder, _minValue ?? 0, _maxValue ?? 0, false, true);
                    break;

                case ScriptNumbersRange.InRangeIncludeBoth:
                    resources = Repository.InRange(resources, _folder, _minValue ?? 0, _maxValue ?? 0, true, true);
                    break;
            }

            return resources;
        }
    }
}
