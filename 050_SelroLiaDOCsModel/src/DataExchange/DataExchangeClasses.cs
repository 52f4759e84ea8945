/*
 * Holds the class section of a data exchange file: class objects, per-class group settings,
 * int-to-Guid maps for external parameter groups, parameters, classes and class keys, and nested
 * DataExchangeClasses sections kept in SlaveGroupsClasses. Each collection is a private list or
 * dictionary that internal code fills through the Get* accessors, while public callers read the
 * same instances through read-only wrappers created once in the constructor. GetClass translates
 * an integer class id to its Guid and back. Both lookup maps are built lazily on first use by
 * merging _classesKeys with the Id and Guid of each class object.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeClasses : DataExchangeExternalObjects
    {
        /// <summary>
        /// Cached id-to-Guid lookup, built on the first GetClass(int) call and never rebuilt, so
        /// ids added to _classesKeys or _classes after that call are not found.
        /// </summary>
        private Dictionary<int, Guid> _classesIdMap;
        /// <summary>
        /// Cached Guid-to-id lookup with the same rule: built on the first GetClass(Guid) call and
        /// never rebuilt.
        /// </summary>
        private Dictionary<Guid, int> _classesGuidMap;
        private readonly List<DataExchangeClassObject> _classes = new List<DataExchangeClassObject>();
        private readonly List<DataExchangeClassGroupSettings> _groupSettings = new List<DataExchangeClassGroupSettings>();
        private readonly Dictionary<int, Guid> _externalParameterGroups = new Dictionary<int, Guid>();
        private readonly Dictionary<int, Guid> _externalParameters = new Dictionary<int, Guid>();
        private readonly Dictionary<int, Guid> _externalClasses = new Dictionary<int, Guid>();
        private readonly Dictionary<int, Guid> _classesKeys = new Dictionary<int, Guid>();
        private readonly List<DataExchangeClasses> _slaveGroupsClasses = new List<DataExchangeClasses>();

        internal DataExchangeClasses(DataExchangeFile file)
            : base(file)
        {
            // The wrappers view the live lists and dictionaries rather than copies, so items added
            // later through the internal accessors show through the public properties.
            this.Classes = _classes.AsReadOnly();
            this.GroupSettings = _groupSettings.AsReadOnly();
            this.ExternalParameterGroups = new ReadOnlyDictionary<int, Guid>(_externalParameterGroups);
            this.ExternalParameters = new ReadOnlyDictionary<int, Guid>(_externalParameters);
            this.ExternalClasses = new ReadOnlyDictionary<int, Guid>(_externalClasses);
            this.ClassesKeys = new ReadOnlyDictionary<int, Guid>(_classesKeys);
            this.SlaveGroupsClasses = _slaveGroupsClasses.AsReadOnly();
        }

        public ReadOnlyCollection<DataExchangeClassObject> Classes { get; }

        public ReadOnlyCollection<DataExchangeClassGroupSettings> GroupSettings { get; }

        public ReadOnlyDictionary<int, Guid> ExternalParameterGroups { get; }

        public ReadOnlyDictionary<int, Guid> ExternalParameters { get; }

        public ReadOnlyDictionary<int, Guid> ExternalClasses { get; }

        public ReadOnlyDictionary<int, Guid> ClassesKeys { get; }

        public ReadOnlyCollection<DataExchangeClasses> SlaveGroupsClasses { get; }

        public Guid GetClass(int classId)
        {
            // An unknown id yields Guid.Empty rather than an exception.
            return (_classesIdMap ?? (_classesIdMap = CreateClassesIdMap())).TryGetValue(classId, out Guid classGuid) ? classGuid : default;
        }

        public int GetClass(Guid classGuid)
        {
            // An unknown Guid yields 0 rather than an exception.
            return (_classesGuidMap ?? (_classesGuidMap = CreateClassesGuidMap())).TryGetValue(classGuid, out int classId) ? classId : 0;
        }
        
        private Dictionary<int, Guid> CreateClassesIdMap()
        {
            // Entries from _classesKeys go in first with Add, then class objects write with the
            // indexer, so a class object wins when ids collide; for example, a key entry 5 to A
            // and a class object with Id 5 and Guid B leave 5 mapped to B.
            Dictionary<int, Guid> map = new Dictionary<int, Guid>(_classesKeys.Count + _classes.Count);

            foreach (KeyValuePair<int, Guid> i in _classesKeys)
            {
                map.Add(i.Key, i.Value);
            }

            foreach (DataExchangeClassObject i in _classes)
            {
                map[i.Id] = i.Guid;
            }

            return map;
        }

        private Dictionary<Guid, int> CreateClassesGuidMap()
        {
            Dictionary<Guid, int> map = new Dictionary<Guid, int>(_classesKeys.Count + _classes.Count);

            // Both loops use the indexer, so a Guid listed more than once keeps the last id
            // written, and class objects override _classesKeys entries.
            foreach (KeyValuePair<int, Guid> i in _classesKeys)
            {
                map[i.Value] = i.Key;
            }

            foreach (DataExchangeClassObject i in _classes)
            {
                map[i.Guid] = i.Id;
            }

            return map;
        }

        /// <summary>
        /// Returns the backing list itself so the loader can fill it. Additions appear in Classes
        /// at once but reach GetClass only if they are made before its first call.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeClassObject> GetClasses()
        {
            return _classes;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeClassGroupSettings> GetGroupSettings()
        {
            return _groupSettings;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Dictionary<int, Guid> GetExternalParameterGroups()
        {
            return _externalParameterGroups;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Dictionary<int, Guid> GetExternalParameters()
        {
            return _externalParameters;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Dictionary<int, Guid> GetExternalClasses()
        {
            return _externalClasses;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Dictionary<int, Guid> GetClassesMap()
        {
            return _classesKeys;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeClasses> GetSlaveGroupsClasses()
        {
            return _slaveGroupsClasses;
        }
    }
}
