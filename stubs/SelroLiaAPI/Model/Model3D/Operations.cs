// Stand-in for SelroLiaAPI (the CAD program's API): 3D operations used after an import, 3D fragments,
// coordinate systems and the bodies' topology.
using System.Collections.Generic;
using System.Linq;
using SelroLia.Model.Model3D.Geometry;

namespace SelroLia.Model.Model3D
{
    public static class Document3D
    {
        public static IEnumerable<Operation> GetOperations(Document document) => document.Objects.OfType<Operation>();

        /// <summary>
        /// GetWorkplanes and GetNodes3D always give an empty sequence in this stub, whatever the
        /// document holds.
        /// </summary>
        public static IEnumerable<ModelObject> GetWorkplanes(Document document) => Enumerable.Empty<ModelObject>();

        public static IEnumerable<ModelObject> GetNodes3D(Document document) => Enumerable.Empty<ModelObject>();

        public static IEnumerable<LCS> GetLCSs(Document document) => document.Objects.OfType<LCS>();

        public static IEnumerable<Fragment3D> GetFragments3D(Document document) => document.Objects.OfType<Fragment3D>();
    }

    public abstract class Operation : ModelObject
    {
        /// <summary>
        /// The base receives null, so the object is not added to any document's Objects.
        /// GetOperations therefore does not find operations built through this constructor.
        /// </summary>
        protected Operation(Document document) : base(null)
        {
            OperationDocument = document;
        }

        // The operations of the import stand-in are not kept in the document's objects.
        private Document OperationDocument { get; }

        public new Document Document => OperationDocument;

        public Suppression Suppression { get; } = new Suppression();

        public OperationGeometry Geometry { get; } = new OperationGeometry();

        /// <summary>
        /// Regenerate does nothing in this stub, and Geometry keeps its empty Solid array and null
        /// Surface.
        /// </summary>
        public void Regenerate(bool full)
        {
        }
    }

    public class OperationGeometry
    {
        public ModelBody[] Solid { get; internal set; } = new ModelBody[0];

        public ModelBody[] Surface { get; internal set; }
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

        public ModelObject Source { get; set; }
    }
}

namespace SelroLia.Model.Model3D
{
    /// <summary>
    /// A local coordinate system (a connector when it carries connector parameters).
    /// </summary>
    public partial class LCS : ModelObject
    {
        public LCS(Document document) : base(document)
        {
        }

        public ConnectorParameters ConnectorParameters { get; set; }

        public bool IsConnector() => ConnectorParameters != null;

        public override ObjectType GroupType => ObjectType.LCS;
    }

    /// <summary>
    /// A 3D fragment: another document inserted through a file link and fixed by coordinate systems.
    /// </summary>
    public partial class Fragment3D : ModelObject
    {
        public Fragment3D(FileLink fileLink) : base(fileLink?.Document)
        {
            FileLink = fileLink;
        }

        public FileLink FileLink { get; set; }

        public Suppression Suppression { get; } = new Suppression();

        public System.Collections.Generic.List<FragmentVariableValue> VariableValues { get; } = new System.Collections.Generic.List<FragmentVariableValue>();

        public System.Collections.Generic.List<FragmentVariableValue> GetVariables() => VariableValues;

        public string SourceLCS { get; private set; }

        public LCS TargetLCS { get; private set; }

        public void FixByFragmentLCS(string sourceLCS, LCS targetLCS)
        {
            SourceLCS = sourceLCS;
            TargetLCS = targetLCS;
        }

        public void FixByFragmentLCSToConnector(string sourceLCS, LCS targetLCS) => FixByFragmentLCS(sourceLCS, targetLCS);

        public override ObjectType GroupType => ObjectType.Fragment3D;
    }
}

namespace SelroLia.Model.Model3D.Geometry
{
    public class ModelTopol
    {
        public string Identify { get; set; }

        public ModelObject Reference { get; set; }
    }

    public partial class ModelBody : Body
    {
        public ModelTopol[] Edges { get; set; } = new ModelTopol[0];
        public ModelTopol[] Faces { get; set; } = new ModelTopol[0];
        public ModelTopol[] Loops { get; set; } = new ModelTopol[0];
        public ModelTopol[] Vertices { get; set; } = new ModelTopol[0];
    }
}
