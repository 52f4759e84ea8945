/*
 * Holds the one-to-one parameter values of a reference object, taking the parameter set from the
 * object's class or, when it has none, from its reference's parameter group. Non-system values are
 * loaded from the server on demand, keyed by reference id, object id, object version and parameter
 * id. System values come from the object's system fields. Before saving, missing values can be
 * filled with defaults and others cleared, and loaded writable values are copied into the server
 * data object. Change notifications go to the owner object first, then to the base collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;
using ParameterInfoCollection = SelroLia.DOCs.Model.Structure.ParameterInfoCollection;

namespace SelroLia.DOCs.Model.Parameters
{
    public class ReferenceObjectParameters : ParameterCollection
    {
        private readonly ParameterGroupManager _parametersManager;

        protected ReferenceObjectParameters(ReferenceObject owner) : base(owner)
        {
            _parametersManager = (ParameterGroupManager)Object.Class ?? Object.Reference.ParameterGroup;
        }

        public ReferenceObject Object => (ReferenceObject)Owner;

        internal static ReferenceObjectParameters CreateInstance(ReferenceObject owner)
        {
            return new ReferenceObjectParameters(owner);
        }

        /// <summary>
        /// Sizes the collection to the number of available parameters, because
        /// UpdateOneToOneParameters addresses the container by the same indexes.
        /// </summary>
        internal void EnlargeParametersCollectionBeforeUpdate()
        {
            EnlargeParametersCollection(AvailableParameters.Count);
        }

        /// <summary>
        /// Walks the available non-system parameters by index. An absent value gets its default
        /// when addDefaultValuePredicate allows it, unless skipEmptyBinary is set and the type is a
        /// blob. A present value is cleared when clearValuePredicate allows it, so each predicate
        /// is consulted only for one of the two cases.
        /// </summary>
        internal void UpdateOneToOneParameters(Func<ParameterInfo, bool> addDefaultValuePredicate, Func<ParameterInfo, bool> clearValuePredicate, DateTime creationDate, bool skipEmptyBinary)
        {
            ParameterInfoCollection parameters = AvailableParameters;
            for (int i = 0; i < parameters.Count; i++)
            {
                ParameterInfo parameter = parameters[i];

                if (parameter.IsSystem)
                    continue;

                if (!Container.Contains(i))
                {
                    if (addDefaultValuePredicate(parameter) && !(skipEmptyBinary && parameter.Type.IsBlob))
                    {
                        object defaultValue = parameter.DefaultValue;

                        // An offset default is relative and is resolved against creationDate
                        // rather than stored as the offset itself.
                        if (defaultValue is DateTimeParameterOffset dateTimeOffset)
                            defaultValue = dateTimeOffset.ModifyDateTime(creationDate);

                        Add(parameter, defaultValue, i);
                    }
                }
                else if (clearValuePredicate(parameter))
                {
                    Container.Clear(i);
                }
            }
        }

        internal void FillServerDataObject(ReferenceDataObject data)
        {
            data.Parameters = new List<Data.Parameter>();

            // Without a class this stays null and the filter below is skipped, so every loaded
            // writable parameter is sent.
            ParameterInfoCollection oneToOneParameters = Object.Class?.OneToOneParameters;
            foreach (Parameter parameter in Container.GetLoaded())
            {
                if (!CanWriteToServer(parameter))
                    continue;

                if (oneToOneParameters != null && !oneToOneParameters.Contains(parameter.ParameterInfo))
                    continue;

                data.Parameters.Add(parameter.ToServerParameter());
            }
        }

        internal override ParameterInfoCollection AvailableParameters => _parametersManager.OneToOneParameters;
        internal override void ValidateChanging() => Object.ValidateChanging();
        /// <summary>
        /// System parameters are rejected because their values come from GetSystemParameterValue,
        /// not from the server.
        /// </summary>
        internal sealed override Parameter LoadParameter(ParameterInfo info)
        {
            if (info.IsSystem)
                throw new InvalidOperationException("Load system parameter");

            DynamicData data = info.Group.Connection.Server.GetObjectParameterValue(Object.Reference.Id, Object.Id, Object.SystemFields.Version, info.Id);
            return CreateParameter(info, data);
        }
        internal sealed override async ValueTask<Parameter> LoadParameterAsync(ParameterInfo info, CancellationToken token)
        {
            if (info.IsSystem)
                throw new InvalidOperationException("Load system parameter");

            DynamicData data = await info.Group.Connection.Server.GetObjectParameterValueAsync(Object.Reference.Id, Object.Id, Object.SystemFields.Version, info.Id, token).ConfigureAwait(false);
            return CreateParameter(info, data);
        }
        /// <summary>
        /// Validates the whole set before making a single server call, so one system entry aborts
        /// the load with nothing fetched. The returned dictionary is keyed by parameter id.
        /// </summary>
        internal sealed override List<Parameter> LoadParameters(ICollection<ParameterInfo> parameters)
        {
            if (parameters.Any(x => x.IsSystem))
                throw new InvalidOperationException("Load system parameter");

            Dictionary<int, DynamicData> data = Object.Reference.Connection.Server.GetObjectParameterValues(Object.Reference.Id, Object.Id, Object.SystemFields.Version, parameters.Select(x => x.Id).ToArray());
            return CreateParameters(parameters, data);
        }
        internal sealed override async ValueTask<List<Parameter>> LoadParametersAsync(ICollection<ParameterInfo> parameters, CancellationToken token)
        {
            if (parameters.Any(x => x.IsSystem))
                throw new InvalidOperationException("Load system parameter");

            Dictionary<int, DynamicData> data = await Object.Reference.Connection.Server.GetObjectParameterValuesAsync(Object.Reference.Id, Object.Id, Object.SystemFields.Version, parameters.Select(x => x.Id).ToArray(), token).ConfigureAwait(false);
            return CreateParameters(parameters, data);
        }
        internal sealed override object GetSystemParameterValue(SystemParameterType type)
        {
            return Object.SystemFields[type];
        }

        /// <summary>
        /// Parameters may be added only to a new object or to one whose save set reports it as
        /// partial; a missing save set yields false.
        /// </summary>
        internal override bool CanAddParameter => Object.IsNew || Object.SaveSet?.CheckWasPartial(Object) == true;
        internal override ReferenceObject GetReferenceObject() => Object;
        /// <summary>
        /// Short-circuits: if the object vetoes the change, the base handlers are not asked.
        /// </summary>
        internal override bool RaiseParameterChanging(Parameter p, object newValue) => Object.RaiseChangingParameter(p, newValue) && base.RaiseParameterChanging(p, newValue);
        /// <summary>
        /// The object is notified before the base collection's handlers.
        /// </summary>
        internal override void RaiseParameterChanged(Parameter p, object oldValue)
        {
            Object.RaiseParameterChanged(p, oldValue);
            base.RaiseParameterChanged(p, oldValue);
        }
    }
}
