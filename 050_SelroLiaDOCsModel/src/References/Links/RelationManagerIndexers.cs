/*
 * Public lookups of a link by group object, Guid or numeric id, all routed to the private Find
 * overloads and creating the link on first use. The indexers throw ArgumentException for a group
 * the manager lacks, while Find returns null.
 */
namespace SelroLia.DOCs.Model.References.Links
{
    using SelroLia.DOCs.Model.Structure;

    using System;

    partial class RelationManager<T>
        where T : LinkInfo
    {
        #region Индексаторы

        public T this[ParameterGroup linkGroup]
        {
            get { return Find(linkGroup, true); }
        }

        public T this[Guid linkGroupGuid]
        {
            get { return Find(linkGroupGuid, true); }
        }

        public T this[int linkGroupId]
        {
            get { return Find(linkGroupId, true); }
        }

        #endregion

        #region Методы

        /// <summary>
        /// A null group still throws ArgumentNullException here.
        /// </summary>
        public T Find(ParameterGroup linkGroup)
        {
            return Find(linkGroup, false);
        }

        public T Find(Guid linkGroupGuid)
        {
            return Find(linkGroupGuid, false);
        }

        public T Find(int linkGroupId)
        {
            return Find(linkGroupId, false);
        }

        #endregion
    }
}
