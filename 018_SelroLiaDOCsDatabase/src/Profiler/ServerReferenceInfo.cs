/*
 * Holds a serializable profiler description of a reference: a filter string plus lists of
 * parameter groups, parameters and columns. It adds text helpers that join those items for
 * display, and a Clone that copies each nested item through its own Clone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Database.Profiler
{
    /// <summary>
    /// The DataMember orders 101 to 104 place these members after the base members.
    /// EmitDefaultValue = false leaves out members that hold their default value.
    /// </summary>
    [Serializable, DataContract]
    public class ServerReferenceInfo : ServerItemInfo, ICloneable
    {
        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual string Filter { get; set; }

        [DataMember(Order = 102, EmitDefaultValue = false)]
        public virtual ServerItemInfo[] ParameterGroups { get; set; } = Array.Empty<ServerItemInfo>();

        [DataMember(Order = 103, EmitDefaultValue = false)]
        public virtual List<ServerItemInfo> Parameters { get; set; } = new List<ServerItemInfo>();

        [DataMember(Order = 104, EmitDefaultValue = false)]
        public virtual List<ServerItemInfo> Columns { get; set; } = new List<ServerItemInfo>();

        public ServerReferenceInfo()
        {
        }

        public ServerReferenceInfo(int id) : base(id)
        {
        }

        /// <summary>
        /// Joins the items' ToString texts with "; ". The column and parameter methods below
        /// instead start with a newline and put one item on each line.
        /// </summary>
        public string ParametersString => string.Join("; ", Parameters);

        public string ParameterGroupsString => string.Join("; ", ParameterGroups.Select(x => x.ToString()));

        public string GetColumnsString()
        {
            return Environment.NewLine + string.Join(Environment.NewLine, Columns);
        }

        public string GetParametersString()
        {
            return Environment.NewLine + string.Join(Environment.NewLine, Parameters);
        }

        /// <summary>
        /// Copies Id, Name and Filter, and clones each item in the three collections, so changes to
        /// the copy's items do not touch the original.
        /// </summary>
        public override object Clone()
        {
            var reference = new ServerReferenceInfo
            {
                Id = Id,
                Name = Name,
                Filter = Filter,
                ParameterGroups = ParameterGroups.Select(x => (ServerItemInfo)x.Clone()).ToArray(),
                Parameters = Parameters.Select(x => (ServerItemInfo)x.Clone()).ToList(),
                Columns = Columns.Select(x => (ServerItemInfo)x.Clone()).ToList(),
            };
            return reference;
        }
    }
}
