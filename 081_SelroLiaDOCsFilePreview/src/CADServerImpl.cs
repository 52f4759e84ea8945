/*
 * Serves remote calls that open CAD documents and read or change their contents: variables,
 * fragments, connectors, coordinate systems, properties, pages and product structures, along with
 * export, regeneration, quality analysis and geometric comparison. Each public handler that is
 * called off the main dispatcher re-invokes itself through DispatcherHelper. It then resolves the
 * caller's CadDocumentData to a live Document through GetDocument and wraps its outcome, or any
 * exception caught in its try block, in a request result. Documents come from two sources: shared
 * documents found by file context, and part or link documents this instance opened and tracks in a
 * map keyed by generated id. Edits sit between BeginChanges and EndChanges or CancelChanges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading.Tasks;
using SelroLia.DOCs.Model.FilePreview.CADService;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.Contract.Models;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.DOCs.RPC.Server;
using SelroLia.Model;
using SelroLia.Model.Model3D;
using SelroLia.Model.Model3D.Geometry;
using SelroLia.QualityManagement;
using Connector = SelroLia.Model.Model2D.Connector;
using Document = SelroLia.Model.Document;
using Fragment = SelroLia.Model.Model2D.Fragment;
using Fragment3D = SelroLia.Model.Model3D.Fragment3D;
using LCS = SelroLia.Model.Model3D.LCS;
using ProductStructure = SelroLia.Model.ProductStructure;
using ModelObject = SelroLia.Model.ModelObject;
using Variable = SelroLia.Model.Variable;

namespace SelroLia.DOCsFilePreview
{
    /// <summary>
    /// The map of opened parts and links lives on the instance, so only calls that reach the same
    /// object can find documents it opened. The static Instance gives one shared object for that.
    /// </summary>
    internal sealed class CADServerImpl : CADServer
    {
        /// <summary>
        /// Guards the writes to _instance in both the constructor and the lazy getter.
        /// </summary>
        private static readonly object _locker;
        /// <summary>
        /// Declared volatile so the unlocked null check in Instance sees an object that another
        /// thread has fully published.
        /// </summary>
        private static volatile CADServerImpl _instance;
        /// <summary>
        /// Name stamped on the transformation added by Transform12 and Transform14. The next call
        /// uses it to find and replace that transformation, so rotations do not pile up on the
        /// fragment.
        /// </summary>
        private static readonly string TransformationName;
        /// <summary>
        /// Maps generated CadDocumentData ids to documents opened by OpenPart and OpenLink. It is a
        /// plain Dictionary with no locking. The public handlers reach it only after their
        /// IsMainDispatcher check has passed.
        /// </summary>
        private readonly Dictionary<int, DocumentInfo> _documentMap;
        /// <summary>
        /// Volume tolerance used by GetDifferenceVolume: gaps below it count as zero.
        /// </summary>
        private double _accuracy;

        /// <summary>
        /// Public construction registers the new object as the shared instance and replaces
        /// whatever Instance held before.
        /// </summary>
        public CADServerImpl() : this(false)
        {
        }

        /// <summary>
        /// byInstance is true only when the Instance getter calls this. The getter assigns
        /// _instance itself under the lock, so the constructor skips that step.
        /// </summary>
        private CADServerImpl(bool byInstance)
        {
            if (!byInstance)
            {
                lock (_locker)
                {
                    _instance = this;
                }
            }

            // Starting tolerance, kept until Accuracy is assigned.
            _accuracy = 0.001;
            _documentMap = new Dictionary<int, DocumentInfo>();
        }

        /// <summary>
        /// Runs once before the type is first used, so the CAD API is initialized before any
        /// instance or handler touches documents.
        /// </summary>
        static CADServerImpl()
        {
            _locker = new object();
            TransformationName = "CADServiseTransformation";
            APILoader.Initialize(false, false, true);
        }

        /// <summary>
        /// Double-checked lazy creation. The outer check skips the lock once an instance exists.
        /// The inner check stops two threads that both saw null from each creating one.
        /// </summary>
        public static CADServerImpl Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                            _instance = new CADServerImpl(true);
                    }
                }

                return _instance;
            }
        }

        public double Accuracy
        {
            get { return _accuracy; }
            set
            {
                // Negative values are ignored silently and the old tolerance stays. Zero is
                // accepted; GetDifferenceVolume then reports zero only for an exact match, because
                // a gap can never be below 0.
                if (value >= 0d)
                    _accuracy = value;
            }
        }

        /// <summary>
        /// Copies the four fields the shared-document lookup is given. The result is a new object
        /// on each call, so flipping its ReadOnly flag in GetDocument leaves the caller's data
        /// unchanged.
        /// </summary>
        private static FileContext CreateContext(CadDocumentData document)
        {
            return new FileContext
            {
                PathName = document.Path,
                Context = document.Context,
                ReadOnly = document.ReadOnly,
                VirtualAssembly = document.VirtualAssembly
            };
        }

        /// <summary>
        /// Resolves caller data to a live document in two steps. Documents this instance opened as
        /// parts or links are taken from _documentMap first. Otherwise the shared registry is
        /// searched with the given read-only mode and then with the opposite one, so a caller
        /// holding read-only data can still reach a document open for writing, and the reverse.
        /// Null input or no match returns null, and the handlers treat that as nothing to do.
        /// </summary>
        public Document GetDocument(CadDocumentData document)
        {
            if (document == null)
                return null;

            DocumentInfo documentInfo;
            if (_documentMap.TryGetValue(document.Id, out documentInfo))
            {
                if (documentInfo != null && documentInfo.SelroliaDocument != null)
                    return documentInfo.SelroliaDocument;

                // The entry has no live document. It is dropped so later calls do not return it,
                // and the lookup falls through to the shared registry.
                _documentMap.Remove(document.Id);
            }

            FileContext fileContext = CreateContext(document);
            SelroLiaSharedDocument sharedDocument = SharedDocument.FindDocumentByContext(fileContext) as SelroLiaSharedDocument;
            if (sharedDocument == null)
            {
                // The second try flips the mode on the local copy only.
                fileContext.ReadOnly = !fileContext.ReadOnly;
                sharedDocument = SharedDocument.FindDocumentByContext(fileContext) as SelroLiaSharedDocument;
            }

            return sharedDocument?.Document;
        }

        /// <summary>
        /// ownerId is the decimal object id that the listing handlers produce with
        /// SafeGetId(...).ToString(). Null, empty or non-numeric text returns null instead of
        /// throwing. For example, "42" looks up object 42 and "abc" gives null.
        /// </summary>
        private static ModelObject GetModelObject(Document selroliaDocument, string ownerId)
        {
            uint id;
            if (uint.TryParse(ownerId, out id))
                return ObsoleteExtensions.SafeGetObjectByID(selroliaDocument, id);

            return null;
        }

        /// <summary>
        /// Builds the key under which part and link documents are cached per source document, owner
        /// and kind. Document id 5, owner "42" and "Part" give "5^42^Part". A null document gives
        /// an empty string.
        /// </summary>
        private static string BuildKey(CadDocumentData document, string ownerId, string info)
        {
            if (document != null)
                return string.Format("{0}^{1}^{2}", document.Id, ownerId, info);

            return string.Empty;
        }

        /// <summary>
        /// Maps document-level variables to transport objects. Any variable that is not real
        /// becomes a string variable, so every variable appears in the result. Expressions are
        /// copied only for non-constant variables. Description, external flag and group are copied
        /// for all of them.
        /// </summary>
        private static List<VariableData> GetVariables(Document selroliaDocument)
        {
            List<VariableData> result = new List<VariableData>();
            foreach (Variable variable in ObsoleteExtensions.SafeGetVariables(selroliaDocument))
            {
                VariableData variableData;
                if (!variable.IsReal)
                {
                    variableData = new StringVariableData
                    {
                        Name = variable.Name,
                        Value = variable.TextValue
                    };
                }
                else
                {
                    variableData = new DoubleVariableData
                    {
                        Name = variable.Name,
                        Value = variable.RealValue
                    };
                }

                // Constant variables leave Expression at its default, so callers can tell a
                // formula from a plain value.
                if (!variable.IsConstant)
                    variableData.Expression = variable.Expression;

                variableData.Description = variable.Comment;
                variableData.IsExternal = variable.External;
                variableData.GroupName = variable.GroupName;
                result.Add(variableData);
            }

            return result;
        }

        /// <summary>
        /// The fragment overloads read the values the fragment overrides. They filter the raw
        /// collection down to FragmentVariableValue items before converting.
        /// </summary>
        private static List<VariableData> GetVariables(Fragment fragment2D)
        {
            return GetVariables(ObsoleteExtensions.SafeGetVariables(fragment2D).OfType<FragmentVariableValue>().ToList());
        }

        private static List<VariableData> GetVariables(Fragment3D fragment3D)
        {
            return GetVariables(SelroLiaDocumentHelper.SafeGetVariables(fragment3D).OfType<FragmentVariableValue>().ToList());
        }

        /// <summary>
        /// Unlike the document overload, this keeps only real and text values and drops anything
        /// else. No expression, description, external flag or group is carried.
        /// </summary>
        private static List<VariableData> GetVariables(List<FragmentVariableValue> selroliaVariables)
        {
            List<VariableData> result = new List<VariableData>();
            foreach (FragmentVariableValue variable in selroliaVariables)
            {
                if (variable.IsReal)
                {
                    result.Add(new DoubleVariableData
                    {
                        Name = variable.Name,
                        Value = variable.RealValue.Value
                    });
                }
                else if (variable.IsText)
                {
                    result.Add(new StringVariableData
                    {
                        Name = variable.Name,
                        Value = variable.TextValue
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// LCS and 2D connector variables both come from connector parameters, so they share one
        /// converter.
        /// </summary>
        private static List<VariableData> GetVariables(LCS lcs)
        {
            return GetVariables(lcs.ConnectorParameters);
        }

        private static List<VariableData> GetVariables(Connector connector)
        {
            return GetVariables(connector.Parameters);
        }

        /// <summary>
        /// Walks the parameters by index. The text test comes first, so a parameter reported as
        /// both text and real is returned as a string. Parameters that are neither are skipped.
        /// </summary>
        private static List<VariableData> GetVariables(ConnectorParameters parameters)
        {
            List<VariableData> result = new List<VariableData>();
            for (int index = 0; index < parameters.Count; index++)
            {
                string name = parameters.GetParameter(index);
                if (parameters.IsText(index))
                {
                    result.Add(new StringVariableData
                    {
                        Name = name,
                        Value = parameters.GetTextValue(index)
                    });
                }
                else if (parameters.IsReal(index))
                {
                    result.Add(new DoubleVariableData
                    {
                        Name = name,
                        Value = parameters.GetRealValue(index)
                    });
                }
            }

            return result;
        }

        /// <summary>
        /// Writes transport variables back into the document in three passes. Doubles go first,
        /// then strings. Each updates a variable with the same name or creates one when no name
        /// matches. A name that exists with the other type is skipped entirely, including its
        /// external flag, comment and group. The last pass sets expressions for entries that carry
        /// one, so an expression is written after any value for the same name. Names are matched
        /// exactly with ==.
        /// </summary>
        private static void SaveVariables(Document selroliaDocument, List<VariableData> variables)
        {
            List<Variable> selroliaVariables = ObsoleteExtensions.SafeGetVariables(selroliaDocument).OfType<Variable>().ToList();

            foreach (DoubleVariableData doubleVariableData in variables.OfType<DoubleVariableData>())
            {
                Variable variable = selroliaVariables.Find(v => v.Name == doubleVariableData.Name);
                if (variable == null)
                {
                    // A new variable is created with the document as owner. The attribute
                    // assignments below then apply to it as well.
                    variable = new Variable(selroliaDocument, doubleVariableData.Name, doubleVariableData.Value);
                }
                else
                {
                    // Type mismatch: the existing variable is left untouched and is not converted.
                    if (!variable.IsReal)
                        continue;

                    variable.RealValue = doubleVariableData.Value;
                }

                variable.External = doubleVariableData.IsExternal;
                variable.Comment = doubleVariableData.Description;
                variable.GroupName = doubleVariableData.GroupName;
            }

            foreach (StringVariableData stringVariableData in variables.OfType<StringVariableData>())
            {
                Variable variable = selroliaVariables.Find(v => v.Name == stringVariableData.Name);
                if (variable == null)
                {
                    // A null string becomes empty when a variable is created. Updating an existing
                    // text variable below passes null through unchanged.
                    variable = new Variable(selroliaDocument, stringVariableData.Name, stringVariableData.Value ?? string.Empty);
                }
                else
                {
                    if (!variable.IsText)
                        continue;

                    variable.TextValue = stringVariableData.Value;
                }

                variable.External = stringVariableData.IsExternal;
                variable.Comment = stringVariableData.Description;
                variable.GroupName = stringVariableData.GroupName;
            }

            // Only non-empty expressions are written, so sending an empty expression does not
            // clear one that is already set.
            foreach (VariableData variableData in variables.Where(v => !string.IsNullOrEmpty(v.Expression)))
            {
                Variable variable = selroliaVariables.Find(v => v.Name == variableData.Name);
                if (variable != null)
                    variable.Expression = variableData.Expression;
            }
        }

        private static void SaveVariables(Fragment fragment2D, List<VariableData> variables)
        {
            SaveVariables(ObsoleteExtensions.SafeGetVariables(fragment2D).OfType<FragmentVariableValue>().ToList(), variables);
        }

        private static void SaveVariables(Fragment3D fragment3D, List<VariableData> variables)
        {
            SaveVariables(SelroLiaDocumentHelper.SafeGetVariables(fragment3D).OfType<FragmentVariableValue>().ToList(), variables);
        }

        /// <summary>
        /// Updates only existing fragment values whose kind matches the incoming data. Unknown
        /// names and mismatched kinds are ignored, and nothing is created or removed. Doubles are
        /// wrapped in Parameter by an explicit conversion before assignment.
        /// </summary>
        private static void SaveVariables(List<FragmentVariableValue> selroliaVariables, List<VariableData> variables)
        {
            foreach (DoubleVariableData doubleVariableData in variables.OfType<DoubleVariableData>())
            {
                FragmentVariableValue variable = selroliaVariables.Find(v => v.Name == doubleVariableData.Name);
                if (variable != null && variable.IsReal)
                    variable.RealValue = (Parameter)doubleVariableData.Value;
            }

            foreach (StringVariableData stringVariableData in variables.OfType<StringVariableData>())
            {
                FragmentVariableValue variable = selroliaVariables.Find(v => v.Name == stringVariableData.Name);
                if (variable != null && variable.IsText)
                    variable.TextValue = stringVariableData.Value;
            }
        }

        /// <summary>
        /// LCS parameters are only updated in place. Unlike the Connector overload, names not
        /// already present are not added.
        /// </summary>
        private static void SaveVariables(LCS lcs, List<VariableData> variables)
        {
            SaveVariables(lcs.ConnectorParameters, variables);
        }

        /// <summary>
        /// Updates existing connector parameters, then adds every incoming double whose name was
        /// not matched. Incoming strings with new names are not added. Example: parameters A (real)
        /// and B (text) with input A=5, C=2.0 and D="x". A is set to 5, C is added as a new
        /// variable, and D is dropped.
        /// </summary>
        private static void SaveVariables(Connector connector, List<VariableData> variables)
        {
            ConnectorParameters parameters = connector.Parameters;
            List<string> visitedVariables = SaveVariables(parameters, variables);
            foreach (DoubleVariableData variableData in variables.OfType<DoubleVariableData>().Where(v => !visitedVariables.Contains(v.Name)))
                connector.AddVariable(variableData.Name, new Parameter(variableData.Value));
        }

        /// <summary>
        /// Returns the names of parameters that had an incoming entry with the same name, whether
        /// or not the value was applied. A name is marked visited even when the kinds differ, such
        /// as a text parameter sent as a double. The Connector overload therefore does not try to
        /// add it again as a new variable.
        /// </summary>
        private static List<string> SaveVariables(ConnectorParameters parameters, List<VariableData> variables)
        {
            // Capacity is sized to the parameter count, which is the most names the list can hold.
            List<string> visitedVariables = new List<string>(parameters.Count);
            for (int index = 0; index < parameters.Count; index++)
            {
                string name = parameters.GetParameter(index);
                VariableData variableData = variables.Find(v => v.Name == name);
                if (variableData == null)
                    continue;

                visitedVariables.Add(name);
                if (parameters.IsText(index))
                {
                    StringVariableData stringVariableData = variableData as StringVariableData;
                    // Null text is stored as empty.
                    if (stringVariableData != null)
                        parameters.SetTextValue(name, stringVariableData.Value ?? string.Empty);
                }
                else if (parameters.IsReal(index))
                {
                    DoubleVariableData doubleVariableData = variableData as DoubleVariableData;
                    if (doubleVariableData != null)
                        parameters.SetRealValue(name, doubleVariableData.Value);
                }
            }

            return visitedVariables;
        }

        /// <summary>
        /// Lists the document's fixing vectors that are 2D connectors, with the coordinates of
        /// their start and end nodes.
        /// </summary>
        private static List<ConnectorData> GetConnectors2D(Document selroliaDocument)
        {
            List<ConnectorData> result = new List<ConnectorData>();
            foreach (Connector connector in ObsoleteExtensions.SafeGetFixingVectors(selroliaDocument).OfType<Connector>())
            {
                result.Add(new Connector2DData
                {
                    Name = connector.Name,
                    UniqueId = ObsoleteExtensions.SafeGetId(connector).ToString(),
                    StartNode = CreatePoint(connector.StartNode.Coordinates),
                    EndNode = CreatePoint(connector.EndNode.Coordinates)
                });
            }

            return result;
        }

        /// <summary>
        /// 3D connectors are the point-based coordinate systems flagged as connectors. GetLCSs
        /// below takes the complementary set, so each PointsLCS appears in exactly one of the two
        /// lists.
        /// </summary>
        private static List<ConnectorData> GetConnectors3D(Document selroliaDocument)
        {
            List<ConnectorData> result = new List<ConnectorData>();
            foreach (PointsLCS selroliaLCS in ObsoleteExtensions.SafeGetLCSs(selroliaDocument).OfType<PointsLCS>().Where(l => l.IsConnector()).ToArray())
            {
                LcsData lcsData = CreateLCS(selroliaLCS);
                // Name and UniqueId are repeated from the LCS data so the connector can be matched
                // without looking inside Lcs.
                result.Add(new Connector3DData
                {
                    Name = lcsData.Name,
                    UniqueId = lcsData.UniqueId,
                    Lcs = lcsData
                });
            }

            return result;
        }

        private static List<LcsData> GetLCSs(Document selroliaDocument)
        {
            List<LcsData> result = new List<LcsData>();
            foreach (PointsLCS selroliaLCS in ObsoleteExtensions.SafeGetLCSs(selroliaDocument).OfType<PointsLCS>().Where(l => !l.IsConnector()).ToArray())
                result.Add(CreateLCS(selroliaLCS));

            return result;
        }

        /// <summary>
        /// Only names are available for a fragment: its default LCS first, then each elevable LCS
        /// name, skipping empty names. Coordinates and ids are not filled in.
        /// </summary>
        private static List<LcsData> GetLCSs(Fragment3D selroliaFragment)
        {
            List<LcsData> result = new List<LcsData>();
            string defaultLCS = selroliaFragment.GetDefaultLCS();
            if (!string.IsNullOrEmpty(defaultLCS))
                result.Add(new LcsData { Name = defaultLCS });

            foreach (string lcsName in selroliaFragment.GetElevableLCS())
            {
                if (!string.IsNullOrEmpty(lcsName))
                    result.Add(new LcsData { Name = lcsName });
            }

            return result;
        }

        /// <summary>
        /// The origin is a point and the three axes are directions. Both are packed into
        /// Point3DData through the overloads below. UniqueId uses the same SafeGetId text that
        /// GetModelObject parses back.
        /// </summary>
        private static LcsData CreateLCS(PointsLCS selroliaLCS)
        {
            Point3DData origin = CreatePoint(selroliaLCS.Geometry.Origin);
            Point3DData pointX = CreatePoint(selroliaLCS.Geometry.DirectionX);
            Point3DData pointY = CreatePoint(selroliaLCS.Geometry.DirectionY);
            Point3DData pointZ = CreatePoint(selroliaLCS.Geometry.DirectionZ);
            return new LcsData
            {
                Name = selroliaLCS.Name,
                UniqueId = ObsoleteExtensions.SafeGetId(selroliaLCS).ToString(),
                Origin = origin,
                PointX = pointX,
                PointY = pointY,
                PointZ = pointZ
            };
        }

        private static Point2DData CreatePoint(SelroLia.Drawing.Point point)
        {
            return new Point2DData { X = point.X, Y = point.Y };
        }

        private static Point3DData CreatePoint(ModelDirection direction)
        {
            return new Point3DData { X = direction.X, Y = direction.Y, Z = direction.Z };
        }

        private static Point3DData CreatePoint(ModelPoint3D point)
        {
            return new Point3DData { X = point.X, Y = point.Y, Z = point.Z };
        }

        /// <summary>
        /// Opens the fragment's part as a separate document saved beside the source file. It is
        /// registered with deleteOnClose set to true, so Close removes that generated file from
        /// disk.
        /// </summary>
        private CadDocumentData OpenPart(Fragment3D fragment, string key)
        {
            Fragment.OpenPartOptions options = CreateOpenPartOptions(fragment.Document.FileName, fragment.Name);
            return RegisterDocumentInfo(fragment.OpenPart(options), key, true);
        }

        private CadDocumentData OpenPart(Fragment fragment, string key)
        {
            Fragment.OpenPartOptions options = CreateOpenPartOptions(fragment.Document.FileName, fragment.Name);
            return RegisterDocumentInfo(fragment.OpenPart(options), key, true);
        }

        /// <summary>
        /// Opens the file the fragment links to and returns null when the fragment has no link. It
        /// is registered with deleteOnClose set to false, so Close closes the document without
        /// deleting the file.
        /// </summary>
        private CadDocumentData OpenLink(Fragment3D fragment, string key)
        {
            FileLink fileLink = fragment.FileLink;
            if (fileLink == null)
                return null;

            // The two false arguments are passed through as given.
            Document linkedDocument = Application.OpenDocument(fileLink, false, false);
            return RegisterDocumentInfo(linkedDocument, key, false);
        }

        private CadDocumentData OpenLink(Fragment fragment, string key)
        {
            FileLink fileLink = fragment.FileLink;
            if (fileLink == null)
                return null;

            Document linkedDocument = Application.OpenDocument(fileLink, false, false);
            return RegisterDocumentInfo(linkedDocument, key, false);
        }

        /// <summary>
        /// Builds quiet open-part options that save the new document, substitute geometry, status
        /// and variables, and name the document after the source file and the fragment. Characters
        /// not allowed in file names are replaced with spaces. Example on Windows: path
        /// C:\models\Asm.grb and fragment Bolt:1 give the title Asm^Bolt 1^TFCS.grb and the path
        /// C:\models\Asm^Bolt 1^TFCS.grb.
        /// </summary>
        private static Fragment.OpenPartOptions CreateOpenPartOptions(string path, string fragmentName)
        {
            Fragment.OpenPartOptions options = new Fragment.OpenPartOptions
            {
                QuietMode = true,
                SaveDocument = true,
                DontShowDocument = false,
                SubstituteGeometry = true,
                SubstituteStatus = true,
                SubstituteVariables = true
            };

            StringBuilder safeName = new StringBuilder(fragmentName);
            foreach (char invalidChar in System.IO.Path.GetInvalidFileNameChars())
                safeName.Replace(invalidChar, ' ');

            string title = System.IO.Path.GetFileNameWithoutExtension(path) + "^" + safeName + "^TFCS" + System.IO.Path.GetExtension(path);
            options.DocumentTitle = title;
            // The part is placed in the source file's directory, so Close deletes it from there
            // when DeleteOnClose is set.
            options.DocumentPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path), title);
            return options;
        }

        /// <summary>
        /// Finds a part or link document opened earlier under the same key by scanning every entry.
        /// An entry with missing data or a missing document is removed and null is returned, so the
        /// caller opens a fresh one.
        /// </summary>
        private CadDocumentData GetDocument(string key)
        {
            DocumentInfo documentInfo = _documentMap.Values.FirstOrDefault(d => d.Key == key);
            if (documentInfo != null)
            {
                if (documentInfo.Document == null || documentInfo.SelroliaDocument == null)
                    _documentMap.Remove(documentInfo.Id);
                else
                    return documentInfo.Document;
            }

            return null;
        }

        /// <summary>
        /// Wraps a newly opened document in new CadDocumentData with a generated id and stores it
        /// in _documentMap, where GetDocument finds it before the shared registry. The data carries
        /// no context and is never read-only. A null document returns null without registering
        /// anything.
        /// </summary>
        private CadDocumentData RegisterDocumentInfo(Document selroliaDocument, string key, bool deleteOnClose = false)
        {
            if (selroliaDocument == null)
                return null;

            DocumentInfo documentInfo = new DocumentInfo(new CadDocumentData
            {
                Id = CadDocumentIdGenerator.Generate(),
                Path = selroliaDocument.FileName,
                ReadOnly = false
            }, selroliaDocument, key);
            documentInfo.DeleteOnClose = deleteOnClose;

            // Indexer assignment replaces any entry with the same id instead of throwing.
            _documentMap[documentInfo.Id] = documentInfo;
            return documentInfo.Document;
        }

        /// <summary>
        /// Builds an intersection between the solids of two fragments. It records the ids of solid
        /// operations already present and splits each fragment into separate bodies with a
        /// Separation. After applying changes, it treats any solid operation whose id was not seen
        /// before as produced by that split. Bodies from the first fragment become first operands
        /// and must not clash with each other. Bodies from the second fragment become second
        /// operands. Returns null when the two fragments yield different body counts.
        /// </summary>
        private static BooleanOperation CreateCompareOperation(Document selroliaDocument, Fragment3D fragment1, Fragment3D fragment2)
        {
            BooleanOperation operation = new BooleanOperation(selroliaDocument)
            {
                Function = BooleanOperation.FunctionType.Intersection
            };

            // Baseline of existing ids, so only operations created by the separations below are
            // picked up.
            HashSet<uint> visitedIds = new HashSet<uint>(GetSolidOperations(selroliaDocument).Select(op => ObsoleteExtensions.SafeGetId(op)));

            Separation separation1 = new Separation(selroliaDocument) { Source = fragment1 };
            // ApplyChanges lets the separation produce its bodies before they are enumerated.
            selroliaDocument.ApplyChanges();
            visitedIds.Add(ObsoleteExtensions.SafeGetId(separation1));

            List<Operation> firstOperations = new List<Operation>();
            foreach (Operation solidOperation in GetSolidOperations(selroliaDocument))
            {
                // HashSet.Add returns false for ids already seen. This filters out the baseline
                // and also stops the second loop from taking the first fragment's bodies.
                // Operations that also carry surface geometry are excluded.
                if (visitedIds.Add(ObsoleteExtensions.SafeGetId(solidOperation)) && solidOperation.Geometry.Surface == null)
                {
                    // Throws instead of returning null, so Compare reports an error when the first
                    // fragment has clashing bodies.
                    if (IsIntersected(firstOperations, solidOperation))
                        throw new InvalidOperationException("Тела внутри фрагмента не должны пересекаться: " + fragment1.Name);

                    firstOperations.Add(solidOperation);
                    operation.FirstOperands.Add(new BooleanOperation.OperandsArray.Operand(solidOperation, false));
                }
            }

            Separation separation2 = new Separation(selroliaDocument) { Source = fragment2 };
            selroliaDocument.ApplyChanges();
            visitedIds.Add(ObsoleteExtensions.SafeGetId(separation2));

            foreach (Operation solidOperation in GetSolidOperations(selroliaDocument))
            {
                if (visitedIds.Add(ObsoleteExtensions.SafeGetId(solidOperation)) && solidOperation.Geometry.Surface == null)
                    operation.SecondOperands.Add(new BooleanOperation.OperandsArray.Operand(solidOperation, false));
            }

            // Different counts, such as three bodies against two, give null. Compare treats null
            // as no result and keeps NaN.
            if (operation.FirstOperands.Count != operation.SecondOperands.Count)
                return null;

            selroliaDocument.ApplyChanges();
            return operation;
        }

        /// <summary>
        /// Lazy query, so each enumeration re-reads the document. Calls made after ApplyChanges
        /// therefore see newly created operations. Suppressed operations and those without solid
        /// geometry are left out.
        /// </summary>
        private static IEnumerable<Operation> GetSolidOperations(Document selroliaDocument)
        {
            return ObsoleteExtensions.SafeGetOperations(selroliaDocument)
                .OfType<Operation>()
                .Where(op => !op.Suppression.Suppress && op.Geometry != null && op.Geometry.Solid != null);
        }

        /// <summary>
        /// Compares only the first body of each operation. A null first body in the checked
        /// operation counts as no clash, and a null body in the list is skipped.
        /// </summary>
        private static bool IsIntersected(List<Operation> operations, Operation checkedOperation)
        {
            ModelBody checkedBody = checkedOperation.Geometry.Solid[0];
            if (checkedBody == null)
                return false;

            foreach (Operation operation in operations)
            {
                ModelBody body = operation.Geometry.Solid[0];
                if (body != null && checkedBody.ClashBody(body) == BaseBody.TypeOfClashing.Clash)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Regenerates the intersection and measures how far its volume is from each fragment's
        /// volume, returning the larger gap. Example: volumes 10 and 12 with intersection 9 give
        /// gaps 1 and 3, so the result is 3. Volumes 10 and 10.0005 with intersection 10 give
        /// 0.0005, which is below the default 0.001, so the result is 0. A missing volume property
        /// returns 0.
        /// </summary>
        private double GetDifferenceVolume(BooleanOperation booleanOperation, double volume1, double volume2)
        {
            // Regenerated first so the volume read next reflects the latest transformation of the
            // inserted fragment.
            booleanOperation.Regenerate(false);
            double? volume = booleanOperation.GetRealProperty("volume");
            if (!volume.HasValue)
                return 0d;

            volume1 = Math.Abs(volume1 - volume.Value);
            volume2 = Math.Abs(volume2 - volume.Value);
            volume = Math.Max(volume1, volume2);
            if (volume.Value < Accuracy)
                volume = 0d;

            return volume.Value;
        }

        /// <summary>
        /// Applies a rotation set to the inserted fragment using the transformation model of the
        /// loaded API. Versions before 14 get a move-rotate transformation and later ones a base
        /// transformation group. Callers pass both forms and only one runs. ApplyChanges afterwards
        /// applies the new position before the caller measures.
        /// </summary>
        private static void Transform(Document selroliaDocument, Fragment3D fragment, Action<MoveRotateTransformation> transformationAction12, Action<TransformationGroup> transformationAction14)
        {
            if (APILoader.Version < new Version(14, 0))
                Transform12(selroliaDocument, fragment, transformationAction12);
            else
                Transform14(fragment, transformationAction14);

            selroliaDocument.ApplyChanges();
        }

        /// <summary>
        /// Removes the first group already named TransformationName, then adds a fresh one. Because
        /// the old group is replaced, each call sets the rotation from the inserted position
        /// instead of adding to the previous rotation. index counts every group, null ones
        /// included, so it stays aligned with the collection positions.
        /// </summary>
        private static void Transform14(Fragment3D fragment, Action<TransformationGroup> transformationAction)
        {
            int index = 0;
            foreach (TransformationGroup group in fragment.Transformations.GetBaseTransfGroups())
            {
                if (group != null && group.Name == TransformationName)
                {
                    fragment.Transformations.DeleteBaseTransfGroup(index);
                    // Leaves the loop at once because the collection has just changed.
                    break;
                }

                index++;
            }

            TransformationGroup transformationGroup = fragment.Transformations.AddBaseTransfGroup();
            transformationGroup.Name = TransformationName;
            transformationAction(transformationGroup);
        }

        /// <summary>
        /// Same replace-then-add scheme on the fragment's volatile transformations. The callback
        /// configures the new transformation before it is added.
        /// </summary>
        private static void Transform12(Document selroliaDocument, Fragment3D fragment, Action<MoveRotateTransformation> transformationAction)
        {
            TransformationContainer transformations = fragment.VolatileTransformations;
            int index = 0;
            foreach (object item in transformations)
            {
                Transformation existing = item as Transformation;
                if (existing != null && existing.Name == TransformationName)
                {
                    transformations.RemoveAt(index);
                    break;
                }

                index++;
            }

            MoveRotateTransformation transformation = new MoveRotateTransformation(selroliaDocument);
            transformation.Name = TransformationName;
            transformationAction(transformation);
            transformations.Add(transformation);
        }

        /// <summary>
        /// Like every public handler here that checks the dispatcher, this body runs only when
        /// IsMainDispatcher is true; otherwise the same call is handed to DispatcherHelper.Invoke.
        /// </summary>
        public override ValueTask<CadDocumentRequestResult> Open(string path, bool readOnly, byte[] byteContext, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => Open(path, readOnly, byteContext, context));

            // The deserialized context, the path and the mode together form the lookup context.
            // CreateContext later copies the same fields from CadDocumentData to find the document
            // again.
            SelroLiaFileContext fileContext = new SelroLiaFileContext
            {
                PathName = path,
                Context = DeserializeContext(byteContext),
                ReadOnly = readOnly
            };
            return OpenDocumentRequest(fileContext, SharedDocument.OpenDocument<SelroLiaSharedDocument>);
        }

        /// <summary>
        /// Same as Open, but the document is identified by a reference object guid instead of a
        /// path.
        /// </summary>
        public override ValueTask<CadDocumentRequestResult> OpenVirtual(Guid referenceObjectGuid, bool readOnly, byte[] byteContext, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => OpenVirtual(referenceObjectGuid, readOnly, byteContext, context));

            SelroLiaFileContext fileContext = new SelroLiaFileContext
            {
                VirtualAssembly = referenceObjectGuid,
                Context = DeserializeContext(byteContext),
                ReadOnly = readOnly
            };
            return OpenDocumentRequest(fileContext, SharedDocument.OpenVirtualDocument<SelroLiaSharedDocument>);
        }

        /// <summary>
        /// Null bytes mean no context. Otherwise the bytes are read back with BinaryFormatter. This
        /// runs in Open before OpenDocumentRequest, outside its try block, so a deserialization
        /// exception leaves Open without being set on a result.
        /// </summary>
        private object DeserializeContext(byte[] byteContext)
        {
            if (byteContext == null)
                return null;

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(byteContext))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                return formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Reuses an existing shared document where it can and opens one otherwise. A document in
        /// the requested mode is reused unless it is disposed. Otherwise the opposite mode is
        /// tried: an existing read-only document is closed when writing was requested, while a
        /// writable one is reused for a read-only request. Each call returns new CadDocumentData
        /// with a fresh id, even when the document is reused.
        /// </summary>
        private ValueTask<CadDocumentRequestResult> OpenDocumentRequest(SelroLiaFileContext fileContext, Func<SelroLiaFileContext, SelroLiaSharedDocument> openDocumentFunc)
        {
            CadDocumentRequestResult result = new CadDocumentRequestResult();
            try
            {
                SelroLiaSharedDocument sharedDocument = SharedDocument.FindDocumentByContext(fileContext) as SelroLiaSharedDocument;
                if (sharedDocument == null)
                {
                    // Trace: writable is requested and none is found. The flag flips to read-only
                    // and one is found. ReadOnly is now true, so that document is closed. The flag
                    // flips back and a writable document is opened below.
                    fileContext.ReadOnly = !fileContext.ReadOnly;
                    sharedDocument = SharedDocument.FindDocumentByContext(fileContext) as SelroLiaSharedDocument;
                    if (sharedDocument != null)
                    {
                        if (fileContext.ReadOnly || sharedDocument.Document.IsDisposed)
                        {
                            SharedDocument.CloseDocument(sharedDocument);
                            sharedDocument = null;
                        }
                    }

                    // Restores the requested mode, which the open call and the returned data both
                    // use.
                    fileContext.ReadOnly = !fileContext.ReadOnly;
                }
                else if (sharedDocument.Document.IsDisposed)
                {
                    SharedDocument.CloseDocument(sharedDocument);
                    sharedDocument = null;
                }

                if (sharedDocument == null)
                    sharedDocument = openDocumentFunc(fileContext);

                // ReadOnly reports the requested mode, even when a writable document was reused
                // for a read-only request.
                result.Value = sharedDocument != null
                    ? new CadDocumentData
                    {
                        Id = CadDocumentIdGenerator.Generate(),
                        Path = sharedDocument?.Document.FileName,
                        ReadOnly = fileContext.ReadOnly,
                        Context = fileContext.Context,
                        VirtualAssembly = fileContext.VirtualAssembly
                    }
                    : null;
            }
            catch (Exception ex)
            {
                // A failure inside the try becomes an error on the result instead of an exception
                // crossing the call boundary.
                result.SetError(ex);
            }

            return new ValueTask<CadDocumentRequestResult>(result);
        }

        /// <summary>
        /// Closes either a tracked part or link document or a shared one. Automatic nomenclature
        /// update is turned off for the duration and restored in finally, even after an error. The
        /// save flag applies only to shared documents. Tracked documents are closed without saving
        /// and are deleted from disk when marked DeleteOnClose.
        /// </summary>
        public override ValueTask<RequestResult> Close(CadDocumentData document, bool save, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => Close(document, save, context));

            RequestResult result = new RequestResult();
            if (document == null)
                return new ValueTask<RequestResult>(result);

            bool autoUpdateNomenclature = SelroLiaCADSettings.SafeGetAutoUpdateNomenclature();
            try
            {
                SelroLiaCADSettings.SafeSetAutoUpdateNomenclature(false);
                DocumentInfo documentInfo;
                if (_documentMap.TryGetValue(document.Id, out documentInfo))
                {
                    // The entry is removed before closing, so a failing Close cannot leave a stale
                    // entry behind.
                    _documentMap.Remove(document.Id);
                    if (documentInfo.SelroliaDocument != null)
                    {
                        // The file name is read before Close, while the document object is still
                        // open.
                        string fileName = documentInfo.SelroliaDocument.FileName;
                        documentInfo.SelroliaDocument.Close();
                        if (documentInfo.DeleteOnClose && System.IO.File.Exists(fileName))
                            System.IO.File.Delete(fileName);
                    }
                }
                else
                {
                    SelroLiaSharedDocument sharedDocument = SharedDocument.FindDocumentByContext(CreateContext(document)) as SelroLiaSharedDocument;
                    if (sharedDocument != null)
                    {
                        if (save)
                        {
                            // Resolved again through GetDocument. SaveAs to its own file name
                            // writes the document in place.
                            Document selroliaDocument = GetDocument(document);
                            selroliaDocument?.SaveAs(selroliaDocument.FileName);
                        }

                        SharedDocument.CloseDocument(sharedDocument);
                    }
                }
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }
            finally
            {
                SelroLiaCADSettings.SafeSetAutoUpdateNomenclature(autoUpdateNomenclature);
            }

            return new ValueTask<RequestResult>(result);
        }

        /// <summary>
        /// Exports the document to the format given by the extension of exportContext.Path, or
        /// produces a representation string when IsRepresentation is set. Value holds the path on
        /// success or the representation text, and stays empty when nothing was produced.
        /// </summary>
        public override ValueTask<StringRequestResult> Export(CadDocumentData document, ExportContext exportContext, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => Export(document, exportContext, context));

            StringRequestResult result = new StringRequestResult { Value = string.Empty };
            if (context == null)
                return new ValueTask<StringRequestResult>(result);

            try
            {
                string path = exportContext.Path;
                // The extension is lowercased so .PDF and .pdf take the same case. A null path
                // makes ToLower throw inside the try, and the error is reported on the result.
                string extension = System.IO.Path.GetExtension(path).ToLower();
                if (string.IsNullOrEmpty(extension))
                    return new ValueTask<StringRequestResult>(result);

                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<StringRequestResult>(result);

                if (exportContext.IsRepresentation)
                {
                    // An empty representation leaves Value as the empty string set above.
                    string representation = SelroLia.DOCsFilePreview.Extensions.RepresentationExportExtension.GenerateRepresentation(selroliaDocument, exportContext);
                    if (!string.IsNullOrEmpty(representation))
                        result.Value = representation;
                }
                else
                {
                    bool exported;
                    switch (extension)
                    {
                        case ".pdf":
                            exported = DocumentExportExtension.ExportToPDF(selroliaDocument, exportContext);
                            break;
                        case ".tif":
                        case ".tiff":
                            exported = DocumentExportExtension.ExportToTiff(selroliaDocument, exportContext);
                            break;
                        case ".gif":
                        case ".bmp":
                        case ".bmf":
                        case ".emf":
                        case ".wmf":
                        case ".jpg":
                        case ".png":
                        case ".tga":
                            exported = DocumentExportExtension.ExportToImage(selroliaDocument, path, exportContext);
                            break;
                        case ".dwg":
                        case ".dxb":
                        case ".dxf":
                            exported = DocumentExportExtension.ExportToACAD(selroliaDocument, exportContext, false);
                            break;
                        case ".grb":
                            exported = DocumentExportExtension.ExportToGRB(selroliaDocument, exportContext);
                            break;
                        default:
                            // Extensions not listed go to ExportToOther with only the path.
                            exported = DocumentExportExtension.ExportToOther(selroliaDocument, path);
                            break;
                    }

                    // Only a reported success sets Value to the target path. A false result leaves
                    // it empty.
                    if (exported)
                        result.Value = path;
                }
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<StringRequestResult>(result);
        }

        /// <summary>
        /// Default regeneration updates product structures, all links and projections, but not the
        /// bill of materials.
        /// </summary>
        public override ValueTask<RequestResult> Regenerate(CadDocumentData document, ServerCallContext context)
        {
            RegenerateOption regenerateOption = RegenerateOption.UpdateProductStructures | RegenerateOption.UpdateAllLinks | RegenerateOption.Projections;
            return RegenerateWithOption(document, regenerateOption, context);
        }

        public override ValueTask<RequestResult> RegenerateWithOption(CadDocumentData document, RegenerateOption regenerateOption, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => RegenerateWithOption(document, regenerateOption, context));

            RequestResult result = new RequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<RequestResult>(result);

                // All turns every option on. For example, Projections | All sets all four,
                // including UpdateBillOfMaterials.
                bool all = regenerateOption.HasFlag(RegenerateOption.All);
                RegenerateOptions options = new RegenerateOptions
                {
                    UpdateProductStructures = regenerateOption.HasFlag(RegenerateOption.UpdateProductStructures) | all,
                    UpdateAllLinks = regenerateOption.HasFlag(RegenerateOption.UpdateAllLinks) | all,
                    Projections = regenerateOption.HasFlag(RegenerateOption.Projections) | all,
                    UpdateBillOfMaterials = regenerateOption.HasFlag(RegenerateOption.UpdateBillOfMaterials) | all
                };
                selroliaDocument.Regenerate(options);
                return new ValueTask<RequestResult>(result);
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<RequestResult>(result);
        }

        /// <summary>
        /// Runs a quality script on the document, saves its report to reportFilePath and returns
        /// each result converted. Paths are checked before the document is looked up, so an invalid
        /// path fails even for an unknown document. An empty script path falls back to the default
        /// script in application settings, and an error is raised if that is empty too.
        /// </summary>
        public override ValueTask<QualityAnalysisCollectionRequestResult> Analyze3DModelQuality(CadDocumentData document, string reportFilePath, string analysisScript, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => Analyze3DModelQuality(document, reportFilePath, analysisScript, context));

            QualityAnalysisCollectionRequestResult result = new QualityAnalysisCollectionRequestResult();
            try
            {
                if (!IsValidFilePath(reportFilePath))
                    throw new InvalidOperationException("Report path is invalid");

                if (!string.IsNullOrEmpty(analysisScript) && !IsValidFilePath(analysisScript))
                    throw new InvalidOperationException("Script path is invalid");

                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<QualityAnalysisCollectionRequestResult>(result);

                analysisScript = string.IsNullOrEmpty(analysisScript) ? Application.Settings.QualityManagement.DefaultScript : analysisScript;
                if (string.IsNullOrEmpty(analysisScript))
                    throw new InvalidOperationException("Script path is empty");

                // The script and its run result are both disposed after the report is saved.
                // ToArray forces the conversion inside the using block, while the results are
                // still available.
                using (Script script = Script.TryLoadFromFile(analysisScript) ?? throw new InvalidOperationException("CAD script not found"))
                using (RunScriptResult runScriptResult = script.Run(selroliaDocument))
                {
                    runScriptResult.SaveToFile(reportFilePath);
                    result.Value = runScriptResult.Select<RunResult, QualityAnalysisResult>(ConvertToModelQualityResult).ToArray();
                }
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<QualityAnalysisCollectionRequestResult>(result);
        }

        /// <summary>
        /// A path is valid when GetFullPath accepts it and it names a file. C:\reports\ fails
        /// because its file name part is empty. Paths that GetFullPath rejects return false through
        /// the catch.
        /// </summary>
        private static bool IsValidFilePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return false;

            try
            {
                return !string.IsNullOrWhiteSpace(System.IO.Path.GetFileName(System.IO.Path.GetFullPath(path)));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// State is the run state's integer divided by 100 with integer division, so 205 and 299
        /// both map to 2.
        /// </summary>
        private static QualityAnalysisResult ConvertToModelQualityResult(RunResult runResult)
        {
            return new QualityAnalysisResult
            {
                State = (QualityAnalysisState)((int)runResult.State / 100),
                FullMessage = runResult.FullMessage,
                ShortMessage = runResult.ShortMessage,
                IsFixable = runResult.IsFixable
            };
        }

        /// <summary>
        /// An empty ownerId returns the document's variables. Otherwise the owner is resolved by id
        /// and handled according to its kind. An unknown id, or an owner of any other kind, leaves
        /// Value unset.
        /// </summary>
        public override ValueTask<VariableCollectionRequestResult> GetVariables(CadDocumentData document, string ownerId, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetVariables(document, ownerId, context));

            VariableCollectionRequestResult result = new VariableCollectionRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<VariableCollectionRequestResult>(result);

                if (string.IsNullOrEmpty(ownerId))
                {
                    result.Value = GetVariables(selroliaDocument);
                }
                else
                {
                    ModelObject owner = GetModelObject(selroliaDocument, ownerId);
                    if (owner == null)
                        return new ValueTask<VariableCollectionRequestResult>(result);

                    // Kinds are tested with IsKindOf in this order, and the first match wins.
                    if (owner.IsKindOf(ObjectType.Fragment))
                        result.Value = GetVariables((Fragment)owner);
                    else if (owner.IsKindOf(ObjectType.Fragment3D))
                        result.Value = GetVariables((Fragment3D)owner);
                    else if (owner.IsKindOf(ObjectType.LCS))
                        result.Value = GetVariables((LCS)owner);
                    else if (owner.IsKindOf(ObjectType.Connector))
                        result.Value = GetVariables((Connector)owner);
                }
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<VariableCollectionRequestResult>(result);
        }

        /// <summary>
        /// Writes the variables inside one undoable change named after the owner, then returns a
        /// fresh read of the same owner's variables. A missing owner or any exception cancels the
        /// change. The exception is rethrown to the outer catch and reported on the result.
        /// </summary>
        public override ValueTask<VariableCollectionRequestResult> SaveVariables(CadDocumentData document, string ownerId, List<VariableData> variables, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => SaveVariables(document, ownerId, variables, context));

            VariableCollectionRequestResult result = new VariableCollectionRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<VariableCollectionRequestResult>(result);

                selroliaDocument.BeginChanges("SaveVariables " + ownerId);
                try
                {
                    if (string.IsNullOrEmpty(ownerId))
                    {
                        SaveVariables(selroliaDocument, variables);
                    }
                    else
                    {
                        ModelObject owner = GetModelObject(selroliaDocument, ownerId);
                        if (owner == null)
                        {
                            selroliaDocument.CancelChanges();
                            return new ValueTask<VariableCollectionRequestResult>(result);
                        }

                        if (owner.IsKindOf(ObjectType.Fragment))
                            SaveVariables((Fragment)owner, variables);
                        else if (owner.IsKindOf(ObjectType.Fragment3D))
                            SaveVariables((Fragment3D)owner, variables);
                        else if (owner.IsKindOf(ObjectType.LCS))
                            SaveVariables((LCS)owner, variables);
                        else if (owner.IsKindOf(ObjectType.Connector))
                            SaveVariables((Connector)owner, variables);
                    }
                }
                catch
                {
                    selroliaDocument.CancelChanges();
                    throw;
                }

                selroliaDocument.EndChanges();
                // Rereads through the public GetVariables, which is already on the main
                // dispatcher. The caller therefore gets the stored state rather than an echo of
                // its input; entries skipped for a type mismatch show their old values.
                return GetVariables(document, ownerId, context);
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<VariableCollectionRequestResult>(result);
        }

        /// <summary>
        /// Lists every 2D fragment by name and id. The ids are the text that GetModelObject parses
        /// back.
        /// </summary>
        public override ValueTask<FragmentCollectionRequestResult> GetFragments2D(CadDocumentData document, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetFragments2D(document, context));

            FragmentCollectionRequestResult result = new FragmentCollectionRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<FragmentCollectionRequestResult>(result);

                List<FragmentData> fragments = new List<FragmentData>();
                foreach (Fragment fragment in ObsoleteExtensions.SafeGetFragments(selroliaDocument))
                {
                    fragments.Add(new Fragment2DData
                    {
                        Name = fragment.Name,
                        UniqueId = ObsoleteExtensions.SafeGetId(fragment).ToString()
                    });
                }

                result.Value = fragments;
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<FragmentCollectionRequestResult>(result);
        }

        public override ValueTask<FragmentCollectionRequestResult> GetFragments3D(CadDocumentData document, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetFragments3D(document, context));

            FragmentCollectionRequestResult result = new FragmentCollectionRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<FragmentCollectionRequestResult>(result);

                List<FragmentData> fragments = new List<FragmentData>();
                foreach (Fragment3D fragment in ObsoleteExtensions.SafeGetFragments3D(selroliaDocument))
                {
                    // Suppressed 3D fragments are left out of the list.
                    if (fragment.Suppression.Suppress)
                        continue;

                    fragments.Add(new Fragment3DData
                    {
                        Name = fragment.Name,
                        UniqueId = ObsoleteExtensions.SafeGetId(fragment).ToString()
                    });
                }

                result.Value = fragments;
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<FragmentCollectionRequestResult>(result);
        }

        /// <summary>
        /// Only the document itself can own 2D connectors here. A non-empty ownerId leaves Value
        /// unset. GetConnectors3D below follows the same rule.
        /// </summary>
        public override ValueTask<ConnectorCollectionRequestResult> GetConnectors2D(CadDocumentData document, string ownerId, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetConnectors2D(document, ownerId, context));

            ConnectorCollectionRequestResult result = new ConnectorCollectionRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<ConnectorCollectionRequestResult>(result);

                if (string.IsNullOrEmpty(ownerId))
                    result.Value = GetConnectors2D(selroliaDocument);
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<ConnectorCollectionRequestResult>(result);
        }

        public override ValueTask<ConnectorCollectionRequestResult> GetConnectors3D(CadDocumentData document, string ownerId, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetConnectors3D(document, ownerId, context));

            ConnectorCollectionRequestResult result = new ConnectorCollectionRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<ConnectorCollectionRequestResult>(result);

                if (string.IsNullOrEmpty(ownerId))
                    result.Value = GetConnectors3D(selroliaDocument);
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<ConnectorCollectionRequestResult>(result);
        }

        /// <summary>
        /// Without an owner, returns the document's coordinate systems that are not connectors.
        /// With a Fragment3D owner, returns only its LCS names. Any other owner leaves Value unset.
        /// </summary>
        public override ValueTask<LCSCollectionRequestResult> GetLCSs(CadDocumentData document, string ownerId, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetLCSs(document, ownerId, context));

            LCSCollectionRequestResult result = new LCSCollectionRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<LCSCollectionRequestResult>(result);

                if (string.IsNullOrEmpty(ownerId))
                {
                    result.Value = GetLCSs(selroliaDocument);
                }
                else
                {
                    ModelObject owner = GetModelObject(selroliaDocument, ownerId);
                    if (owner == null)
                        return new ValueTask<LCSCollectionRequestResult>(result);

                    if (owner.IsKindOf(ObjectType.Fragment3D))
                        result.Value = GetLCSs((Fragment3D)owner);
                }
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<LCSCollectionRequestResult>(result);
        }

        /// <summary>
        /// Inserts a 3D fragment from fragmentPath at the target LCS. It reuses a file link with
        /// the same path and embedded flag when one exists. byConnector chooses alignment by
        /// connector or by LCS, and only the LCS route replaces a null fragmentLCSName with empty
        /// text. The FileLink is disposed once the fragment is created, and the change is committed
        /// with EndChanges.
        /// </summary>
        public override ValueTask<Fragment3DRequestResult> InsertFragment3D(CadDocumentData targetDocument, string targetLCSName, string fragmentPath, string fragmentLCSName, bool byConnector, bool embedded, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => InsertFragment3D(targetDocument, targetLCSName, fragmentPath, fragmentLCSName, byConnector, embedded, context));

            Fragment3DRequestResult result = new Fragment3DRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(targetDocument);
                if (selroliaDocument == null)
                    return new ValueTask<Fragment3DRequestResult>(result);

                LCS targetLCS = SelroLiaDocumentHelper.GetLCS(selroliaDocument, targetLCSName);
                selroliaDocument.BeginChanges("InsertFragment3D " + fragmentPath);
                using (FileLink fileLink = selroliaDocument.FileLinks.FirstOrDefault(l => l.IsEmbedded == embedded && l.FilePath == fragmentPath)
                    ?? new FileLink(selroliaDocument, fragmentPath, embedded))
                {
                    Fragment3D fragment = byConnector
                        ? SelroLiaDocumentHelper.InsertFragmentByConnector(fileLink, fragmentLCSName, targetLCS)
                        : SelroLiaDocumentHelper.InsertFragmentByLCS(fileLink, fragmentLCSName ?? string.Empty, targetLCS);

                    result.Value = new Fragment3DData
                    {
                        Name = fragment.Name,
                        UniqueId = ObsoleteExtensions.SafeGetId(fragment).ToString()
                    };
                }

                selroliaDocument.EndChanges();
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<Fragment3DRequestResult>(result);
        }

        /// <summary>
        /// With no selection, the whole document is saved to nomenclature. Otherwise only product
        /// structures whose ObjectId text matches one sent by the caller are saved. If none match,
        /// an exception is thrown and returned on the result.
        /// </summary>
        public override ValueTask<RequestResult> SaveInNomenclature(CadDocumentData documentData, bool recursive, bool autoCheckIn, ICollection<ProductStructureData> productStructures, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => SaveInNomenclature(documentData, recursive, autoCheckIn, productStructures, context));

            RequestResult result = new RequestResult();
            try
            {
                Document selroliaDocument = GetDocument(documentData);
                if (selroliaDocument == null)
                    return new ValueTask<RequestResult>(result);

                if (productStructures == null || productStructures.Count == 0)
                {
                    selroliaDocument.SaveInNomenclature(recursive, autoCheckIn);
                    return new ValueTask<RequestResult>(result);
                }

                HashSet<string> productStructureIds = productStructures.Select(o => o.ObjectId).ToHashSet();
                // A null from GetProductStructures leaves selectedStructures null, and that is
                // handled like an empty match.
                List<ProductStructure> selectedStructures = selroliaDocument.GetProductStructures()?
                    .Where(o => productStructureIds.Contains(o.ObjectId.ToString()))
                    .ToList();

                if (selectedStructures == null || selectedStructures.Count == 0)
                    throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.CompositionProductForExportNotFound);

                selroliaDocument.SaveInNomenclature(new SaveInNomenclatureOptions(recursive)
                {
                    AutoCheckIn = autoCheckIn,
                    ProductStructures = selectedStructures
                });
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<RequestResult>(result);
        }

        /// <summary>
        /// This handler has no try block, so an exception escapes to the caller instead of being
        /// set on the result. A null structure list becomes an empty one.
        /// </summary>
        public override ValueTask<ProductStructureCollectionRequestResult> GetProductStructures(CadDocumentData documentData, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetProductStructures(documentData, context));

            ProductStructureCollectionRequestResult result = new ProductStructureCollectionRequestResult();
            Document selroliaDocument = GetDocument(documentData);
            if (selroliaDocument == null)
                return new ValueTask<ProductStructureCollectionRequestResult>(result);

            List<ProductStructureData> structures = selroliaDocument.GetProductStructures()?
                .Select(o => new ProductStructureData
                {
                    ObjectId = o.ObjectId.ToString(),
                    Name = o.Name
                })
                .ToList();

            result.Value = structures ?? new List<ProductStructureData>();
            return new ValueTask<ProductStructureCollectionRequestResult>(result);
        }

        /// <summary>
        /// Returns the part document already opened for this source document and owner when the key
        /// finds a live one. Otherwise it opens the part and registers it. Only Fragment and
        /// Fragment3D owners can be opened; any other owner leaves Value unset.
        /// </summary>
        public override ValueTask<CadDocumentRequestResult> OpenPart(CadDocumentData document, string ownerId, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => OpenPart(document, ownerId, context));

            CadDocumentRequestResult result = new CadDocumentRequestResult();
            try
            {
                string key = BuildKey(document, ownerId, "Part");
                // The cache lookup comes before resolving the source document, so a repeated
                // request returns the same part without opening it again.
                result.Value = GetDocument(key);
                if (result.Value != null)
                    return new ValueTask<CadDocumentRequestResult>(result);

                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<CadDocumentRequestResult>(result);

                ModelObject owner = GetModelObject(selroliaDocument, ownerId);
                if (owner == null)
                    return new ValueTask<CadDocumentRequestResult>(result);

                if (owner.IsKindOf(ObjectType.Fragment))
                    result.Value = OpenPart((Fragment)owner, key);
                else if (owner.IsKindOf(ObjectType.Fragment3D))
                    result.Value = OpenPart((Fragment3D)owner, key);
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<CadDocumentRequestResult>(result);
        }

        /// <summary>
        /// Same caching as OpenPart but under a Link key, so the part and the link of one owner are
        /// tracked separately.
        /// </summary>
        public override ValueTask<CadDocumentRequestResult> OpenLink(CadDocumentData document, string ownerId, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => OpenLink(document, ownerId, context));

            CadDocumentRequestResult result = new CadDocumentRequestResult();
            try
            {
                string key = BuildKey(document, ownerId, "Link");
                result.Value = GetDocument(key);
                if (result.Value != null)
                    return new ValueTask<CadDocumentRequestResult>(result);

                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<CadDocumentRequestResult>(result);

                ModelObject owner = GetModelObject(selroliaDocument, ownerId);
                if (owner == null)
                    return new ValueTask<CadDocumentRequestResult>(result);

                if (owner.IsKindOf(ObjectType.Fragment))
                    result.Value = OpenLink((Fragment)owner, key);
                else if (owner.IsKindOf(ObjectType.Fragment3D))
                    result.Value = OpenLink((Fragment3D)owner, key);
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<CadDocumentRequestResult>(result);
        }

        /// <summary>
        /// Returns the named real property of the object identified by ownerId. A missing document
        /// or owner leaves Value unset, and GetTextProperty below works the same way.
        /// </summary>
        public override ValueTask<NullableDoubleRequestResult> GetRealProperty(CadDocumentData document, string ownerId, string propertyName, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetRealProperty(document, ownerId, propertyName, context));

            NullableDoubleRequestResult result = new NullableDoubleRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<NullableDoubleRequestResult>(result);

                ModelObject owner = GetModelObject(selroliaDocument, ownerId);
                if (owner == null)
                    return new ValueTask<NullableDoubleRequestResult>(result);

                result.Value = owner.GetRealProperty(propertyName);
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<NullableDoubleRequestResult>(result);
        }

        public override ValueTask<StringRequestResult> GetTextProperty(CadDocumentData document, string ownerId, string propertyName, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetTextProperty(document, ownerId, propertyName, context));

            StringRequestResult result = new StringRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<StringRequestResult>(result);

                ModelObject owner = GetModelObject(selroliaDocument, ownerId);
                if (owner == null)
                    return new ValueTask<StringRequestResult>(result);

                result.Value = owner.GetTextProperty(propertyName);
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<StringRequestResult>(result);
        }

        /// <summary>
        /// Reads every property the owner lists, using the getter that matches its type. Integer,
        /// real and text properties are handled. Other types, and null values, are skipped.
        /// </summary>
        public override ValueTask<PropertyCollectionRequestResult> GetProperties(CadDocumentData document, string ownerId, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetProperties(document, ownerId, context));

            PropertyCollectionRequestResult result = new PropertyCollectionRequestResult();
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<PropertyCollectionRequestResult>(result);

                ModelObject owner = GetModelObject(selroliaDocument, ownerId);
                if (owner == null)
                    return new ValueTask<PropertyCollectionRequestResult>(result);

                List<PropertyData> properties = new List<PropertyData>();
                foreach (ObjectProperty property in owner.GetProperties())
                {
                    switch (property.Type)
                    {
                        case ObjectPropertyType.Integer:
                        {
                            int? intValue = owner.GetIntProperty(property.Name);
                            if (intValue.HasValue)
                                properties.Add(new IntPropertyData { Name = property.Name, Value = intValue.Value });
                            break;
                        }
                        case ObjectPropertyType.Real:
                        {
                            double? realValue = owner.GetRealProperty(property.Name);
                            if (realValue.HasValue)
                                properties.Add(new RealPropertyData { Name = property.Name, Value = realValue.Value });
                            break;
                        }
                        case ObjectPropertyType.Text:
                        {
                            string textValue = owner.GetTextProperty(property.Name);
                            if (textValue != null)
                                properties.Add(new TextPropertyData { Name = property.Name, Value = textValue });
                            break;
                        }
                    }
                }

                result.Value = properties;
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<PropertyCollectionRequestResult>(result);
        }

        /// <summary>
        /// Measures how closely a fragment in the document matches the shape in another file. The
        /// file is inserted at the fragment's LCS, both are split into bodies and intersected, and
        /// the volume gap is measured in eight orientations. These are four quarter turns about Z,
        /// then the same four after a half turn about X. The smallest gap is returned, with an
        /// early return of 0 on a match. NaN remains when the fragment, a volume or the compare
        /// operation is missing.
        /// </summary>
        public override ValueTask<DoubleRequestResult> Compare(CadDocumentData document, string ownerId, string ownerLcs, string filePath, string fileLcs, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => Compare(document, ownerId, ownerLcs, filePath, fileLcs, context));

            DoubleRequestResult result = new DoubleRequestResult { Value = double.NaN };
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<DoubleRequestResult>(result);

                Fragment3D fragment = GetModelObject(selroliaDocument, ownerId) as Fragment3D;
                if (fragment == null)
                    return new ValueTask<DoubleRequestResult>(result);

                // The owner LCS is addressed as a path under the fragment. For example, fragment
                // Body_1 and ownerLcs Top give Body_1\Top.
                string lcsName = fragment.Name + "\\" + ownerLcs;
                LCS ownerLCS = SelroLiaDocumentHelper.GetLCS(selroliaDocument, lcsName);
                // Thrown before BeginChanges, so there is nothing to cancel.
                if (ownerLCS == null)
                    throw new ArgumentException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.DocumentDoesNotContainsLSKError, document.Path, lcsName));

                selroliaDocument.BeginChanges("Compare fragment '" + fragment.Name + "' to file '" + filePath + "'");
                try
                {
                    int index = 0;
                    double[] differences = new double[8];
                    Fragment3D insertedFragment;
                    // A new embedded link is created on every call. InsertFragment3D, by contrast,
                    // reuses a matching link.
                    using (FileLink fileLink = new FileLink(selroliaDocument, filePath, true))
                    {
                        insertedFragment = SelroLiaDocumentHelper.InsertFragmentByLCS(fileLink, fileLcs, ownerLCS);
                    }

                    // Applied so the inserted fragment has its LCS and volume in place before they
                    // are read.
                    selroliaDocument.ApplyChanges();
                    // Checks that the file actually has the LCS it was aligned by.
                    if (!insertedFragment.GetElevableLCS().Contains(fileLcs))
                        throw new ArgumentException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.FileDoesNotContainsLSKError, filePath, fileLcs));

                    double? volume1 = fragment.GetRealProperty("volume");
                    double? volume2 = insertedFragment.GetRealProperty("volume");
                    if (!volume1.HasValue || !volume2.HasValue)
                        return new ValueTask<DoubleRequestResult>(result);

                    BooleanOperation compareOperation = CreateCompareOperation(selroliaDocument, fragment, insertedFragment);
                    if (compareOperation == null)
                        return new ValueTask<DoubleRequestResult>(result);

                    // At i = 0 the inserted position is measured as it is. At i = 1 to 3 the
                    // rotation is set to 90, 180 and 270 degrees about Z. Transform replaces the
                    // previous rotation, so each angle is measured from the inserted position and
                    // is not added to the last one.
                    for (int i = 0; i < 4; i++)
                    {
                        if (i > 0)
                        {
                            Transform(selroliaDocument, insertedFragment,
                                tr12 => tr12.AddRotation(StandardAxis.Z, new Parameter(90 * i)),
                                tr14 => tr14.AddRotateTransf(TransformationCoordinate.Z, new Parameter(90 * i)));
                        }

                        differences[index] = GetDifferenceVolume(compareOperation, volume1.Value, volume2.Value);
                        // A gap of exactly zero after the tolerance in GetDifferenceVolume ends
                        // the search early.
                        if (differences[index] == 0d)
                        {
                            result.Value = 0d;
                            return new ValueTask<DoubleRequestResult>(result);
                        }

                        index++;
                    }

                    // The second round flips the fragment 180 degrees about X and then applies the
                    // same Z turns. The X flip is part of every transformation here because each
                    // call replaces the previous one.
                    for (int i = 0; i < 4; i++)
                    {
                        Transform(selroliaDocument, insertedFragment,
                            tr12 =>
                            {
                                tr12.AddRotation(StandardAxis.X, new Parameter(180));
                                if (i > 0)
                                    tr12.AddRotation(StandardAxis.Z, new Parameter(90 * i));
                            },
                            tr14 =>
                            {
                                tr14.AddRotateTransf(TransformationCoordinate.X, new Parameter(180));
                                if (i > 0)
                                    tr14.AddRotateTransf(TransformationCoordinate.Z, new Parameter(90 * i));
                            });

                        differences[index] = GetDifferenceVolume(compareOperation, volume1.Value, volume2.Value);
                        if (differences[index] == 0d)
                        {
                            result.Value = 0d;
                            return new ValueTask<DoubleRequestResult>(result);
                        }

                        index++;
                    }

                    // index reaches 8 only when no orientation gave zero, so every slot is filled
                    // when Min runs.
                    result.Value = differences.Min();
                }
                finally
                {
                    // Rolls back the insertion, separations, intersection and rotations, on early
                    // return and on error too, leaving the document as it was before the call.
                    selroliaDocument.CancelChanges();
                }
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<DoubleRequestResult>(result);
        }

        /// <summary>
        /// Returns the name of a library configuration whose path matches fullPath ignoring case.
        /// The library is opened only if none with that path is open yet.
        /// </summary>
        public override ValueTask<StringRequestResult> OpenLibrary(string fullPath, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => OpenLibrary(fullPath, context));

            StringRequestResult result = new StringRequestResult();
            try
            {
                foreach (LibraryConfiguration library in Application.LibraryConfigurations)
                {
                    if (string.Compare(library.Path, fullPath, true) == 0)
                    {
                        result.Value = library.Name;
                        return new ValueTask<StringRequestResult>(result);
                    }
                }

                LibraryConfiguration openedLibrary = Application.LibraryConfigurations.Open(fullPath);
                if (openedLibrary != null)
                    result.Value = openedLibrary.Name;
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<StringRequestResult>(result);
        }

        /// <summary>
        /// Closes the first library whose path matches ignoring case and returns its name. The
        /// break stops enumeration right after the collection changes. With no match, Value stays
        /// unset.
        /// </summary>
        public override ValueTask<StringRequestResult> CloseLibrary(string fullPath, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => CloseLibrary(fullPath, context));

            StringRequestResult result = new StringRequestResult();
            try
            {
                foreach (LibraryConfiguration library in Application.LibraryConfigurations)
                {
                    if (string.Compare(library.Path, fullPath, true) == 0)
                    {
                        result.Value = library.Name;
                        Application.LibraryConfigurations.Close(library);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<StringRequestResult>(result);
        }

        /// <summary>
        /// Passes the rule text straight to the CAD settings.
        /// </summary>
        public override ValueTask<RequestResult> SetIntegrationRule(string integrationRule, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => SetIntegrationRule(integrationRule, context));

            RequestResult result = new RequestResult();
            try
            {
                SelroLiaCADSettings.SafeSetDOCsIntegrationRule(integrationRule);
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<RequestResult>(result);
        }

        /// <summary>
        /// Checks that the solid bodies of a 3D fragment do not clash with each other, using the
        /// same separation steps as CreateCompareOperation. The result is true only when every new
        /// body was checked against the earlier ones without a clash. A clash, a missing document
        /// or a missing owner gives false. The change is cancelled in finally, so the separation is
        /// not kept.
        /// </summary>
        public override ValueTask<BoolRequestResult> IsCorrect(CadDocumentData document, string ownerId, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => IsCorrect(document, ownerId, context));

            BoolRequestResult result = new BoolRequestResult { Value = false };
            try
            {
                Document selroliaDocument = GetDocument(document);
                if (selroliaDocument == null)
                    return new ValueTask<BoolRequestResult>(result);

                Fragment3D fragment = GetModelObject(selroliaDocument, ownerId) as Fragment3D;
                if (fragment == null)
                    return new ValueTask<BoolRequestResult>(result);

                selroliaDocument.BeginChanges(string.Format("Check fragment '{0}'", fragment.Name));
                try
                {
                    HashSet<uint> visitedIds = new HashSet<uint>(GetSolidOperations(selroliaDocument).Select(op => ObsoleteExtensions.SafeGetId(op)));
                    Separation separation = new Separation(selroliaDocument) { Source = fragment };
                    selroliaDocument.ApplyChanges();
                    visitedIds.Add(ObsoleteExtensions.SafeGetId(separation));

                    List<Operation> checkedOperations = new List<Operation>();
                    foreach (Operation solidOperation in GetSolidOperations(selroliaDocument))
                    {
                        if (visitedIds.Add(ObsoleteExtensions.SafeGetId(solidOperation)) && solidOperation.Geometry.Surface == null)
                        {
                            if (IsIntersected(checkedOperations, solidOperation))
                                return new ValueTask<BoolRequestResult>(result);

                            checkedOperations.Add(solidOperation);
                        }
                    }

                    result.Value = true;
                }
                finally
                {
                    selroliaDocument.CancelChanges();
                }
            }
            catch (Exception ex)
            {
                result.SetError(ex);
            }

            return new ValueTask<BoolRequestResult>(result);
        }

        /// <summary>
        /// Lists the document's pages, optionally filtered by page type codes. Codes are
        /// deduplicated and undefined ones are dropped. If none remain, or types is null, all pages
        /// are returned. Each page keeps its index among all pages, so filtered results can skip
        /// numbers, such as 0 and 2. There is no try block, so an exception escapes to the caller.
        /// </summary>
        public override ValueTask<PageInfoArrayRequestResult> GetPagesInfo(CadDocumentData document, int[] types, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => GetPagesInfo(document, types, context));

            Document selroliaDocument = GetDocument(document);
            PageInfoArrayRequestResult result = new PageInfoArrayRequestResult();
            // Passing a null page type asks the helper for pages of every type. The full list is
            // kept for the indexes below.
            List<Page> allPages = SelroLiaDocumentHelper.GetPages(selroliaDocument, default(PageType?)).ToList();

            PageType[] selroliaPageTypes = types?
                .Distinct()
                .Where(t => Enum.IsDefined(typeof(PageType), t))
                .Select(t => (PageType)t)
                .ToArray();

            List<Page> pages = new List<Page>(allPages);
            if (selroliaPageTypes?.Any() == true)
                pages = pages.Where(tp => selroliaPageTypes.Contains(tp.PageType)).ToList();

            result.Value = pages.Select(page =>
            {
                PageProperties properties = new PageProperties
                {
                    Paper = new PaperInfo(page.Properties.Paper.Format, page.Properties.Paper.Landscape ? PaperOrientation.Horisonztal : PaperOrientation.Vertical)
                };
                return new PageInfo(page.Name, page.Visible, (int)page.PageType, allPages.IndexOf(page), properties);
            }).ToArray();

            return new ValueTask<PageInfoArrayRequestResult>(result);
        }

        /// <summary>
        /// Forwards the request to the named plugin and copies data and format back. Status is
        /// matched by enum member name. When RestResponseStatus has no member with that name,
        /// TryParse leaves status at its default value, because its return value is not checked.
        /// </summary>
        public override ValueTask<RestResponseRequestResult> CallPluginRestService(string pluginName, RestRequestData restRequest, ServerCallContext context)
        {
            if (!DispatcherHelper.IsMainDispatcher())
                return DispatcherHelper.Invoke(() => CallPluginRestService(pluginName, restRequest, context));

            SelroLia.Rest.Request request = new SelroLia.Rest.Request
            {
                Id = restRequest.Id,
                Format = restRequest.Format,
                Data = restRequest.Data
            };
            SelroLia.Rest.Response response = Application.CallPluginRestService(pluginName, request);

            RestResponseStatus status;
            Enum.TryParse(response.Status.ToString(), out status);

            RestResponseRequestResult result = new RestResponseRequestResult
            {
                Value = new RestResponseData
                {
                    Data = response.Data,
                    Format = response.Format,
                    ResponseStatus = status
                }
            };
            return new ValueTask<RestResponseRequestResult>(result);
        }

        /// <summary>
        /// Ties the CadDocumentData handed to a caller to the live document opened for it. It also
        /// holds the cache key from BuildKey and whether Close should delete the file.
        /// </summary>
        private class DocumentInfo
        {
            public DocumentInfo(CadDocumentData document, Document selroliaDocument, string key)
            {
                // Id is copied from the data so the map key and the data's id stay equal.
                Id = document.Id;
                Key = key;
                Document = document;
                SelroliaDocument = selroliaDocument;
            }

            public int Id { get; }

            public string Key { get; }

            public Document SelroliaDocument { get; }

            public CadDocumentData Document { get; }

            public bool DeleteOnClose { get; set; }
        }
    }
}
