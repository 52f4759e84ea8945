/*
 * Describes one parameter of a parameter group: field and normalized field names, type, caption,
 * comment, required, visible, nullable and indexing flags, edit type, length, format, unit, list
 * type, list values, and several string-encoded settings. Its list values are filled internally
 * through GetListValues and read through the read-only ListValues view.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange
{
    public class DataExchangeParameterInfo : DataExchangeKeyObject
    {
        private readonly List<DataExchangeParameterListValue> _listValues = new List<DataExchangeParameterListValue>();

        /// <summary>
        /// ListValues is a view over _listValues made once here, so it reflects values added later
        /// by the loader.
        /// </summary>
        internal DataExchangeParameterInfo()
        {
            this.ListValues = _listValues.AsReadOnly();
        }
        
        public int GroupId { get; internal set; }

        public string FieldName { get; internal set; }

        public ParameterType ParameterType { get; internal set; }

        public string Caption { get; internal set; }

        public string Comment { get; internal set; }

        public bool IsRequired { get; internal set; }

        public string DefaultValue { get; internal set; }

        public bool IsVisible { get; internal set; }

        public bool Nullable { get; internal set; }

        public ParameterEditType EditType { get; internal set; }

        public int Length { get; internal set; }

        public string Format { get; internal set; }

        public bool IsIndexed { get; internal set; }

        public bool IsFullTextSearchEnabled { get; internal set; }

        public ParameterActivityStatus ActivityStatus { get; internal set; }

        /// <summary>
        /// UnitId and UnitGuid are stored independently, and nothing here keeps them consistent.
        /// </summary>
        public int UnitId { get; internal set; }

        public System.Guid UnitGuid { get; internal set; }

        public string ListType { get; internal set; }

        public ReadOnlyCollection<DataExchangeParameterListValue> ListValues { get; }

        public int NomenclatureParameterID { get; internal set; }

        public SystemObjectType SystemType { get; internal set; }

        public string CalculationType { get; internal set; }

        public string UserControl { get; internal set; }

        public string RangeInfo { get; internal set; }

        public string State { get; internal set; }

        public System.Guid CertificateGuid { get; internal set; }

        public string NormalizedFieldName { get; internal set; }

        /// <summary>
        /// With Id 4, a Guid g and Caption "Mass" this yields "[4:g] Mass", the same layout as
        /// DataExchangeParameterGroup.ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}:{1}] {2}", Id, Guid, Caption);
        }

        /// <summary>
        /// Returns the backing list, not a copy, so the loader's writes appear in ListValues.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeParameterListValue> GetListValues()
        {
            return _listValues;
        }
    }
}
