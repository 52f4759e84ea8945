namespace SelroLia.DOCs.Resources.Strings {
    /// <summary>
    ///   Strings of the technology model (082): sketch sources, composition objects, dependency kinds,
    ///   the converters log and the macro words of the CAD expressions.
    /// </summary>
    public partial class Texts {
        
        /// <summary>
        ///   Looks up a localized string similar to Assembly composition object.
        /// </summary>
        public static string AssemblyCompositionObject {
            get {
                return ResourceManager.GetString("AssemblyCompositionObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Assembly node.
        /// </summary>
        public static string AssemblyNode {
            get {
                return ResourceManager.GetString("AssemblyNode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Composition object.
        /// </summary>
        public static string CompositionObject {
            get {
                return ResourceManager.GetString("CompositionObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Destination GUID.
        /// </summary>
        public static string DestinationGuid {
            get {
                return ResourceManager.GetString("DestinationGuid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dynamic assembly.
        /// </summary>
        public static string DynamicAssembly {
            get {
                return ResourceManager.GetString("DynamicAssembly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Material composition object.
        /// </summary>
        public static string MaterialCompositionObject {
            get {
                return ResourceManager.GetString("MaterialCompositionObject", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Operation sketch.
        /// </summary>
        public static string SketchOfOperation {
            get {
                return ResourceManager.GetString("SketchOfOperation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Piece selection sketch.
        /// </summary>
        public static string SketchOfPieceSelection {
            get {
                return ResourceManager.GetString("SketchOfPieceSelection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Step sketch.
        /// </summary>
        public static string SketchOfStep {
            get {
                return ResourceManager.GetString("SketchOfStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Process sketch.
        /// </summary>
        public static string SketchOfTechProcess {
            get {
                return ResourceManager.GetString("SketchOfTechProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Source GUID.
        /// </summary>
        public static string SourceGuid {
            get {
                return ResourceManager.GetString("SourceGuid", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technological process.
        /// </summary>
        public static string TechProcess {
            get {
                return ResourceManager.GetString("TechProcess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technological step.
        /// </summary>
        public static string TechnologicalStep {
            get {
                return ResourceManager.GetString("TechnologicalStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technology converters log.
        /// </summary>
        public static string TechnologyConvertersLogReference {
            get {
                return ResourceManager.GetString("TechnologyConvertersLogReference", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finish to finish.
        /// </summary>
        public static string TechnologyDependencyFinishToFinish {
            get {
                return ResourceManager.GetString("TechnologyDependencyFinishToFinish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Finish to start.
        /// </summary>
        public static string TechnologyDependencyFinishToStart {
            get {
                return ResourceManager.GetString("TechnologyDependencyFinishToStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start to finish.
        /// </summary>
        public static string TechnologyDependencyStartToFinish {
            get {
                return ResourceManager.GetString("TechnologyDependencyStartToFinish", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Start to start.
        /// </summary>
        public static string TechnologyDependencyStartToStart {
            get {
                return ResourceManager.GetString("TechnologyDependencyStartToStart", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ДинамическийОбъектCAD.
        /// </summary>
        public static string TechnologyDynamicObjectExpressionHeader {
            get {
                return ResourceManager.GetString("TechnologyDynamicObjectExpressionHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technological element class.
        /// </summary>
        public static string TechnologyElementClass {
            get {
                return ResourceManager.GetString("TechnologyElementClass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Измерить.
        /// </summary>
        public static string TechnologyMeasureExpressionHeader {
            get {
                return ResourceManager.GetString("TechnologyMeasureExpressionHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to ОбъектCAD.
        /// </summary>
        public static string TechnologyObjectExpressionHeader {
            get {
                return ResourceManager.GetString("TechnologyObjectExpressionHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Technology table.
        /// </summary>
        public static string TechnologyTable {
            get {
                return ResourceManager.GetString("TechnologyTable", resourceCulture);
            }
        }
    }
}
