/*
 * Represents one class in the document-set class tree. It answers whether the class is, or derives
 * from, a document, technological document, document set, technological set or sketches chart by
 * calling IsInherit with the keys in SetOfDocumentsTypes.Keys. Several flags can be true at once,
 * which is why the reference tests them in a fixed order.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.SetOfDocuments
{
    public class SetOfDocumentsType : ClassObject
    {
        public SetOfDocumentsType(SetOfDocumentsTypes owner)
            : base(owner) { }

        /// <summary>
        /// Классификатор, в котором находится класс
        /// </summary>
        public new SetOfDocumentsTypes Classes
        {
            // A direct cast, so it throws InvalidCastException if the owning tree is another type.
            get { return (SetOfDocumentsTypes)base.Classes; }
        }

        public bool IsDocument
        {
            get
            {
                return base.IsInherit(SetOfDocumentsTypes.Keys.Document);
            }
        }

        public bool IsTechnologicalDocument
        {
            get
            {
                return base.IsInherit(SetOfDocumentsTypes.Keys.TechnologicalDocument);
            }
        }

        public bool IsSetOfDocuments
        {
            get
            {
                return base.IsInherit(SetOfDocumentsTypes.Keys.SetOfDocuments);
            }
        }

        public bool IsTechnologicalSet
        {
            get
            {
                return base.IsInherit(SetOfDocumentsTypes.Keys.TechnologicalSet);
            }
        }

        public bool IsSketchesChart
        {
            get
            {
                return base.IsInherit(SetOfDocumentsTypes.Keys.SketchesChart);
            }
        }
    }
}
