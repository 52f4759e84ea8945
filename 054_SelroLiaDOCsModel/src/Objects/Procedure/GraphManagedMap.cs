/*
 * Builds a dictionary for a procedure graph that maps each start point's state to the states of
 * the points that start point manages. Each start point finds its managed points through this map.
 * Cancellation is polled before each start point and aborts with a MacroException. When exceptions
 * are requested, each exception point is added with an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.Objects.Procedure
{
    // Сопоставление одной точке списка всех точек которые управляются ею
    sealed class GraphManagedMap : GraphPointMap
    {
        public GraphManagedMap(
            StateObject[] allStates,
            bool withExceptions, bool isNew,
            Func<bool> cancellationToken)
            : base(allStates, isNew, cancellationToken)
        {
            // Capacity covers both start and exception points, because both kinds may be added.
            ManagedMap = new Dictionary<StateObject, IEnumerable<StateObject>>(StartPoints.Count + ExceptionPoints.Count);

            foreach (var point in StartPoints)
            {
                if (cancellationToken())
                    throw new MacroException(true);

                var managedPoints = point.GetManagedPoints(this);
                // Select is deferred, so the point-to-state projection runs each time the stored
                // sequence is enumerated. Dictionary.Add throws if a state already has an entry.
                ManagedMap.Add(point.State, managedPoints.Select(p => p.State));
            }

            if (withExceptions)
            {
                foreach (var point in ExceptionPoints)
                    ManagedMap.Add(point.State, Array.Empty<StateObject>());
            }
        }

        public Dictionary<StateObject, IEnumerable<StateObject>> ManagedMap { get; }
    }
}
