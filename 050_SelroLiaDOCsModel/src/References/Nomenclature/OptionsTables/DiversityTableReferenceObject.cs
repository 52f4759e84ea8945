/*
 * A subtype of the option-table object that adds no members; OptionsTableReference creates it
 * instead of the base object when the type is a diversity table.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Nomenclature.OptionsTables;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	/// <summary>
	/// Объект таблицы опций.
	/// </summary>
	public class DiversityTableReferenceObject : OptionsTableReferenceObject
	{
        internal DiversityTableReferenceObject(OptionsTableReference reference)
            : base(reference)
        {
        }
    }
}
