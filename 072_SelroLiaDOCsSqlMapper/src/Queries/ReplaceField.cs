/*
 * Immutable pair that links a query field name to a data field name. Neither name is validated,
 * and ToString joins them as "Field - DataField".
 */
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.SqlMapper.Queries;

public sealed class ReplaceField
{
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ReplaceField(string field, string dataField)
    {
        Field = field;
        DataField = dataField;
    }

    public string Field { get; }
    public string DataField { get; }
    public override string ToString() => Field + " - " + DataField;
}
