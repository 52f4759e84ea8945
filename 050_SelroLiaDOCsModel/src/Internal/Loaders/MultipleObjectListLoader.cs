/*
 * Loads the objects reached through one relation for many master objects with a single server
 * request, then hands each master its share. FillObjectCollections first builds ObjectCollections,
 * keyed by master id, with one RelationObjects entry for each master that has the relation. Load
 * or LoadAsync then fetches the linked rows, the nested Converter sorts each row into the entries
 * for its master id, and Convert pushes each entry's objects into that relation's own
 * ObjectListLoader. GetCount and GetCountAsync use the same request parameters but only ask the
 * server for a count.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Exceptions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Children;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class MultipleObjectListLoader : MultipleRelationLoader
    {
        public MultipleObjectListLoader(IEnumerable<ReferenceObject> rootObjects, ParameterGroup objectList,
            IEnumerable<DesktopObject> masterObjects, List<int> pathToRoot) : base(rootObjects, objectList, masterObjects, pathToRoot)
        {
        }

        protected override bool LoadRelations => false;

        /// <summary>
        /// Runs once per loader: a non-empty ObjectCollections means it was already filled, and it
        /// is reused. A master whose ToMany links lack Relation gets no entry, so the Converter
        /// drops any rows returned for it. A master id seen twice gets two entries under one key,
        /// and both entries receive every row for that id.
        /// </summary>
        private void FillObjectCollections()
        {
            if (ObjectCollections.Count > 0)
                return;

            foreach (var rootObject in MasterObjects)
            {
                var relation = rootObject.Links.ToMany.Find(Relation);
                if (relation is null) continue;
                if (!ObjectCollections.TryGetValue(rootObject.Id, out var objects))
                    objects = ObjectCollections[rootObject.Id] = new List<RelationObjects>();

                objects.Add(new RelationObjects(relation));
            }
        }

        /// <summary>
        /// Groups root objects by class and keeps only the classes whose relations include
        /// Relation, so objects of other classes are left out.
        /// </summary>
        protected sealed override IEnumerable<IGrouping<ClassObject, ReferenceObject>> GetMasterObjectGroups()
            => RootObjects
                .GroupBy(obj => obj.Class)
                .Where(g => g.Key.GetRelations().Contains(Relation));

        public override int GetCount(LoadSettings loadSettings)
        {
            // Without request parameters the count is zero and no server call is made.
            var parameters = GetOptimizeRequestParameters(false);
            if (parameters is null)
                return 0;

            var settings = CreateLoadSettings(loadSettings, -1, 0);
            return Relation.Connection.Server.GetLinkedObjectsCount(
                Relation.Id, false, settings, parameters.MasterIds, parameters.PathToRoot);
        }

        public override async ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default)
        {
            var parameters = GetOptimizeRequestParameters(false);
            if (parameters is null)
                return 0;

            var settings = await CreateLoadSettingsAsync(loadSettings, -1, 0, token).ConfigureAwait(false);
            return await Relation.Connection.Server.GetLinkedObjectsCountAsync(
                Relation.Id, false, settings, parameters.MasterIds, parameters.PathToRoot, token).ConfigureAwait(false);
        }

        public List<ReferenceObject> Load(LoadSettings loadSettings, bool loadPrototypes)
        {
            var parameters = GetOptimizeRequestParameters(false);
            if (parameters is null)
                return new List<ReferenceObject>();

            FillObjectCollections();

            var settings = CreateLoadSettings(loadSettings, -1, 0);

            settings.Filter = null; // фильтр для списков не требуется

            // Prototype mode asks explicitly for normal objects, and loadPrototypes adds
            // prototypes as well, so setting both flags requests both states.
            if (loadSettings._prototypeMode)
                settings.AddState(ReferenceDataObject.States.Normal);

            if (loadPrototypes)
                settings.AddState(ReferenceDataObject.States.Prototype);

            using var converter = new Converter(loadSettings, this);
            using var linkInfo = Relation.Connection.Server.GetLinkedObjects(
                Relation.Id, false, settings, parameters.MasterIds, parameters.PathToRoot);

            converter.Read(linkInfo);

            return Convert(loadSettings, parameters, converter);
        }

        public async ValueTask<List<ReferenceObject>> LoadAsync(LoadSettings loadSettings, bool loadPrototypes, CancellationToken token)
        {
            var parameters = GetOptimizeRequestParameters(false);
            if (parameters is null)
                return new List<ReferenceObject>();

            FillObjectCollections();

            var settings = await CreateLoadSettingsAsync(loadSettings, -1, 0, token).ConfigureAwait(false);

            settings.Filter = null; // фильтр для списков не требуется

            if (loadSettings._prototypeMode)
                settings.AddState(ReferenceDataObject.States.Normal);

            if (loadPrototypes)
                settings.AddState(ReferenceDataObject.States.Prototype);

            using var converter = new Converter(loadSettings, this, token);
            using var linkInfo = await Relation.Connection.Server.GetLinkedObjectsAsync(
                Relation.Id, false, settings, parameters.MasterIds, parameters.PathToRoot, token).ConfigureAwait(false);

            await converter.ReadAsync(linkInfo).ConfigureAwait(false);

            return Convert(loadSettings, parameters, converter);
        }

        /// <summary>
        /// Returns every distributed object in one flat list whose capacity is sized from the
        /// converter's loaded count. For example, if masters 5 and 7 both hold the relation and
        /// rows come back with 3 objects for master 5 and 1 for master 7, entry 5 gets 3 objects
        /// and entry 7 gets 1. Each entry is set into its own list loader, and the result holds 4
        /// objects.
        /// </summary>
        private List<ReferenceObject> Convert(LoadSettings loadSettings, RequestParameters parameters, Converter converter)
        {
            var result = new List<ReferenceObject>(converter.CountLoaded);
            if (parameters.MasterIds.Count > MaxMasterIds)
                Distinct();

            foreach (var relation in ObjectCollections.Values.SelectMany(list => list))
            {
                // Each entry's LinkInfo must be a OneToManyTable and its list loader must be an
                // ObjectListLoader; otherwise these casts throw InvalidCastException.
                var linkInfo = (OneToManyTable) relation.LinkInfo;
                // An entry flagged as empty only marks its link table as holding no objects and
                // adds nothing to the result.
                if (relation.IsEmptyObjects)
                {
                    linkInfo.SetEmptyObjects();
                    continue;
                }

                linkInfo.ClearKeys();
                ((ObjectListLoader)relation.RelationReference.Objects._loader).SetObjects(relation.Objects, loadSettings);
                result.AddRange(relation.Objects);
            }

            return result;
        }

        /// <summary>
        /// Converts rows for the owner's relation. There is no parent object at construction; the
        /// parent is set for each entry inside ConvertObject.
        /// </summary>
        private sealed class Converter : ObjectConverter
        {
            private readonly MultipleObjectListLoader _owner;

            public Converter(LoadSettings loadSettings, MultipleObjectListLoader owner, CancellationToken token = default) : base(null, loadSettings, token)
            {
                _owner = owner;
            }

            protected override bool LoadRelations => false;

            protected sealed override int GetReferenceId(DynamicDataSet part)
                => _owner.Relation.Id;

            /// <summary>
            /// Converts the row once for each RelationObjects entry of the row's master id, with
            /// that entry's root as the parent object. Instances that are null, or that the root's
            /// link info reports as removed, are dropped. Returns the last instance kept, or null
            /// if the master id has no entries or nothing was kept.
            /// </summary>
            protected override ReferenceObject ConvertObject(DynamicDataSet dataSet, ObjectsMapping table, int row)
            {
                ReferenceObject result = null;
                if (!_owner.ObjectCollections.TryGetValue(table.GetMasterId(row), out var values))
                    return null;

                foreach (var value in values)
                {
                    _parentObject = value.RelationReference.Root;
                    var instance = base.ConvertObject(dataSet, table, row);
                    if (instance is null || _parentObject.Reference.LinkInfo.IsObjectRemoved(instance))
                        continue;

                    value.Objects.Add(instance);
                    result = instance;
                }
                return result;
            }
        }
    }
}
