/*
 * Carries the column and row objects that a relation-table macro runs against, together with the
 * server connection. It also builds the RefObj accessors for them that the provider exposes.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;

namespace SelroLia.DOCs.Model.References.RelationTables.Macros
{
	#region RelationTableMacroContext class

	// ReSharper disable once RedundantExtendsListEntry
	public sealed class RelationTableMacroContext : MacroContext
	{
		public RelationTableMacroContext(
			ReferenceObject column,
			ReferenceObject row,
			ServerConnection connection)
			: base(connection)
		{
			Column = column;
			Row = row;
		}

		public ReferenceObject Column { get; }

		public ReferenceObject Row { get; }

		/// <summary>
		/// Yields null when Column is null. Otherwise it calls the creator with this context and
		/// the inherited HierarchyLink.
		/// </summary>
		internal RefObj CreateColumnObjectAccessor(CreateInstanceDelegate objectCreator)
		{
			return Column != null ? objectCreator.Invoke(Column, this, HierarchyLink) : null;
		}

		internal RefObj CreateRowObjectAccessor(CreateInstanceDelegate objectCreator)
		{
			return Row != null ? objectCreator.Invoke(Row, this, HierarchyLink) : null;
		}

		/// <summary>
		/// Signature that matches RefObj.CreateInstance as the provider passes it.
		/// </summary>
		internal delegate RefObj CreateInstanceDelegate(
			ReferenceObject @object,
			MacroContext context,
			ComplexHierarchyLink link = null);
	}
	#endregion
}
