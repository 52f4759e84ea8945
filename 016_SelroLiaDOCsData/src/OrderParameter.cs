/*
 * Load parameter that also carries a sort direction and an owning group id. A negative ParameterId
 * marks a built-in system field instead of a regular parameter.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class OrderParameter : LoadParameter
    {
        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual SortOrder Order { get; set; }


        /// <summary>
        /// Идентификатор группы, которй принаджелят параметр
        /// Необходим при выгрузке ссылочного списка
        /// </summary>
        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual int GroupId { get; set; }

        /// <summary>
        /// The system field is the negated id, so ParameterId -4 becomes (SystemFields)4; regular
        /// ids give 0.
        /// </summary>
        public SystemFields SystemField => IsSystem ? (SystemFields)(-ParameterId) : 0;
        public bool IsSystem => ParameterId < 0;

        /// <summary>
        /// Order is appended straight after the id, with no separator.
        /// </summary>
        public override string ToString()
        {
            var result = string.Empty;
            if (LinkId > 0)
                result += LinkId + ":";
            if (IsSystem)
                result += SystemField.ToString();
            else
                result += ParameterId;
            return result + Order;
        }
    }
}
