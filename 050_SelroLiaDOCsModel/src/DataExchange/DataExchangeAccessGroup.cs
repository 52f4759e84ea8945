/*
 * Named access group with a type id, a system object type and six integer id lists: allowed
 * commands, forbidden commands, references, objects, stages and links. Each list is private, and
 * the constructor wraps it once with AsReadOnly, so public readers get a live view they cannot
 * change through. Code in the assembly fills the lists through the internal Get methods. Those
 * methods hand back the same List instance, so additions appear at once in the matching public
 * collection.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeAccessGroup : DataExchangeNameObject
    {
        private readonly List<int> _allowedCommands = new List<int>();
        private readonly List<int> _forbiddenCommands = new List<int>();
        private readonly List<int> _references = new List<int>();
        private readonly List<int> _objects = new List<int>();
        private readonly List<int> _stages = new List<int>();
        private readonly List<int> _links = new List<int>();

        /// <summary>
        /// The fields are readonly and each is wrapped only here, so every view stays bound to its
        /// list for the object's lifetime.
        /// </summary>
        internal DataExchangeAccessGroup()
        {
            AllowedCommands = _allowedCommands.AsReadOnly();
            ForbiddenCommands = _forbiddenCommands.AsReadOnly();
            References = _references.AsReadOnly();
            Objects = _objects.AsReadOnly();
            Stages = _stages.AsReadOnly();
            Links = _links.AsReadOnly();
        }

        public int TypeId { get; internal set; }

        public SystemObjectType SystemType { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> AllowedCommands { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> ForbiddenCommands { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> References { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> Objects { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> Stages { get; }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> Links { get; }

        /// <summary>
        /// Returns the backing list itself, not a copy; AggressiveInlining only asks the JIT to
        /// inline this accessor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<int> GetAllowedCommands() => _allowedCommands;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<int> GetForbiddenCommands() => _forbiddenCommands;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<int> GetReferences() => _references;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<int> GetObjects() => _objects;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<int> GetStages() => _stages;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<int> GetLinks() => _links;
    }
}
