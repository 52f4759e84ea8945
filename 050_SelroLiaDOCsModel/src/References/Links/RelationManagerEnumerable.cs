/*
 * Enumerates a manager's links by walking its LinkGroups and fetching each through the throwing
 * indexer. Iterating therefore builds and caches a link for every group, not just those already
 * present. ReloadAll relies on this to call Clear(false) on every link.
 */
namespace SelroLia.DOCs.Model.References.Links
{
    using System.Collections;
    using System.Collections.Generic;

    partial class RelationManager<T> : IEnumerable<T>
        where T : LinkInfo
    {
        #region Интерфейс IEnumerable<LinkInfo>

        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this, LinkGroups.GetEnumerator());
        }

        #endregion

        #region Класс Enumerator

        private class Enumerator : IEnumerator<T>
        {
            private readonly RelationManager<T> _owner;
            private readonly IEnumerator<Structure.ParameterGroup> _linkGroup;

            public Enumerator(RelationManager<T> owner, IEnumerator<Structure.ParameterGroup> linkGroup)
            {
                _owner = owner;
                _linkGroup = linkGroup;
            }

            public T Current
            {
                // A null group yields null; otherwise the indexer creates the link if needed.
                get { return _linkGroup.Current != null ? _owner[_linkGroup.Current] : null; }
            }

            public void Dispose()
            {
                _linkGroup.Dispose();
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                // Position and end of iteration come entirely from the group enumerator.
                return _linkGroup.MoveNext();
            }

            public void Reset()
            {
                _linkGroup.Reset();
            }
        }

        #endregion
    }

    partial class RelationManager<T> : IEnumerable
    {
        #region Интерфейс IEnumerable

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Методы

        /// <summary>
        /// Runs through the enumerator, so links for every group are created first and then
        /// cleared.
        /// </summary>
        public void ReloadAll()
        {
            foreach (var relation in this)
                relation.Clear(false);
        }

        #endregion
    }
}
