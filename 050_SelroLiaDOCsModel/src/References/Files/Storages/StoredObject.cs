/*
 * Snapshot of a file reference object for the move code: its id, its checkout state, whether it
 * has a file body, and a display name function. The flags are fixed at construction, while
 * ToString calls the delegate each time.
 */
using System;

namespace SelroLia.DOCs.Model.References.Files.Storages
{
    internal class StoredObject
    {
        private readonly Func<string> _getDisplayName;

        public StoredObject(
            int id, 
            bool isCheckedOutByCurrentUser, 
            bool hasFileBody,
            Func<string> getDisplayName)
        {
            // The raw int is wrapped so the repository lookup receives a typed ObjectId.
            Id = new ObjectId(id);
            IsCheckedOutByCurrentUser = isCheckedOutByCurrentUser;
            HasFileBody = hasFileBody;
            _getDisplayName = getDisplayName;
        }

        public ObjectId Id { get; }

        public bool IsCheckedOutByCurrentUser { get; }

        public bool HasFileBody { get; }

        public override string ToString()
        {
            return _getDisplayName.Invoke();
        }
    }
}
