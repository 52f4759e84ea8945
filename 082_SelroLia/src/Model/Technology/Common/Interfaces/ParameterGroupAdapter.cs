/*
 * Exposes a ParameterGroup as IParameterGroup, forwarding its Guid, link type and one-to-many
 * flag.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.Common.Interfaces
{
    class ParameterGroupAdapter : IParameterGroup
    {
        readonly ParameterGroup _pg;

        public ParameterGroupAdapter(ParameterGroup pg)
        {
            _pg = pg ?? throw new ArgumentNullException(nameof(pg));
        }

        public Guid Guid => _pg.Guid;

        public LinkType LinkType => _pg.LinkType;

        public bool IsTableOneToMany => _pg.IsTableOneToMany;

        /// <summary>
        /// A new adapter is created on every read, and null stands for a group without a slave
        /// group.
        /// </summary>
        public IParameterGroup SlaveGroup => (_pg.SlaveGroup != null) ? new ParameterGroupAdapter(_pg.SlaveGroup) : null;

        public ParameterGroup GetCoreObject() => _pg;
    }
}
