/*
 * Abstract base for parameter gateways that declares lookup, save, delete and group queries for
 * parameter definitions by integer id or Guid, leaving the implementation to subclasses. Its
 * constructors pass either a database and session or an existing gateway on to the base Gateway. A
 * static helper writes structure-log events for saved reference parameters, and properties expose
 * list-value and range sub-gateways that subclasses assign.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.ServerSetup.Configuration;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;


namespace SelroLia.DOCs.DatabaseObjects.Gateways.Parameters
{
    /// <summary>
    /// Базовый класс работы с параметрами из базы данных.
    /// </summary>
    public abstract class BaseParametersGateway : Gateway, IParametersGateway, IDatabaseGatewayRequired
    {
        public abstract ParameterInfoType GetParameterInfoType(int id);
        public abstract ParameterInfoType GetParameterInfoType(GuidKey key);

        /// <summary>
        /// Plain, not-cached and try variants of the single-parameter lookup are declared
        /// separately, and each subclass defines how they differ.
        /// </summary>
        public abstract ParameterInfo GetParameter(int id);
        public abstract ParameterInfo GetParameter(Guid guid);

        public abstract int SaveParameterInfo(ParameterInfo info);
        public abstract void SaveListValues(int parameterId, ParameterListValueCollection values);

        public abstract void DeleteParameterInfo(int parameterId);

        public abstract ParameterInfoCollection GetGroupParameters(int group);
        /// <summary>
        /// The batch overload returns its results as a dictionary keyed by int instead of one
        /// merged collection.
        /// </summary>
        public abstract Dictionary<int, ParameterInfoCollection> GetGroupParameters(IEnumerable<int> groups);

        public abstract ParameterInfo GetNotCachedParameter(int id);
        public abstract ParameterInfo GetNotCachedParameter(Guid guid);

        public abstract ParameterInfo TryGetParameter(int id);
        public abstract ParameterInfo TryGetParameter(Guid guid);

        public abstract ParameterInfoCollection GetParameters();

        public abstract ParameterInfoCollection GetParameters(IEnumerable<int> ids);
        public abstract ParameterInfoCollection GetParameters(IEnumerable<Guid> guids);

        protected BaseParametersGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
        }

        protected BaseParametersGateway(Gateway gateway) : base(gateway)
        {
        }

        /// <summary>
        /// Callers pass the previously stored parameter, or null when the parameter is new, so that
        /// the right event is chosen.
        /// </summary>
        protected static void WriteStructureLogEventSaveReferenceParameter(Gateway gateway, ParameterGroup parameterGroup,
            ParameterInfo parameterInfo, ParameterInfo existingParameter)
        {
            // When structure logging is off, the method returns before any log gateway is created.
            if (!StructureLogContext.EnableStructureLog)
            {
                return;
            }

            var gw = new StructureLogWriteGateway(gateway);

            // Casting to object forces a reference null check, which skips any overloaded equality
            // operator on ParameterInfo.
            if ((object)existingParameter == null)
            {
                gw.WriteEventCreateReferenceParameter(parameterGroup, parameterInfo);
            }
            else
            {
                // The update event receives the existing parameter before the new one.
                gw.WriteEventUpdateReferenceParameter(parameterGroup, existingParameter, parameterInfo);
            }
        }

        #region Properties

        /// <summary>
        /// Gets a <see cref="Gateway"/> to which the <see cref="BaseParametersGateway"/> is bound.
        /// </summary>
        public virtual Gateway Gateway => this;

        /// <summary>
        /// Gets a <see cref="IParameterListValuesGateway"/> associated with the <see cref="BaseParametersGateway"/>.
        /// </summary>
        public virtual IParameterListValuesGateway ListValuesGateway { get; protected set; }

        /// <summary>
        /// Gets a <see cref="ParameterRangesGateway"/> associated with the <see cref="BaseParametersGateway"/>.
        /// </summary>
        public virtual ParameterRangesGateway RangesGateway { get; protected set; }

        #endregion
    }
}
