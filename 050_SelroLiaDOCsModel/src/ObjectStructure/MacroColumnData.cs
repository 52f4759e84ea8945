/*
 * Column data holding a formula string. Clone copies the formula into a new instance, and IsEmpty
 * is always false, even when the formula is empty.
 */
namespace SelroLia.DOCs.Model.ObjectStructure
{
    public sealed class MacroColumnData : BaseColumnData
    {
        public MacroColumnData() : this(string.Empty)
        {
        }

        public MacroColumnData(string formula)
        {
            Formula = formula;
        }

        public MacroColumnData(MacroColumnData source) : this(source.Formula)
        {
        }

        public string Formula { get; set; }
        public override ColumnDataType Type => ColumnDataType.Formula;
        public override bool IsEmpty => false;

        public override object Clone()
        {
            return new MacroColumnData(this);
        }
    }
}
