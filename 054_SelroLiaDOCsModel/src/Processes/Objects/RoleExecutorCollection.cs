/*
 * Holds role-to-user pairs in a HashSet that is created on first use. The indexer finds an item
 * whose role equals the given role and creates an item with no user when none is found, so a read
 * can grow the collection. Add relies on the item type's own equality: when the set already holds
 * an equal item, the user is assigned through the indexer instead of being stored twice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Objects
{
    public class RoleExecutorCollection : ICollection<RoleExecutorCollectionItem>
    {
        private HashSet<RoleExecutorCollectionItem> _hash;

        /// <summary>
        /// All members go through this property rather than the field, so the set exists before any
        /// call uses it.
        /// </summary>
        protected HashSet<RoleExecutorCollectionItem> Hash
        {
            get
            {
                return _hash ?? (_hash = new HashSet<RoleExecutorCollectionItem>());
            }
        }

        public int Count
        {
            get { return Hash.Count; }
        }

        public bool IsReadOnly
        {
            // HashSet reports false here, so the collection is writable.
            get { return ((ICollection<RoleExecutorCollectionItem>)Hash).IsReadOnly; }
        }

        /// <summary>
        /// Reading a role that is not present adds an item for it with a null user, which raises
        /// Count by one.
        /// </summary>
        public User this[UserReferenceObject role]
        {
            get
            {
                return GetExecutorItem(role).User;
            }
            set
            {
                GetExecutorItem(role).User = value;
            }
        }

        public void Add(RoleExecutorCollectionItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            // HashSet.Add returns false when an equal item is already stored; that user is then
            // written to the item found for the role.
            if (!Hash.Add(item))
            {
                this[item.Role] = item.User;
            }
        }

        public void Add(UserReferenceObject role, User user)
        {
            Add(new RoleExecutorCollectionItem(role, user));
        }

        public void Clear()
        {
            Hash.Clear();
        }

        public bool Contains(RoleExecutorCollectionItem item)
        {
            return Hash.Contains(item);
        }

        public void CopyTo(RoleExecutorCollectionItem[] array, int arrayIndex)
        {
            Hash.CopyTo(array, arrayIndex);
        }

        public bool Remove(RoleExecutorCollectionItem item)
        {
            return Hash.Remove(item);
        }

        public bool Remove(UserReferenceObject role)
        {
            // Uses Equals here as in GetExecutorItem; a missing role passes
            // null to Remove, which returns false.
            return Remove(Hash.FirstOrDefault(re => re.Role.Equals(role)));
        }

        private RoleExecutorCollectionItem GetExecutorItem(UserReferenceObject role)
        {
            // Uses Equals so that an equal role that is a different object still matches.
            var item = Hash.FirstOrDefault(re => Equals(re.Role, role));

            if (item == null)
            {
                // The new item is added through Add, which rejects a null item with
                // ArgumentNullException.
                item = new RoleExecutorCollectionItem(role, null);
                Add(item);
            }

            return item;
        }

        public IEnumerator<RoleExecutorCollectionItem> GetEnumerator()
        {
            return Hash.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return Hash.GetEnumerator();
        }

        public override string ToString()
        {
            return $"Count: {Count}";
        }
    }
}
