/*
 * Models a serializable assembly tree node; Parent and Children are independent auto-properties,
 * so setting one side never updates the other.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.PdmFramework.CadPresenter.Model
{
    
    [Serializable]
    public class AssemblyItem
    {
        /// <summary>
        /// Starts with an empty Guid and a non-null, empty child list.
        /// </summary>
        public AssemblyItem()
        {
            Guid = Guid.Empty;
            Children = new List<AssemblyItem>();
        }

        public Guid Guid { get; set; }

        public Guid HierarchyLink { get; set; }

        public string Name { get; set; }

        public string Denotation { get; set; }

        public AssemblyItem Parent { get; set; }

        public ICollection<AssemblyItem> Children { get; set; }
    }

}
