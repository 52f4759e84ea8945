/*
 * Base class for compiled relation-table macros. It gives formula code typed access to its context
 * and to lazily created accessors for the column and row objects.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.References.RelationTables.Macros
{
	#region RelationTableMacroProvider class

	// ReSharper disable once RedundantExtendsListEntry
	public class RelationTableMacroProvider : MacroProvider
	{
		private RefObj _columnObject;
		private RefObj _rowObject;

		public RelationTableMacroProvider(RelationTableMacroContext context) : base(context)
		{
		}

		public new RelationTableMacroContext Context
		{
			get
			{
				// The as cast would give null for any other context type, but the constructor only
				// accepts a RelationTableMacroContext.
				return base.Context as RelationTableMacroContext;
			}
		}

		[Info(Language.EN)]
		public RefObj ColumnObject
		{
			get
			{
				// Created once and cached. A null result, when there is no column, is not cached,
				// so every later access calls the context again.
				return _columnObject
					?? (_columnObject = Context.CreateColumnObjectAccessor(RefObj.CreateInstance));
			}
		}

		[Info(Language.EN)]
		public RefObj RowObject
		{
			get
			{
				return _rowObject
					?? (_rowObject = Context.CreateRowObjectAccessor(RefObj.CreateInstance));
			}
		}
	}
	#endregion
}
