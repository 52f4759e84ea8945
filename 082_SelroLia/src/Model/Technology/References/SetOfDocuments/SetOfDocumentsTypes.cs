/*
 * Holds the class tree of the document-set reference. It creates every class node as
 * SetOfDocumentsType and exposes the five well-known classes by calling Find with each key from
 * the nested Keys table. The constructor is internal, so the tree is built through
 * SetOfDocumentsReference.Factory.CreateClassTree.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.SetOfDocuments
{
    public class SetOfDocumentsTypes : SpecialClassTree<SetOfDocumentsType>
    {
        internal SetOfDocumentsTypes(ParameterGroup parameterGroup)
            : base(parameterGroup) { }

        /// <summary>
        /// Класс "Документ"
        /// </summary>
        public SetOfDocumentsType Document => Find(SetOfDocumentsTypes.Keys.Document);

        /// <summary>
        /// These lookup properties call Find on every access, and nothing is cached.
        /// </summary>
        public SetOfDocumentsType TechnologicalDocument => Find(SetOfDocumentsTypes.Keys.TechnologicalDocument);

        public SetOfDocumentsType SketchesChart => Find(SetOfDocumentsTypes.Keys.SketchesChart);

        public SetOfDocumentsType SetOfDocuments => Find(SetOfDocumentsTypes.Keys.SetOfDocuments);            

        public SetOfDocumentsType TechnologicalSet => Find(SetOfDocumentsTypes.Keys.TechnologicalSet);

        /// <summary>
        /// The class Guid is ignored, so every node gets the same type. The kind of a class is told
        /// apart later by the IsInherit-based flags on SetOfDocumentsType.
        /// </summary>
        protected override SetOfDocumentsType CreateClassObject(Guid classGuid)
        {
            return new SetOfDocumentsType(this);
        }

        /// <summary>
        /// These keys are shared by the lookups above and by the SetOfDocumentsType flags, so
        /// changing a key here changes both.
        /// </summary>
        public class Keys
        {
            /// <summary>
            /// Документ
            /// </summary>
            public static readonly Guid Document = new Guid("dcd7bb0d-a89a-4a97-9472-7520f647416a");
            /// <summary>
            /// Технологический документ
            /// </summary>
            public static readonly Guid TechnologicalDocument = new Guid("45b79da8-17a5-43e3-bdcb-2704a699cf74");
            /// <summary>
            /// Чертеж операционного эскиза
            /// </summary>
            public static readonly Guid SketchesChart = new Guid("b4c1d7c3-494c-44c5-ba87-e16dfa4b52a9");
            /// <summary>
            /// Комплект документов
            /// </summary>
            public static readonly Guid SetOfDocuments = new Guid("0814cd94-409b-4172-a1dc-cf0eb3322e6a");
            /// <summary>
            /// Технологический комплект
            /// </summary>
            public static readonly Guid TechnologicalSet = new Guid("dc1cf2a0-6c01-400d-9a42-9642b7496404");
        }
    }
}
