/*
 * Exposes each computation object in the computations reference as an entry point with no
 * parameters, and runs the computation that an entry point name selects. Entry points can be
 * listed from a shared reference instance, synchronously from a given connection, or
 * asynchronously. Each one wraps a single ComputationObject, and that object's system GUID string
 * becomes the entry point name. Run parses the name back into a GUID and looks it up in a
 * reference created from the macro context's connection. It returns the computation's result, or
 * null if parsing or lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.Computations;

namespace SelroLia.Model.Technology.Events.Handlers
{
    class ComputationsStarterEventHandlerProvider: ISystemEventHandlerProvider, IEntryPointProvider, IEntryPointWithConnectionProvider
    {
        /// <summary>
        /// Fixed identifier returned by the Guid property.
        /// </summary>
        private static readonly Guid _guid = new Guid("CCE1D133-116A-4098-ACFF-4F76804F10B9");
        private static readonly string _name = "Выполнить расчёт технологии";

        internal ComputationsStarterEventHandlerProvider()
        {
        }

        public Guid Guid => _guid;

        public string HandlerName => _name;

        /// <summary>
        /// entryPoint is expected to be the GUID string produced by the entry point's Name; args is
        /// not used.
        /// </summary>
        public object Run(MacroContext context, string entryPoint, params object[] args)
        {
            ComputationsReference handlers = context.Connection.CreateReference<ComputationsReference>();
            // Null is returned when the text is not a GUID or when Find yields nothing or an
            // object that is not a ComputationObject.
            if (Guid.TryParse(entryPoint, out var guid) && handlers.Find(guid) is ComputationObject handler)
            {
                return handler.Run(context);
            }

            return null;
        }

        /// <summary>
        /// Every parameter group is accepted.
        /// </summary>
        public bool SupportsParameterGroup(Guid parameterGroupGuid) => true;

        public IEnumerable<IEntryPoint> GetEntryPoints()
        {
            // The shared instance is refreshed before its objects are read, and objects that are
            // not ComputationObject are skipped.
            ComputationsReference.Instance.Refresh();
            var entryPoints = new List<IEntryPoint>();
            foreach (ComputationObject computation in ComputationsReference.Instance.Objects.OfType<ComputationObject>())
            {
                entryPoints.Add(new ComputationStarterEntryPoint(computation));
            }

            return entryPoints;
        }

        public IEnumerable<IEntryPoint> GetEntryPoints(ServerConnection connection)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var referenceInfo = connection.ReferenceCatalog.Find(ComputationsReference.ReferenceGuid);
            // A missing reference or any status other than Normal yields an empty sequence instead
            // of an error.
            if (referenceInfo is null || referenceInfo.ActivityStatus != GroupActivityStatus.Normal)
            {
                return Array.Empty<IEntryPoint>();
            }

            Reference cmp = referenceInfo.CreateReference();
            // Objects must be loaded before CountLoaded is read. That count only presizes the list
            // and can exceed the result, because OfType filters.
            cmp.Objects.Load();
            var entryPoints = new List<IEntryPoint>(cmp.Objects.CountLoaded);
            foreach (ComputationObject computation in cmp.Objects.OfType<ComputationObject>())
            {
                entryPoints.Add(new ComputationStarterEntryPoint(computation));
            }

            return entryPoints;
        }

        public async Task<IEnumerable<IEntryPoint>> GetEntryPointsAsync(ServerConnection connection, CancellationToken token = default)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var referenceInfo = connection.ReferenceCatalog.Find(ComputationsReference.ReferenceGuid);
            if (referenceInfo is null || referenceInfo.ActivityStatus != GroupActivityStatus.Normal)
            {
                return Array.Empty<IEntryPoint>();
            }

            // The token is passed to both creation and loading, and ConfigureAwait(false) lets the
            // continuation run without the captured context.
            Reference reference = await referenceInfo.CreateReferenceAsync(token).ConfigureAwait(false);
            await reference.Objects.LoadAsync(token).ConfigureAwait(false);
            var entryPoints = new List<IEntryPoint>(reference.Objects.CountLoaded);
            foreach (ComputationObject computation in reference.Objects.OfType<ComputationObject>())
            {
                entryPoints.Add(new ComputationStarterEntryPoint(computation));
            }

            return entryPoints;
        }

        public override string ToString() => HandlerName;

        /// <summary>
        /// Name is the object's system GUID as text, which Run parses back with Guid.TryParse, so
        /// changing its format breaks Run. ReturnType is null and there are no parameters.
        /// </summary>
        private class  ComputationStarterEntryPoint : IEntryPoint
        {
            internal ComputationStarterEntryPoint(ComputationObject computation)
            {
                Computation = computation ?? throw new ArgumentNullException(nameof(computation));
            }

            public ComputationObject Computation { get; }

            string IEntryPoint.Name => ((ReferenceObject)Computation).SystemFields.Guid.ToString();

            string IEntryPoint.Title => Computation.ToString();

            Type IEntryPoint.ReturnType => null;

            IEntryPointParameter[] IEntryPoint.GetParameters() => _parameters;

            /// <summary>
            /// One empty array is shared by all instances.
            /// </summary>
            private static readonly IEntryPointParameter[] _parameters = Array.Empty<IEntryPointParameter>();
        }
    }
}
