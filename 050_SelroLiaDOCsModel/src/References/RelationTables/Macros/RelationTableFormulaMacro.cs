/*
 * Compiles a relation-table formula into a macro class. The generated class derives from
 * RelationTableMacroProvider, so the formula code can use ColumnObject, RowObject and Context.
 */
using System;
using System.Text;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.References.RelationTables.Macros
{
	#region RelationTableFormulaMacro class
	/// <summary>
	/// Макрос типа формула для поля модуля 'Связь с задачей' (Справочник 'Таблица Связей')
	/// </summary>
	public sealed class RelationTableFormulaMacro : FormulaMacro
	{
		public RelationTableFormulaMacro(string formula) : base(formula)
		{
		}

		/// <summary>
		/// Generates the source in order: fixed usings, the extra namespaces from GetNamespaces,
		/// then class Macro with a constructor that takes a RelationTableMacroContext. Last comes a
		/// Calculate method whose return type comes from GetReturnClassCode and whose body is the
		/// formatted formula.
		/// </summary>
		protected override void BuildCompileCode(StringBuilder builder)
		{
			// ReSharper disable StringLiteralTypo
			builder.Append(@"using System;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.References.RelationTables.Macros;
using System.Linq;");
			builder.Append(GetNamespaces());
			builder.Append(@"

public class Macro : RelationTableMacroProvider
{
    public Macro(RelationTableMacroContext context) : base(context) { }

    public ");
			builder.Append(GetReturnClassCode());
			builder.Append(@" Calculate()
    {
");
			builder.Append(FormatMethodCore(GetInnerCode()));
			builder.Append(@"
    }
}");
			// ReSharper restore StringLiteralTypo
		}

		public override Int32 CodeOffset
		{
			get { return 12; }
		}
	}
	#endregion
}
