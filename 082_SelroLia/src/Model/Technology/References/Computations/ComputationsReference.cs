/*
 * Gives one shared entry point to the computations reference: it finds objects by exact name and
 * builds the right object subtype for each class. Both lookups build an equality filter on the
 * name field and keep only the first result. The lazy singleton binds to the server gateway
 * connection, while the nested factory builds instances over a given master group and loads the
 * code field too.
 */
using System;
using System.Linq;
using SelroLia.Model.Technology.Dimensions;

namespace SelroLia.Model.Technology.References.Computations
{
    public class ComputationsReference : DOCs.Model.References.SpecialReference<ComputationsReferenceObject>
    {
        /// <summary>
        /// Created on the first Instance read and then reused.
        /// </summary>
        private static ComputationsReference _instance;

        public static readonly Guid ReferenceGuid = new Guid("35ab455a-7e71-4315-b09a-093fe7256164");

        public override ComputationsReferenceObject Find(string name)
        {
            using (DOCs.Model.Search.Filter filter = CreateFilterForFind(name))
            {
                // The filter is disposed after the search, and FirstOrDefault with the as cast
                // gives null when nothing matches or the result is another type.
                return Find(filter, 1, true, null).FirstOrDefault() as ComputationsReferenceObject;
            }
        }

        public override async System.Threading.Tasks.ValueTask<ComputationsReferenceObject> FindAsync(string name, System.Threading.CancellationToken token = default)
        {
            using DOCs.Model.Search.Filter filter = CreateFilterForFind(name);
            // ConfigureAwait(false) lets the rest run without going back to the caller's
            // synchronization context.
            var objects = await FindAsync(filter, 1, true, null, token).ConfigureAwait(false);
            return objects.FirstOrDefault() as ComputationsReferenceObject;
        }

        /// <summary>
        /// Returns a new filter each time, and the caller disposes it through using.
        /// </summary>
        private DOCs.Model.Search.Filter CreateFilterForFind(string name)
        {
            var filter = new SelroLia.DOCs.Model.Search.Filter(ParameterGroup);
            filter.Terms.AddTerm(ParameterGroup.Parameters.Find(ComputationsReferenceObject.FieldKeys.Name),
                DOCs.Model.Search.ComparisonOperator.Equal, name);
            return filter;
        }

        private ComputationsReference()
            : base(DOCs.Model.ServerGateway.Connection, ReferenceGuid)
        {
        }

        private ComputationsReference(DOCs.Model.Structure.ParameterGroup masterGroup)
            : base(masterGroup)
        {
        }

        public static ComputationsReference Instance
        {
            get
            {
                // The first read opens the reference over ServerGateway.Connection, so that
                // connection must be ready by then.
                if (_instance == null)
                    _instance = new ComputationsReference();

                return _instance;
            }
        }

        public ComputationsTypes Classes
        {
            // The cast throws if the base class tree is not a ComputationsTypes.
            get { return (ComputationsTypes)base.Classes; }
        }

        protected override ComputationsReferenceObject CreateReferenceObjectForClass(DOCs.Model.Classes.ClassObject classObject)
        {
            // Classes that are not computation types get no object.
            if (classObject is not ComputationsType type)
                return null;

            // The order of checks sets priority, so a type with several flags becomes the first
            // match, and the base object is the fallback.
            if (type.IsNewEquipmentComputation)
                return new NewEquipmentComputationObject(this);

            if (type.IsPieceSelectComputation)
                return new PieceSelectComputationObject(this);

            if (type.IsComputation)
                return new ComputationObject(this);

            return new ComputationsReferenceObject(this);
        }

        public new class Factory : DOCs.Model.References.SpecialReferenceFactory<ComputationsReference, ComputationsTypes>
        {
            public override bool IsStatic
            {
                get { return true; }
            }

            public override void LoadRequiredParameters(DOCs.Model.References.LoadSettings settings, bool oneToOneLink)
            {
                base.LoadRequiredParameters(settings, oneToOneLink);
                // Code is loaded on top of the base parameters.
                settings.Add(ComputationsReferenceObject.FieldKeys.Code);
            }

            internal Factory()
            { }

            public override ComputationsReference CreateReference(DOCs.Model.Structure.ParameterGroup masterGroup)
            {
                return new ComputationsReference(masterGroup);
            }

            public override ComputationsTypes CreateClassTree(DOCs.Model.Structure.ParameterGroup masterGroup)
            {
                return new ComputationsTypes(masterGroup);
            }
        }
    }
}
