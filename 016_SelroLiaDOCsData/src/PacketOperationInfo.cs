/*
 * Records which objects a packet operation touches, grouped by group id, and keeps directly
 * affected objects apart from dependent ones. Callers fill it through AddObject, which also marks
 * the groups whose children must be reloaded fresh. They then query the group ids, the objects of
 * a group with or without dependents, and whether a group's children need restoring.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data
{
    [DebuggerDisplay("{ToLogString()}")]
    [DataContract]
    public class PacketOperationInfo : IToLogString
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual Dictionary<int, HashSet<int>> Objects { get; set; } = new Dictionary<int, HashSet<int>>();

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual Dictionary<int, HashSet<int>> DependentObjects { get; set; } = new Dictionary<int, HashSet<int>>();

        /// <summary>
        /// Если по объекту выполняется операция фиксирования его редакции (publish),
        /// то по умалчанию клиент должен загружать ссылки объекта в 'свежем' состояния,
        /// а не в то, в котором ссылки находились на момент загрузки требуемого DataObject
        /// </summary>
        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual HashSet<int> RestoreChildren { get; set; } = new HashSet<int>();

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual Dictionary<int, HashSet<int>> LoadParametersMap { get; set; }

        public ICollection<int> GetParameterGroups()
        {
            // Without dependents, the Objects key collection itself is returned rather than a
            // copy. Otherwise a new set merges both key sets, so a group present in both appears
            // once.
            if (DependentObjects.Count == 0)
                return Objects.Keys;

            var result = new HashSet<int>(Objects.Count + DependentObjects.Count);
            result.AddRange(Objects.Keys);
            result.AddRange(DependentObjects.Keys);
            return result;
        }

        /// <summary>
        /// Only Objects is checked: a packet whose groups all hold empty sets, or that holds only
        /// dependent objects, counts as empty.
        /// </summary>
        public bool IsEmpty => Objects.Count == 0 || Objects.Values.All(objects => objects.Count == 0);

        public HashSet<int> GetGroupObjects(int groupId, bool withDependentObjects = true)
        {
            Objects.TryGetValue(groupId, out var result);

            // When no merge is needed, the stored set itself is returned, so changes to it affect
            // this instance; a merge builds a new set. A group found in neither map throws
            // ArgumentException.
            if (withDependentObjects &&
                DependentObjects.TryGetValue(groupId, out var dependentObjects) &&
                dependentObjects?.Count > 0)
            {
                result = result == null ? dependentObjects : result.Union(dependentObjects).ToHashSet();
            }

            return result ?? throw new System.ArgumentException(nameof(groupId));
        }

        public void AddObject(int groupId, int objectId, bool isDependentObject = false, Dictionary<int, bool> restoreChildrenForGroups = null)
        {
            var store = isDependentObject ? DependentObjects : Objects;
            if (!store.TryGetValue(groupId, out var objects))
            {
                store.Add(groupId, objects = new HashSet<int>());

                // The restore flag is looked up only when the group is first created in this
                // store. So AddObject(3, 10, false, {3: true}) adds 3 to RestoreChildren, and
                // later calls for group 3 do not check again.
                var restore = false;
                if (restoreChildrenForGroups?.TryGetValue(groupId, out restore) == true && restore)
                    RestoreChildren.Add(groupId);
            }
            objects.Add(objectId);
        }

        public bool NeedRestoreChildren(int groupId)
        {
            return RestoreChildren.Contains(groupId);
        }

        public string ToLogString()       
        {
            // Only Objects is logged; dependent objects and restore flags are left out.
            var objects = ObjectToStringConverter.Convert(Objects.Select(p => $"[GroupId:{p.Key}: Objects:{ObjectToStringConverter.Convert(p.Value)}]"));

            return $"{nameof(PacketOperationInfo)}: {objects}";
        }
    }
}
