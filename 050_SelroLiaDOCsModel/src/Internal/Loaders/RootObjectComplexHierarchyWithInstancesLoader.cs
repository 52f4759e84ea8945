/*
 * Extends the root hierarchy loader to also collect object instances. When the model's load
 * settings have UseInstanceMode on, the reader, count and converter calls go to the server's
 * instance-mode complex-hierarchy methods and a ComplexHierarchyWithInstancesConverter; when it is
 * off, each call falls back to the base loader. During OnLoad the per-object hook records every
 * converted instance by Id, and GetLoadedInstancesData hands out a snapshot of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class RootObjectComplexHierarchyWithInstancesLoader : RootObjectComplexHierarchyLoader
    {
        /// <summary>
        /// Instances keyed by instance Id; a later instance with the same Id overwrites the earlier
        /// one.
        /// </summary>
        private readonly Dictionary<int, ReferenceObjectInstance> _instancesMap = new Dictionary<int, ReferenceObjectInstance>();
        /// <summary>
        /// A lock separate from the base class's private one, guarding only _instancesMap.
        /// </summary>
        private readonly object _lock = new object();

        public RootObjectComplexHierarchyWithInstancesLoader(ReferenceObject @object, LoadSettingsFilter filter) : base(@object, filter)
        {
        }

        public override void Clear()
        {
            base.Clear();
            lock (_lock)
            {
                _instancesMap.Clear();
            }
        }

        protected override void OnLoad(LoadSettings loadSettings, List<ConvertedLinkDataObject> links)
        {
            // The map is emptied and refilled while this lock is held, and the base OnLoad takes
            // the base lock inside it, so GetLoadedInstancesData, which takes this same lock,
            // cannot see a half-filled map.
            lock (_lock)
            {
                _instancesMap.Clear();
                base.OnLoad(loadSettings, links);
            }
        }

        protected override void ProcessConvertLinkDataLoading(LoadSettings loadSettings, ConvertedLinkDataObject linkData)
        {
            // Only entries that carry both an instance and an object are recorded; the instance is
            // given a reference back to its object before it is stored.
            if (linkData is ConvertedLinkDataObjectWithInstance { Instance: not null, Object: not null } convertedLinkData)
            {
                var instance = convertedLinkData.Instance;
                instance.ReferenceObject = convertedLinkData.Object;
                _instancesMap[instance.Id] = instance;
            }
        }

        public override List<ReferenceObjectInstance> GetLoadedInstancesData()
        {
            if (_instancesMap == null)
            {
                return [];
            }

            lock (_lock)
            {
                // Returns a copy made under the lock, so later loads do not change the caller's
                // list.
                return _instancesMap.Values.ToList();
            }
        }

        protected override ResponseReader<DynamicDataSet> GetReader(LoadSettings modelLoadSettings, ObjectLoadSettings settings, ClientCallContext context = null)
        {
            // UseInstanceMode изменился, после того как уже обновился реестр
            if (!modelLoadSettings.UseInstanceMode)
            {
                // Берем обычный лоадер
                return base.GetReader(modelLoadSettings, settings, context);
            }

            // The server is asked about this single object's id, the hierarchy group of the
            // reference's parameter group and this loader's InheritanceLevel, which is 1 for root
            // loaders.
            return Object.Reference.Connection.Server.GetComplexHierarchyObjectsWithInstanceMode(
                Object.Reference.Id,
                Object.Reference.ParameterGroup.HierarchyGroup.Id, 0, settings,
                new List<int> { Object.Id },
                InheritanceLevel, context);
        }

        protected override ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(
            LoadSettings modelLoadSettings, ObjectLoadSettings settings,
            ClientCallContext context = null)
        {
            // UseInstanceMode изменился, после того как уже обновился реестр
            if (!modelLoadSettings.UseInstanceMode)
            {
                // Берем обычный лоадер
                return base.GetReaderAsync(modelLoadSettings, settings, context);
            }

            return Object.Reference.Connection.Server.GetComplexHierarchyObjectsWithInstanceModeAsync(
                Object.Reference.Id,
                Object.Reference.ParameterGroup.HierarchyGroup.Id, 0, settings,
                new List<int> { Object.Id },
                InheritanceLevel, context);
        }

        public override int GetCount(LoadSettings loadSettings)
        {
            // UseInstanceMode изменился, после того как уже обновился реестр
            if (!loadSettings.UseInstanceMode)
            {
                // Берем обычный лоадер
                return base.GetCount(loadSettings);
            }

            // Count uses the same server query shape as GetReader, with load settings created from
            // the model settings through CreateLoadSettings.
            var settings = CreateLoadSettings(loadSettings, -1, 0);
            return Object.Reference.Connection.Server.GetComplexHierarchyObjectsWithInstanceModeCount(
                Object.Reference.Id,
                Object.Reference.ParameterGroup.HierarchyGroup.Id, 0, settings,
                new List<int> { Object.Id },
                InheritanceLevel);
        }

        public override async ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default)
        {
            // UseInstanceMode изменился, после того как уже обновился реестр
            if (!loadSettings.UseInstanceMode)
            {
                // Берем обычный лоадер
                return await base.GetCountAsync(loadSettings, token).ConfigureAwait(false);
            }

            // Same as GetCount but asynchronous, with the token passed to both settings creation
            // and the server call.
            var settings = await CreateLoadSettingsAsync(loadSettings, -1, 0, token).ConfigureAwait(false);
            return await Object.Reference.Connection.Server.GetComplexHierarchyObjectsWithInstanceModeCountAsync(
                Object.Reference.Id,
                Object.Reference.ParameterGroup.HierarchyGroup.Id, 0, settings,
                new List<int> { Object.Id },
                InheritanceLevel, token).ConfigureAwait(false);
        }

        protected override ComplexHierarchyConverter CreateConverter(LoadSettings loadSettings, CancellationToken token = default)
        {
            // Изменился UseInstanceMode в модели
            if (!loadSettings.UseInstanceMode)
            {
                // Берем обычный
                return base.CreateConverter(loadSettings, token);
            }

            // IsRoot, which this loader family fixes to true, is passed to the converter along
            // with the reference and settings.
            return new ComplexHierarchyWithInstancesConverter(Object.Reference, loadSettings, IsRoot, token);
        }
    }
}
