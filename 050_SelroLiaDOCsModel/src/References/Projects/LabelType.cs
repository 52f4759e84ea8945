/*
 * Class object of the labels class tree. IsLabel is true when the class inherits from
 * LabelTypes.Keys.Label, and Classes returns the owning tree as LabelTypes.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Projects
{
    public class LabelType : ClassObject
    {
        internal LabelType( LabelTypes owner )
            : base( owner )
        {
        }

        public new LabelTypes Classes
        {
            get => (LabelTypes)base.Classes;
        }

        public bool IsLabel
        {
            get => this.IsInherit( LabelTypes.Keys.Label );
        }
    }
}
