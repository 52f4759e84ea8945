/*
 * Reads stored versions of one reference object by narrowing the base reader's select query to the
 * object's id. It then filters either to one version number or to versions chosen by the
 * actual-version flag and the session's client view.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    public class VersionsReader : ReferenceObjectReader
    {
        readonly int _objectId;
        readonly int _version;

        /// <summary>
        /// version defaults to -1, and any negative value selects the multi-version branch instead
        /// of one exact version.
        /// </summary>
        public VersionsReader(int groupId, int objectId, ObjectLoadSettings settings, SessionContext sessionContext, int version = -1) : base(groupId, settings, sessionContext)
        {
            _objectId = objectId;
            _version = version;
        }

        internal override bool IgnoreDesktopTerms
        {
            get { return true; }
        }

        protected override void OnBuildingSelectQuery(SelectQueryBuilder query, ParameterGroup mainGroup, ParameterGroupCollection groups, bool appendFields)
        {
            // The base query is built first, so the id and version filters are appended after its
            // terms.
            base.OnBuildingSelectQuery(query, mainGroup, groups, appendFields);

            query.Where.AddTerm(mainGroup, SystemFields.Id, "=", _objectId);

            if (_version > -1)
                query.Where.AddTerm(mainGroup, SystemFields.Version, "=", _version);
            else
            {
                // Nested inverse blocks match non-actual versions with client view 0. When the
                // session has a positive client view, they also match actual versions belonging to
                // that view.
                var idrTermDependentVersions = query.Where.AddBlockInversed("");
                var temrsBlock = idrTermDependentVersions.AddBlockInversed("");
                temrsBlock.AddTerm(mainGroup, SystemFields.IsActualVersion, "=", 0);
                temrsBlock.AddTerm(mainGroup, SystemFields.ClientViewID, "=", 0);

                //Из подразделения получаем все объекты, находящиеся в данном подразделении, и объекты из архива
                if (Session.ClientViewId > 0)
                {
                    var termsBlockDependentClientView = idrTermDependentVersions.AddBlockInversed("");
                    termsBlockDependentClientView.AddTerm(mainGroup, SystemFields.IsActualVersion, "=", 1);
                    termsBlockDependentClientView.AddTerm(mainGroup, SystemFields.ClientViewID, "=", Session.ClientViewId);
                }
            }
        }
    }
}
