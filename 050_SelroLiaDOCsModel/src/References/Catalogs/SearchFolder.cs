/*
 * Represents a catalog folder whose contents come from a saved search filter. The filter is held
 * as a FilterField, changed through SetFilter, and written back to the server by ToServerFolder as
 * a Search folder. GetSearchFilter climbs the chain of parent search folders, so a nested folder
 * matches its own terms ANDed with every ancestor's terms, and variables are merged along the way.
 * The parameter-folder name and flag setters check ValidateReadOnly and mark the folder modified
 * only when the value actually changes.
 */
using System.Linq;

using SelroLia.DOCs.Data.Catalogs;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Configuration.Variables;
using SelroLia.DOCs.Model.Internal.Search;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.References.Catalogs
{
    public class SearchFolder : CatalogFolder
    {
        private FilterField _filter;
        private string _parameterSearchFolder;

        public SearchFolder(Catalog catalog) : base(catalog)
        {

        }

        public SearchFolder(CatalogFolder parentFolder) : base(parentFolder)
        {

        }

        /// <summary>
        /// Only this server-side constructor fills the filter and the parameter-folder name from
        /// the stored folder data.
        /// </summary>
        internal SearchFolder(Catalog catalog, Data.Catalogs.CatalogFolder source) : base(catalog, source)
        {
            _filter = new FilterField(Catalog.Manager.ReferenceInfo.Connection, source.Filter);
            _parameterSearchFolder = source.ParameterSearchFolder;
        }

        public Filter GetFilter()
        {
            // Returns a copy, so editing the result does not change the stored filter until
            // SetFilter is called.
            return _filter.GetFilterCopy();
        }

        public void SetFilter(Filter filter)
        {
            // A null filter is accepted. A non-null filter must be built on this reference's
            // description, or an ArgumentException is thrown.
            if (filter != null && filter.MasterGroup != Catalog.Manager.ReferenceInfo.Description)
            {
                throw new System.ArgumentException("filter");
            }

            // Stored in Id serialization mode, and IsModified is set only when FilterField reports
            // a change.
            if (_filter.SetFilter(filter, ObjectSerializationMode.Id))
            {
                IsModified = true;
            }
        }

        internal override Filter CreateSearchFilter()
        {
            return GetSearchFilter();
        }

        public Filter GetSearchFilter()
        {
            var terms = GetFilter();
            // Recurses up the parents: a folder three levels deep builds its grandparent's filter
            // first, then its parent's filter.
            var parentTerms = Parent is SearchFolder ? Parent.AsSearchFolder.GetSearchFilter() : null;

            // With no parent terms, the folder's own filter is returned as is, which may be null.
            if (parentTerms == null || parentTerms.Terms.Count == 0)
            {
                return terms;
            }
            else if (terms == null)
            {
                return parentTerms;
            }

            // Wraps the existing own terms into one group, so the parent group added below stands
            // beside them.
            terms.Terms.GroupTerms(terms.Terms.ToArray());

            foreach (Variable variable in parentTerms.Variables)
            {
                Variable newVariable = variable.Clone();
                Variable oldVariable = terms.Variables.Find(newVariable.Name);
                if (oldVariable != null)
                {
                    // For a variable with the same name but a different type, the parent's terms
                    // use the value in place of the variable, and the child's variable keeps the
                    // name. A same-type match simply reuses the child's variable.
                    if (oldVariable.Type != newVariable.Type)
                    {
                        parentTerms.Terms.ReplaceVariableByValue(variable.Name);
                    }
                }
                else
                {
                    // A parent variable missing from the child is cloned in, so the parent terms
                    // can still resolve it.
                    terms.Variables.Add(newVariable);
                }
            }

            // Clones the parent terms into the child filter and joins them with And.
            TermGroup termGroup = parentTerms.Terms.Clone(terms);
            termGroup.LogicalOperator = LogicalOperator.And;

            terms.Terms.Add(termGroup);

            return terms;
        }

        public override SearchFolder AsSearchFolder => this;
        public string ParameterSearchFolder
        {
            // An empty string reads as null, so callers only need to check for null.
            get => string.IsNullOrEmpty(_parameterSearchFolder) ? null : _parameterSearchFolder;
            set
            {
                ValidateReadOnly();

                if (_parameterSearchFolder == value)
                {
                    return;
                }

                _parameterSearchFolder = value;
                IsModified = true;
            }
        }

        public bool IsCreatedByParameter
        {
            // Stored as a property flag rather than a field.
            get => IsPropertySet(CatalogFolderProperties.CreatedByParameter);
            set
            {
                ValidateReadOnly();

                if (IsCreatedByParameter == value)
                {
                    return;
                }

                SetProperty(CatalogFolderProperties.CreatedByParameter, value);
                IsModified = true;
            }
        }

        internal override Data.Catalogs.CatalogFolder ToServerFolder()
        {
            var serverFolder = base.ToServerFolder();
            serverFolder.Type = CatalogFolderType.Search;
            serverFolder.Filter = _filter.FilterXml;
            serverFolder.ParameterSearchFolder = _parameterSearchFolder;

            // When the base leaves the icon unset, the current Icon property is converted with
            // GetServerValue as a fallback.
            if (serverFolder.Icon == null)
            {
                serverFolder.Icon = Icon?.GetServerValue();
            }

            return serverFolder;
        }
    }
}
