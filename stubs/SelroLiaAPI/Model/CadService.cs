// Stand-in for SelroLiaAPI (the CAD program's API): what the CAD service of the preview
// (081's CADServerImpl) uses: variables and fragments' variables, connectors and coordinate systems
// with their parameters, parts opened from fragments, 3D transformations and boolean operations,
// bodies' clash check, product structures and saving to the nomenclature, pages' paper, the
// application's libraries, plug-ins' REST services and quality-check scripts. Plain holders: no
// geometry is computed, and documents exist only in a session, which the stand-in refuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.Model;
using SelroLia.Model.Model3D;
using SelroLia.Model.Model3D.Geometry;

namespace SelroLia.Model
{
    public class FragmentVariableValue
    {
        public string Name { get; set; }

        public string TextValue { get; set; }

        public Parameter RealValue { get; set; }

        public bool IsText => TextValue != null;

        public bool IsReal => !IsText;
    }

    public partial class Variable
    {
        public Variable(Document document, string name, double value) : this(document)
        {
            Name = name;
            RealValue = value;
        }

        public Variable(Document document, string name, string value) : this(document)
        {
            Name = name;
            TextValue = value;
        }

        public string GroupName { get; set; }
    }

    /// <summary>
    /// Whether an operation or fragment is suppressed (left out of the model).
    /// </summary>
    public class Suppression
    {
        public bool Suppress { get; set; }
    }

    /// <summary>
    /// The named text and real parameters of a connector, by index or name.
    /// </summary>
    public class ConnectorParameters
    {
        private readonly List<(string Name, object Value)> _parameters = new List<(string Name, object Value)>();

        public int Count => _parameters.Count;

        public string GetParameter(int index) => _parameters[index].Name;

        public bool IsText(int index) => _parameters[index].Value is string;

        public bool IsReal(int index) => _parameters[index].Value is double;

        public string GetTextValue(int index) => (string)_parameters[index].Value;

        public double GetRealValue(int index) => (double)_parameters[index].Value;

        public void SetTextValue(string name, string value) => Set(name, value);

        public void SetRealValue(string name, double value) => Set(name, value);

        private void Set(string name, object value)
        {
            int index = _parameters.FindIndex(p => p.Name == name);
            if (index < 0)
                _parameters.Add((name, value));
            else
                _parameters[index] = (name, value);
        }
    }

    public class ProductStructure
    {
        public ObjectId ObjectId { get; set; }

        public string Name { get; set; }
    }

    public class SaveInNomenclatureOptions
    {
        public SaveInNomenclatureOptions(bool recursive)
        {
            Recursive = recursive;
        }

        public bool Recursive { get; }

        public bool AutoCheckIn { get; set; }

        public List<ProductStructure> ProductStructures { get; set; }
    }

    public partial class Document
    {
        public List<ProductStructure> ProductStructures { get; } = new List<ProductStructure>();

        public IEnumerable<ProductStructure> GetProductStructures() => ProductStructures;

        public void SaveInNomenclature(bool recursive, bool autoCheckIn)
        {
            SaveInNomenclature(new SaveInNomenclatureOptions(recursive) { AutoCheckIn = autoCheckIn });
        }

        /// <summary>
        /// Writes the document's structure to the DOCs nomenclature, which the CAD reaches only
        /// inside its DOCs-integrated session; the stand-in has none.
        /// </summary>
        public void SaveInNomenclature(SaveInNomenclatureOptions options)
        {
            throw new InvalidOperationException("The CAD session is not initialized");
        }
    }

    public class PaperParameters
    {
        public string Format { get; set; }

        public bool Landscape { get; set; }
    }

    public class PageParameters
    {
        public PaperParameters Paper { get; } = new PaperParameters();
    }

    public partial class Page
    {
        public PageParameters Properties { get; } = new PageParameters();
    }

    /// <summary>
    /// A library (a folder of documents) configured in the application.
    /// </summary>
    public class LibraryConfiguration
    {
        public LibraryConfiguration(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileNameWithoutExtension(path);
        }

        public string Path { get; }

        public string Name { get; }
    }

    public class LibraryConfigurations : IEnumerable<LibraryConfiguration>
    {
        private readonly List<LibraryConfiguration> _libraries = new List<LibraryConfiguration>();

        public LibraryConfiguration Open(string path)
        {
            if (!System.IO.File.Exists(path) && !System.IO.Directory.Exists(path))
                return null;

            var library = new LibraryConfiguration(path);
            _libraries.Add(library);
            return library;
        }

        public void Close(LibraryConfiguration library) => _libraries.Remove(library);

        public IEnumerator<LibraryConfiguration> GetEnumerator() => _libraries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace SelroLia.Model.Model2D
{
    public class FragmentNode
    {
        public Drawing.Point Coordinates { get; set; } = new Drawing.Point(0, 0);
    }

    /// <summary>
    /// A 2D connector (fixing vector) with its parameters.
    /// </summary>
    public class Connector : ModelObject
    {
        public Connector(Document document) : base(document)
        {
        }

        public FragmentNode StartNode { get; } = new FragmentNode();

        public FragmentNode EndNode { get; } = new FragmentNode();

        public ConnectorParameters Parameters { get; } = new ConnectorParameters();

        public void AddVariable(string name, Parameter value) => Parameters.SetRealValue(name, value.Value);

        public override ObjectType GroupType => ObjectType.Connector;
    }

    public partial class Fragment
    {
        public class OpenPartOptions
        {
            public bool QuietMode { get; set; }
            public bool SaveDocument { get; set; }
            public bool DontShowDocument { get; set; }
            public bool SubstituteGeometry { get; set; }
            public bool SubstituteStatus { get; set; }
            public bool SubstituteVariables { get; set; }
            public string DocumentTitle { get; set; }
            public string DocumentPath { get; set; }
        }

        /// <summary>
        /// Opens the fragment's document as a part of its own (saved under the options' path).
        /// </summary>
        public Document OpenPart(OpenPartOptions options) => Application.OpenDocument(FilePath, !options.DontShowDocument);
    }
}

namespace SelroLia.Model.Model3D
{
    public enum StandardAxis
    {
        X,
        Y,
        Z
    }

    public enum TransformationCoordinate
    {
        X,
        Y,
        Z
    }

    public class Transformation : ModelObject
    {
        public Transformation(Document document) : base(document)
        {
        }

        public List<(StandardAxis Axis, double Angle)> Rotations { get; } = new List<(StandardAxis Axis, double Angle)>();
    }

    public class MoveRotateTransformation : Transformation
    {
        public MoveRotateTransformation(Document document) : base(document)
        {
        }

        public void AddRotation(StandardAxis axis, Parameter angle) => Rotations.Add((axis, angle.Value));
    }

    /// <summary>
    /// The transformations of a fragment that are not saved with it (older versions).
    /// </summary>
    public class TransformationContainer : IEnumerable
    {
        private readonly List<Transformation> _transformations = new List<Transformation>();

        public void Add(Transformation transformation) => _transformations.Add(transformation);

        public void RemoveAt(int index) => _transformations.RemoveAt(index);

        public IEnumerator GetEnumerator() => _transformations.GetEnumerator();
    }

    public class TransformationGroup
    {
        public string Name { get; set; }

        public List<(TransformationCoordinate Coordinate, double Angle)> Rotations { get; } = new List<(TransformationCoordinate Coordinate, double Angle)>();

        public void AddRotateTransf(TransformationCoordinate coordinate, Parameter angle) => Rotations.Add((coordinate, angle.Value));
    }

    public class FragmentTransformations
    {
        private readonly List<TransformationGroup> _groups = new List<TransformationGroup>();

        public IEnumerable<TransformationGroup> GetBaseTransfGroups() => _groups.ToArray();

        public TransformationGroup AddBaseTransfGroup()
        {
            var group = new TransformationGroup();
            _groups.Add(group);
            return group;
        }

        public void DeleteBaseTransfGroup(int index) => _groups.RemoveAt(index);
    }

    public partial class Fragment3D
    {
        public List<string> ElevableLCS { get; } = new List<string>();

        public string GetDefaultLCS() => ElevableLCS.FirstOrDefault();

        public IEnumerable<string> GetElevableLCS() => ElevableLCS;

        public FragmentTransformations Transformations { get; } = new FragmentTransformations();

        public TransformationContainer VolatileTransformations { get; } = new TransformationContainer();

        public Document OpenPart(Model2D.Fragment.OpenPartOptions options) => Application.OpenDocument(FileLink?.FilePath, !options.DontShowDocument);
    }

    public class LCSGeometry
    {
        public ModelPoint3D Origin { get; set; } = new ModelPoint3D();
        public ModelDirection DirectionX { get; set; } = new ModelDirection { X = 1 };
        public ModelDirection DirectionY { get; set; } = new ModelDirection { Y = 1 };
        public ModelDirection DirectionZ { get; set; } = new ModelDirection { Z = 1 };
    }

    /// <summary>
    /// A coordinate system given by points.
    /// </summary>
    public class PointsLCS : LCS
    {
        public PointsLCS(Document document) : base(document)
        {
        }

        public LCSGeometry Geometry { get; } = new LCSGeometry();
    }

    /// <summary>
    /// A boolean operation of two sets of operands (solid operations).
    /// </summary>
    public class BooleanOperation : Operation
    {
        public BooleanOperation(Document document) : base(document)
        {
        }

        public enum FunctionType
        {
            Union,
            Subtraction,
            Intersection
        }

        public FunctionType Function { get; set; }

        public OperandsArray FirstOperands { get; } = new OperandsArray();

        public OperandsArray SecondOperands { get; } = new OperandsArray();

        public class OperandsArray : List<OperandsArray.Operand>
        {
            public class Operand
            {
                public Operand(Operation operation, bool copy)
                {
                    Operation = operation;
                    Copy = copy;
                }

                public Operation Operation { get; }

                public bool Copy { get; }
            }
        }
    }
}

namespace SelroLia.Model.Model3D.Geometry
{
    public class ModelPoint3D
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class ModelDirection
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }

    public class BaseBody
    {
        public enum TypeOfClashing
        {
            NoClash,
            Touch,
            Clash
        }
    }

    public partial class ModelBody
    {
        /// <summary>
        /// How this body meets another; the stand-in has no geometry kernel to tell.
        /// </summary>
        public BaseBody.TypeOfClashing ClashBody(ModelBody body) =>
            throw new InvalidOperationException("The CAD session is not initialized");
    }
}

namespace SelroLia
{
    public static partial class Application
    {
        public static LibraryConfigurations LibraryConfigurations { get; } = new LibraryConfigurations();

        /// <summary>
        /// Hands a request to the REST service a CAD plug-in registered under its name; plug-ins run
        /// only in a session, which the stand-in refuses.
        /// </summary>
        public static Rest.Response CallPluginRestService(string pluginName, Rest.Request request)
        {
            CheckSession();
            return null;
        }
    }

    public partial class ApplicationSettings
    {
        public QualityManagementSettings QualityManagement { get; } = new QualityManagementSettings();
    }

    public class QualityManagementSettings
    {
        /// <summary>
        /// The quality-check script run when none is given.
        /// </summary>
        public string DefaultScript { get; set; }
    }
}

namespace SelroLia.Rest
{
    public class Request
    {
        public string Id { get; set; }

        public string Format { get; set; }

        public string Data { get; set; }
    }

    public class Response
    {
        public enum StatusCode
        {
            Success,
            NoHandler,
            NotSupportedRequest,
            NotSupportedFormat,
            InvalidOperation,
            InvalidArgument,
            GeneralFailure
        }

        public StatusCode Status { get; set; }

        public string Format { get; set; }

        public string Data { get; set; }
    }
}

namespace SelroLia.QualityManagement
{
    /// <summary>
    /// A quality-check script (a file of checks run over a document).
    /// </summary>
    public sealed class Script : IDisposable
    {
        private Script(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public static Script TryLoadFromFile(string path) => System.IO.File.Exists(path) ? new Script(path) : null;

        /// <summary>
        /// Runs the checks over a document, which the CAD holds only inside its session.
        /// </summary>
        public RunScriptResult Run(Document document) =>
            throw new InvalidOperationException("The CAD session is not initialized");

        public void Dispose()
        {
        }
    }

    public sealed class RunScriptResult : IEnumerable<RunResult>, IDisposable
    {
        private readonly List<RunResult> _results = new List<RunResult>();

        public void SaveToFile(string path) =>
            System.IO.File.WriteAllLines(path, _results.Select(r => r.State + "\t" + r.FullMessage));

        public IEnumerator<RunResult> GetEnumerator() => _results.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class RunResult
    {
        // Hundreds: 0 passed, 1xx warnings, 2xx errors.
        public enum StateType
        {
            Success = 0,
            Warning = 100,
            Error = 200
        }

        public StateType State { get; set; }

        public string FullMessage { get; set; }

        public string ShortMessage { get; set; }

        public bool IsFixable { get; set; }
    }
}
