/*
 * Rewrites stored AutoFilterCriteria numbers in the Settings table from the numbering of
 * DOCsClauseType to that of DxClauseType. Run builds name-to-value and value-to-name maps for both
 * private enums. It pairs each DOCs number whose Dx meaning differs with the Dx number of the same
 * name, then passes the pairs as quoted old/new text fragments to RenameSettingsAction. Numbers
 * that carry the same name in both enums produce no pair, and when no pair is produced nothing is
 * written.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.DatabaseObjects.Gateways;

using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// Действие, выполняющее переименование значений AutoFilterCriteria.<para/>
    /// DOCsClauseType и DxClauseType содержат одни и те же значения, но под разными номерами,
    /// поэтому номера из DOCsClauseType в настройках заменяются на номера из DxClauseType
    /// (или на -1, если такого значения в DxClauseType нет).
    /// </summary>
    public class RenameAutoFilterCriteriaAction : SetupAction
    {
        #region Constructor

        public RenameAutoFilterCriteriaAction()
        {

        }

        #endregion

        #region Overrides

        protected override void Run(DatabaseSession session)
        {
            // Holds (old, new) pairs; for example, DOCs Between is 6 while Dx 6 is InRange and Dx
            // Between is 8, which yields (6, 8).
            List<(int originalValue, int destValue)> clauses = new List<(int originalValue, int destValue)>();


            Dictionary<string, int> nameValueDictionaryDoc = new Dictionary<string, int>();
            Dictionary<int, string> valueNameDictionaryDoc = new Dictionary<int, string>();
            FillDictionaries(typeof(DOCsClauseType), nameValueDictionaryDoc, valueNameDictionaryDoc);

            Dictionary<string, int> nameValueDictionaryDx = new Dictionary<string, int>();
            Dictionary<int, string> valueNameDictionaryDx = new Dictionary<int, string>();
            FillDictionaries(typeof(DxClauseType), nameValueDictionaryDx, valueNameDictionaryDx);

            // Values 0 to 5, Equals through LessOrEqual, carry the same names in both enums and
            // are skipped; from 6 on, the Dx numbers are shifted by the extra range members, so
            // IsBeyondThisYear 20 maps to 24.
            foreach (var clauseDoc in valueNameDictionaryDoc)
            {
                if (valueNameDictionaryDx.TryGetValue(clauseDoc.Key, out var clauseDxName))
                {
                    if (clauseDoc.Value != clauseDxName)
                    {
                        if (nameValueDictionaryDx.TryGetValue(clauseDoc.Value, out var newValue))
                            clauses.Add((clauseDoc.Key, newValue));
                        else
                            clauses.Add((clauseDoc.Key, -1));
                    }
                }
                else
                {
                    // A DOCs number that Dx does not define at all is also mapped to -1.
                    clauses.Add((clauseDoc.Key, -1));
                }
            }

            if (clauses.Count == 0)
            {
                return;
            }

            #region RenameSettingsAction - подменяем AutoFilterCriteria="10" на AutoFilterCriteria="20"

            // The rename is configured for the Settings table with the Data and Guid fields and a
            // unique-identifier type, under a freshly generated unique alias; Database is passed
            // on so that it works against the same database as this action.
            var renameGateway = new RenameSettingsAction<SystemTables>(UniqueNaming.GenerateGlobalUniqueAlias(""), new List<(SystemTables, string oldName, string newName, ParameterTypeId type)>
            {
                (SystemTables.Settings, Fields.Settings.Data.EnumToString(), Fields.Settings.Guid.EnumToString(), ParameterTypeId.UniqueIdentifier)
            }, false)
            {
                Database = Database,
            };

            // Each pair becomes one text of two quoted literals, so (6, 8) gives
            // 'AutoFilterCriteria="6"','AutoFilterCriteria="8"'; the shared prefix is passed as a
            // separate argument.
            renameGateway.RunCore(clauses.Select(x => "'" + string.Format("AutoFilterCriteria=\"{0}\"", x.originalValue) + "','" + string.Format("AutoFilterCriteria=\"{0}\"", x.destValue) + "'"),
                "AutoFilterCriteria=\"");
            #endregion
            return;
        }

        /// <summary>
        /// Fills both maps from one enum; casting the boxed value to int works because both enums
        /// use the default int type, and indexer assignment overwrites on a repeated key instead of
        /// throwing.
        /// </summary>
        private void FillDictionaries(Type enumType, Dictionary<string, int> nameToValue, Dictionary<int, string> valueToName)
        {
            foreach (var value in Enum.GetValues(enumType))
            {
                var name = Enum.GetName(enumType, value);
                nameToValue[name] = (int)value;
                valueToName[(int)value] = name;
            }
        }
        #endregion

        #region Public methods

        public override bool Visible => false;

        public override string ActionComment => "Переименование значений AutoFilterCriteria";
        #endregion

        /// <summary>
        /// Members take implicit values starting from 0, so Function is 33; this numbering is what
        /// the stored settings are rewritten from.
        /// </summary>
        private enum DOCsClauseType
        {
            Equals,
            DoesNotEqual,
            Greater,
            GreaterOrEqual,
            Less,
            LessOrEqual,
            Between,
            NotBetween,
            Contains,
            DoesNotContain,
            BeginsWith,
            EndsWith,
            Like,
            NotLike,
            IsNull,
            IsNotNull,
            AnyOf,
            NoneOf,
            IsNullOrEmpty,
            IsNotNullOrEmpty,
            IsBeyondThisYear,
            IsLaterThisYear,
            IsLaterThisMonth,
            IsNextWeek,
            IsLaterThisWeek,
            IsTomorrow,
            IsToday,
            IsYesterday,
            IsEarlierThisWeek,
            IsLastWeek,
            IsEarlierThisMonth,
            IsEarlierThisYear,
            IsPriorThisYear,
            Function
        }
        /// <summary>
        /// Same names as DOCsClauseType plus InRange, NotInRange, InDateRange and NotInDateRange,
        /// which shift every later member, so Function is 37 here.
        /// </summary>
        private enum DxClauseType
        {
            Equals,
            DoesNotEqual,
            Greater,
            GreaterOrEqual,
            Less,
            LessOrEqual,
            InRange,
            NotInRange,
            Between,
            NotBetween,
            Contains,
            DoesNotContain,
            BeginsWith,
            EndsWith,
            Like,
            NotLike,
            IsNull,
            IsNotNull,
            AnyOf,
            NoneOf,
            IsNullOrEmpty,
            IsNotNullOrEmpty,
            InDateRange,
            NotInDateRange,
            IsBeyondThisYear,
            IsLaterThisYear,
            IsLaterThisMonth,
            IsNextWeek,
            IsLaterThisWeek,
            IsTomorrow,
            IsToday,
            IsYesterday,
            IsEarlierThisWeek,
            IsLastWeek,
            IsEarlierThisMonth,
            IsEarlierThisYear,
            IsPriorThisYear,
            Function
        }
    }
}
