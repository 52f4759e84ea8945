/*
 * Turns server response parts, or reference objects that are already loaded, into an EntitySet.
 * The constructor builds one EntitySet and hands it the _parts list. Each read method then only
 * adds DynamicDataSet parts to that list and returns the same EntitySet, so several read calls on
 * one converter add to the same parts. The object-based Read builds one table whose columns are
 * named by parameter ids as strings and whose rows follow the order of the given objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;
using SelroLia.DOCs.RPC.Client;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Entities.Internal
{
    internal sealed class EntityConverter
    {
        /// <summary>
        /// Parameter ids are compared against these values. Zero and negative ids not listed here
        /// are turned into system parameter types by negation in Read.
        /// </summary>
        private const int NoParameterId = 0;
        private const int ObjectIdParameterId = -2;
        private const int ObjectVersionParameterId = -3;
        private const int ClassParameterId = -13;
        private const int MasterIdParameterId = -14;
        private const int ParentIdParameterId = -15;

        private readonly EntitySet _data;
        /// <summary>
        /// The EntitySet receives this list at construction, so adding to it is how parts reach the
        /// result. No method here removes or clears entries.
        /// </summary>
        private readonly List<DynamicDataSet> _parts = new List<DynamicDataSet>();

        public EntityConverter(
            EntityLoadSettings loadSettings,
            Data.EntityLoadSettings settings,
            ObjectIterator iterator,
            bool canRecursiveLoad,
            bool isSlave,
            RelationLoadSettings.RecursiveLoadDirection loadDirection,
            IReadOnlyCollection<EntityLinkLoadSettings> linkSettingsList,
            ConfigurationSettings configurationSettings = null,
            CancellationToken token = default)
        {
            _data = new EntitySet(loadSettings, settings, configurationSettings, iterator, linkSettingsList, loadDirection, _parts, canRecursiveLoad, isSlave, token);
        }

		public EntitySet Read(ResponseReader<DynamicDataSet> reader)
        {
            // A null reader adds nothing, and the EntitySet is returned with whatever parts it
            // already has.
            if (reader is not null)
            {
                while (reader.MoveNext())
                {
                    _parts.Add(reader.Current);
                }
            }

            return _data;
        }

        /// <summary>
        /// Takes one received part, as the chunk loader reads a response part by part.
        /// </summary>
        public EntitySet ReadPart(DynamicDataSet part)
        {
            _parts.Add(part);

            return _data;
        }

        public async ValueTask<EntitySet> ReadAsync(ResponseReader<DynamicDataSet> reader)
        {
            if (reader is not null)
            {
                while (await reader.MoveNextAsync().ConfigureAwait(false))
                {
                    // This is checked after each awaited part. On cancellation it throws
                    // OperationCanceledException before the current part is added, and parts added
                    // earlier stay in the list.
                    _data.CancellationToken.ThrowIfCancellationRequested();

                    _parts.Add(reader.Current);
                }
            }

            return _data;
        }

        public EntitySet Read(IReadOnlyList<ReferenceObject> objects)
        {
            // The table is named by the id of the entity set's parameter group, read through a
            // cast to DomainObject. RowCount is set to the object count, so a row index equals an
            // object index in every column.
            var dataTable = new DynamicDataTable(((DomainObject) _data.ParameterGroup).Id.ToString())
            {
                RowCount = objects.Count
            };

            var dataSet = new DynamicDataSet(new List<DynamicDataTable> { dataTable });

            // These three columns are always added, whatever the load settings ask for, which is
            // why the loop below skips their ids.
            var objectIdColumn = dataTable.AddInt32Column(ObjectIdParameterId.ToString());
            var objectVersionColumn = dataTable.AddInt32Column(ObjectVersionParameterId.ToString());
            var classColumn = dataTable.AddInt32Column(ClassParameterId.ToString());

            for (int index = 0; index < objects.Count; index++)
            {
                var ro = objects[index];
                objectIdColumn.SetValue(index, ro.Id);
                objectVersionColumn.SetValue(index, ro._baseObject.ObjectInfo.Version);
                classColumn.SetValue(index, ro.Class.Id);
            }

            // For example, if the settings ask for 5, -15 and -2, then 5 is looked up among the
            // one-to-one parameters, -15 gets a parent id column, and -2 is skipped because its
            // column already exists.
            foreach (var parameterId in _data.LoadSettings.GetParametersForSettings())
            {
                if (parameterId == ParentIdParameterId)
                {
                    FillParentIdParameter(dataTable, parameterId, objects);
                    continue;
                }

                if (parameterId == MasterIdParameterId)
                {
                    FillMasterIdParameter(dataTable, parameterId, objects);
                    continue;
                }

                var oneToOneParameters = _data.ParameterGroup.OneToOneParameters;
                ParameterInfo parameter;
                if (parameterId <= 0)
                {
                    if (parameterId == NoParameterId
                        || parameterId == ObjectIdParameterId
                        || parameterId == ObjectVersionParameterId
                        || parameterId == ClassParameterId)
                    {
                        continue;
                    }

                    // Any other non-positive id is negated into a SystemParameterType, so -7 looks
                    // up system type 7.
                    parameter = oneToOneParameters.Find((SystemParameterType)(-parameterId));
                }
                else
                {
                    parameter = oneToOneParameters.Find(parameterId);
                }

                // Ids with no matching one-to-one parameter get no column.
                if (parameter is not null)
                {
                    FillParameter(dataTable, parameterId, parameter, objects);
                }
            }

            // The whole object list becomes a single part that holds a single table.
            _parts.Add(dataSet);

            return _data;
        }

        private static void FillParentIdParameter(DynamicDataTable dataTable, int parameterId, IReadOnlyList<ReferenceObject> objects)
        {
            var column = dataTable.AddInt32Column(parameterId.ToString());
            for (int index = 0; index < objects.Count; index++)
            {
                column.SetValue(index, objects[index]._baseObject.ObjectInfo.ParentId);
            }
        }

        private static void FillMasterIdParameter(DynamicDataTable dataTable, int parameterId, IReadOnlyList<ReferenceObject> objects)
        {
            var column = dataTable.AddInt32Column(parameterId.ToString());
            for (int index = 0; index < objects.Count; index++)
            {
                column.SetValue(index, objects[index].Reference.LinkInfo.Master.Id);
            }
        }

        private static void FillParameter(DynamicDataTable dataTable, int parameterId, ParameterInfo parameterInfo, IReadOnlyList<ReferenceObject> objects)
        {
            int id = parameterInfo.Id;

            // A non-system parameter gets no column when none of the objects has it loaded. System
            // parameters always get a column.
            if (!parameterInfo.IsSystem && objects.All(ro => !ro.ParameterValues.IsLoaded(id)))
            {
                return;
            }

            var column = dataTable.AddColumn(parameterId.ToString(), parameterInfo.GetRealServerType(), parameterInfo.Nullable);
            for (int index = 0; index < objects.Count; index++)
            {
                // Where GetParameter returns null, that object's row is left unset in the column.
                objects[index].ParameterValues.GetParameter(id)?.SetTo(column, index);
            }
        }
    }
}
