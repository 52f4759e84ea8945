/*
 * Keeps an ordered, duplicate-free list of reference objects from one parameter group, with a
 * dictionary by comparison key mirroring the list. Callers reorder it with Add, InsertAt, Remove,
 * RemoveAt, Swap and UpdatePositions, and the first item serves as the baseline. GetDiff loads
 * each object's rule parameters and relations. It then compares the first object with every object
 * in list order, including itself, returning one result per object. Settings are created lazily
 * from the group's default visible parameter when none were set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.ObjectsComparison.ComparisonRules;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.ObjectsComparison
{
    public class ObjectsForComparisonStorage
    {
        /// <summary>
        /// Maps comparison key to stored object for duplicate checks and lookups. Add and
        /// UpdatePositions rebuild it from _list before using it.
        /// </summary>
        private readonly Dictionary<string, ReferenceObject> _dictionary;

        private List<ReferenceObject> _list;

        private ObjectsComparisonSettings _settings;

        public ObjectsForComparisonStorage(ParameterGroup pg)
        {
            _list = new List<ReferenceObject>();
            _dictionary = new Dictionary<string, ReferenceObject>();
            ReferenceGroup = pg;
        }

        public ParameterGroup ReferenceGroup { get; }
        
        public Guid ReferenceGuid
        {
            get => ReferenceGroup.Guid;
        }

        public IReadOnlyList<ReferenceObject> ObjectsForComparison
        {
            get => _list;
        }

        public bool NeedToCompare { get; private set; }

        public void Add(ReferenceObject referenceObject)
        {
            // Objects from another parameter group are ignored without error.
            if (referenceObject.Reference.ParameterGroup != ReferenceGroup)
                return;

            var key = referenceObject.GetComparisonKey();
            // The rebuild makes the duplicate check use the stored objects' current keys.
            // Dictionary.Add inside RegenerateKeys throws ArgumentException if two stored objects
            // now share a key.
            RegenerateKeys();

            if (_dictionary.ContainsKey(key))
                return;

            _list.Add(referenceObject);
            _dictionary.Add(key, referenceObject);
        }

        /// <summary>
        /// Unlike Add, this neither checks the parameter group nor rebuilds keys. List.Insert
        /// throws for an index outside 0..Count.
        /// </summary>
        public void InsertAt(int index, ReferenceObject referenceObject)
        {
            var key = referenceObject.GetComparisonKey();
            if (_dictionary.ContainsKey(key))
                return;


            _list.Insert(index, referenceObject);
            _dictionary.Add(key, referenceObject);
        }

        public void Remove(ReferenceObject referenceObject)
        {
            var key = referenceObject.GetComparisonKey();

            // The match is by key rather than by reference, so a different instance with an equal
            // key removes the stored one. An unmatched key leaves both collections unchanged.
            var index = -1;
            for (var i = 0; i < _list.Count; i++)
            {
                var item = _list[i];
                if (item.GetComparisonKey().Equals(key))
                {
                    index = i;
                    break;
                }
            }

            if (index == -1)
                return;

            _list.RemoveAt(index);
            _dictionary.Remove(key);
        }

        public void RemoveAt(int index)
        {
            // Indexes outside the list are ignored.
            if (index >= _list.Count || index < 0)
                return;

            var removingItem = _list[index];
            _list.RemoveAt(index);
            _dictionary.Remove(removingItem.GetComparisonKey());
        }

        public void Swap(int firstIndex, int secondIndex)
        {
            // An index of -1 or one past the end is ignored. Only the order changes, so the
            // dictionary needs no update.
            if (firstIndex == -1 || secondIndex == -1)
                return;

            if (firstIndex >= _list.Count || secondIndex >= _list.Count)
                return;

            var secondItem = _list[secondIndex];
            var firstItem = _list[firstIndex];
            _list[firstIndex] = secondItem;
            _list[secondIndex] = firstItem;
        }

        public void SetSettings(ObjectsComparisonSettings settings)
        {
            _settings = settings;
        }

        public ObjectsComparisonSettings GetSettings()
        {
            // The default is built on first request and then reused.
            if (_settings == null)
                CreateDefaultSettings();

            return _settings;
        }

        public Task<IList<IObjectNode>> GetDiffAsync(CancellationToken token)
        {
            // Runs on the thread pool. The token is checked before each object is loaded and
            // before each comparison.
            return Task.Run(() => GetDiff(token), token);
        }

        public IList<IObjectNode> GetDiff()
        {
            return GetDiff(CancellationToken.None);
        }

        /// <summary>
        /// Positions are 1-based. For example, positions[i] = 1 moves referenceObjects[i] to the
        /// front. A moved object trades places with the item in its target slot; other slots keep
        /// their current item. An object that is not stored throws InvalidOperationException.
        /// </summary>
        public void UpdatePositions(ReferenceObject[] referenceObjects, int[] positions)
        {
            if (_list.Count == 0)
                return;

            // The work is done on a copy so the old first item is still known afterwards. Example:
            // list [A,B,C] with referenceObjects [C] and positions [1]. C sits at index 2, so slot
            // 2 takes A and slot 0 takes C, giving [C,B,A].
            var listNew = new ReferenceObject[_list.Count];
            _list.CopyTo(listNew);
            var left = listNew[0];

            RegenerateKeys();

            for (var i = 0; i < referenceObjects.Length; i++)
            {
                // The lookup by key returns the stored instance, so a caller may pass an equal-key
                // copy. An unknown key throws.
                _dictionary.TryGetValue(referenceObjects[i].GetComparisonKey(), out var referenceObject);

                var target = referenceObject ?? throw new InvalidOperationException(string.Format(Strings.Messages.OneOfComparisonObjectsIsMissing,
                                                                        referenceObjects[i],
                                                                        referenceObjects[i].Guid,
                                                                        referenceObjects[i].SystemFields.Version));
                // The index is found by reference in the copy, so it reflects swaps made earlier
                // in this loop.
                var current = Array.IndexOf(listNew, target);
                listNew[current] = listNew[positions[i] - 1];
                listNew[positions[i] - 1] = target;
            }

            _list = listNew.ToList();
            var right = _list[0];

            // Set to true only when the baseline changes, because GetDiff compares everything
            // against item 0. In the example above, A becomes C, so it is true.
            NeedToCompare = !left.GetComparisonKey().Equals(right.GetComparisonKey());
        }

        private void RegenerateKeys()
        {
            // Dictionary.Add throws if two stored objects produce the same key.
            _dictionary.Clear();

            foreach (var objectForComparison in _list)
            {
                var key = objectForComparison.GetComparisonKey();
                _dictionary.Add(key, objectForComparison);
            }
        }

        private IList<IObjectNode> GetDiff(CancellationToken token)
        {
            IList<IObjectNode> results = new List<IObjectNode>();

            var comparer = new ObjectsEqualityComparer();
            // An empty list yields an empty result without loading settings.
            if (ObjectsForComparison.Count == 0)
                return results;

            var leftNode = new ObjectNode(ObjectsForComparison[0]);

            var settings = GetSettings();
            // Only parameter rules exactly one level below a root parameter group rule are
            // collected. Parameter rules directly under the root or nested deeper are not loaded
            // by these Guids.
            var guids = settings.ComparisonRules.ChildrenRules
                .OfType<ParameterGroupRule>()
                .SelectMany(pg => pg.ChildrenRules.OfType<ParameterRule>())
                .Select(pr => pr.Guid)
                .ToList();

            token.ThrowIfCancellationRequested();
            // _settings is non-null here because GetSettings above creates it when missing.
            var loadSettings = CreateLoadSettings(ReferenceGroup, _settings.ComparisonRules.ChildrenRules.OfType<RelationRule>());
            // Every object is loaded before any comparison starts, so the baseline is complete
            // when it is compared.
            foreach (var objectForComparison in ObjectsForComparison)
            {
                token.ThrowIfCancellationRequested();
                objectForComparison.Load(guids);
                RelationTree.Load(objectForComparison, loadSettings, true, false, References.RelationLoadSettings.RecursiveLoadDirection.NotLoad, null);
            }

            foreach (var objectForComparison in ObjectsForComparison)
            {
                token.ThrowIfCancellationRequested();
                // The first comparison is the baseline against itself, so results line up by index
                // with ObjectsForComparison.
                var diff = comparer.GetDiff(leftNode, new ObjectNode(objectForComparison), settings);
                results.Add(diff);
            }

            return results;
        }

        private void CreateDefaultSettings()
        {
            _settings = new ObjectsComparisonSettings();
            // The default rule set holds a single rule, built for the group's default visible
            // parameter.
            _settings.Add(ComparisonRuleFactory.Create(ReferenceGroup.DefaultVisibleParameter));
        }

        private LoadSettings CreateLoadSettings(ParameterGroup parameterGroup, IEnumerable<RelationRule> relationRules)
        {
            var loadSettings = new LoadSettings(parameterGroup);
            // Loads all of the group's parameters, plus whatever each relation rule adds for its
            // relations.
            loadSettings.AddAllParameters();

            foreach (var rule in relationRules)
            {
                rule.AddToLoadSettings(loadSettings, parameterGroup);
            }

            return loadSettings;
        }
    }
}
