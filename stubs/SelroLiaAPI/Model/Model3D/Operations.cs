// Stand-in for SelroLiaAPI (the CAD program's API): 3D operations used after an import.
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.Model.Model3D
{
    public static class Document3D
    {
        public static IEnumerable<Operation> GetOperations(Document document) => Enumerable.Empty<Operation>();
    }

    public abstract class Operation
    {
        protected Operation(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        public virtual ObjectType GroupType => ObjectType.Unknown;

        public Geometry Geometry { get; } = new Geometry();

        public void Regenerate(bool full)
        {
        }
    }

    public class Geometry
    {
        public Body[] Solid { get; internal set; } = new Body[0];
    }

    public class ImportedOperation : Operation
    {
        public ImportedOperation(Document document) : base(document)
        {
        }

        public override ObjectType GroupType => ObjectType.ModelImportedOper;

        public bool SaveGeometry { get; set; } = true;
    }

    public class Simplification : Operation
    {
        public Simplification(Document document) : base(document)
        {
        }

        public Operation Operation { get; set; }
    }

    public class Separation : Operation
    {
        public Separation(Document document) : base(document)
        {
        }

        public Operation Source { get; set; }
    }
}
