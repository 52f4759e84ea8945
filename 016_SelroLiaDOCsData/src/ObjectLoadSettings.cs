/*
 * Describes how objects are to be loaded. It extends the reference load settings with relation and
 * child checks, requested parameters and a hierarchy flag. AddState fills the inherited States
 * list without duplicates. GetGroupIds and GetParameterIds merge Parameters with the inherited
 * OrderParameters to collect positive ids. ToString builds a one-line summary of only the settings
 * that are set. Clone copies the settings into a new instance, and the other Clone overloads add
 * extra flags to that copy, CountOnly in the counting case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Common.TextSerializers;
using System.Runtime.Serialization.Json;

namespace SelroLia.DOCs.Data
{
    [DataContract]
	public class ObjectLoadSettings : ReferenceLoadSettings, ICloneable
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual List<CheckRelation> CheckRelations { get; set; }

		[DataMember(Order = 101, EmitDefaultValue = false)]
		public virtual List<int> CheckChildren { get; set; }

		[DataMember(Order = 102, EmitDefaultValue = false)]
		public virtual List<LoadParameter> Parameters { get; set; }

        #region Набор свойств для иерархической загрузки
        [DataMember(Order = 103, EmitDefaultValue = false)]
        public virtual bool LoadHierarchy { get; set; }
        #endregion

        /// <summary>
        /// Добавляет состояние загружаемого объекта
        /// </summary>
        /// <param name="state">Состояние объекта</param>
        public void AddState(ReferenceDataObject.States state)
        {
            // The list is created only when the first state is added, so a null States means no
            // state was ever added; a state already in the list is not added a second time.
            if (States == null)
                States = new List<ReferenceDataObject.States>();

            if (!States.Contains(state))
                States.Add(state);
        }

        /// <summary>
        /// Collects the link ids used by load and order parameters. Union also drops parameters
        /// that are equal under their default equality, and a LinkId of 0 or below counts as no
        /// link; for example LinkIds 3, 0 and 3 give just 3.
        /// </summary>
        public IEnumerable<int> GetGroupIds()
        {
            // A null Parameters or OrderParameters list adds nothing.
            var allParams = Parameters as IEnumerable<LoadParameter> ?? Enumerable.Empty<LoadParameter>();
            if (OrderParameters != null)
                allParams = allParams.Union(OrderParameters);
            return allParams.Where(lp => lp.LinkId > 0).Select(lp => lp.LinkId).Distinct();
        }

        /// <summary>
        /// Returns the positive parameter ids from Parameters, OrderParameters and the optional
        /// extra ids, each once; for example ids 5 and 0 in Parameters, 5 in OrderParameters and
        /// extra ids 7 and -1 give 5 and 7.
        /// </summary>
        public IEnumerable<int> GetParameterIds(IEnumerable<int> additionalParameters = null)
        {
            var allParams = Parameters as IEnumerable<LoadParameter> ?? Enumerable.Empty<LoadParameter>();
            if (OrderParameters != null)
                allParams = allParams.Union(OrderParameters);
            var allIds = allParams.Select(p => p.ParameterId);
            if (additionalParameters != null)
                allIds = allIds.Union(additionalParameters);
            return allIds.Where(id => id > 0).Distinct();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append('{');
            if (Count > 0)
                sb.Append($"Count: {Count} | ");
            if (Offset > 0)
                sb.Append($"Offset: {Offset} | ");
            if (LoadDeleted != 0)
                sb.Append($"Deleted: {LoadDeleted} | ");
            // This segment is always written, even when the list is null and the count comes out
            // empty, so the trim below always finds a trailing separator to remove.
            sb.Append("Parameters: " + Parameters?.Count + " | ");
            if (States != null && States.Count > 0)
                sb.Append($"States: {string.Join(", ", States)} | ");
            if (Filter != null && Filter.Terms.Items.Count > 0)
                sb.Append($"Filter: {Filter.Terms} | ");
            if (!OrderParameters.IsNullOrEmpty())
                sb.Append($"Sorting: {string.Join(", ", OrderParameters)} | ");
            // Drops the last " | " separator; with only Count 10 set and Parameters null, the
            // result is "{Count: 10 | Parameters: }".
            sb.Remove(sb.Length - 3, 3);
            sb.Append('}');
            return sb.ToString();
        }

        public object Clone()
		{
            // The lists and the dictionary go through CloneHelper and HierarchyParameters is
            // copied into a new array, while Filter and SelectionContext are assigned directly
            // rather than through CloneHelper.
            var clone = new ObjectLoadSettings
            {
                CatalogFolders = (List<int>) CloneHelper.Clone(CatalogFolders),
                CheckRelations = (List<CheckRelation>)CloneHelper.Clone(CheckRelations),
                CheckChildren = (List<int>)CloneHelper.Clone(CheckChildren),
                Count = Count,
                Filter = Filter,
                Flags = Flags,
                LoadDeleted = LoadDeleted,
                LoadHierarchy = LoadHierarchy,
                Offset = Offset,
                OrderParameters = (List<OrderParameter>)CloneHelper.Clone(OrderParameters),
                PrivateFolderOwnerId = PrivateFolderOwnerId,
                Parameters = (List<LoadParameter>) CloneHelper.Clone(Parameters),
                HierarchyParameters = HierarchyParameters?.ToArray(),
                ProductStructureId = ProductStructureId,
                SelectionContext = SelectionContext,
                States = (List<ReferenceDataObject.States>) CloneHelper.Clone(States),
                LinksConfigurationSettings = (Dictionary<int, LoadSettingsFilter>) CloneHelper.Clone(LinksConfigurationSettings)
            };
            return clone;
		}

        public ObjectLoadSettings Clone(AdditionalFlags additionalFlags)
        {
            // Clone takes over the current Flags, and AddFlags then works on the copy, not on this
            // instance.
            var clone = Clone() as ObjectLoadSettings;
            clone.AddFlags(additionalFlags);
            return clone;
        }

        public ObjectLoadSettings CloneForCounting()
        {
            return Clone(AdditionalFlags.CountOnly);
        }

    }
}
