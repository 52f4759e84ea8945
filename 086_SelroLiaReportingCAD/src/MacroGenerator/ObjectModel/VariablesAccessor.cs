/*
 * Gives macros read and write access to the report context's named variables and to its
 * page-number variable names. Cyrillic aliases forward to the English properties, and every value
 * lives in the shared context.
 */
using System;
using SelroLia.Reporting.CAD.MacroGenerator.Macros;

namespace SelroLia.Reporting.CAD.MacroGenerator.ObjectModel
{
	public class VariablesAccessor : MarshalByRefObject
	{
		private ReportGenerationBaseMacroContext _context;
		internal VariablesAccessor(ReportGenerationBaseMacroContext context)
		{
			_context = context;
		}

		public string this[string variable]
		{
			// An unknown variable reads as an empty string, not null.
			get => _context.Variables.TryGetValue(variable, out var value) ? value : string.Empty;
			set
			{
				// Adds a new name or overwrites an existing one, so assigning never fails because
				// the key already exists.
				if (!_context.Variables.ContainsKey(variable))
					_context.Variables.Add(variable, value);
				else
					_context.Variables[variable] = value;
			}
		}

		public override object InitializeLifetimeService()
			=> null;

		/// <summary>
		/// These properties read and write the context directly, so other code using that context
		/// sees each change.
		/// </summary>
		public string CurrentPage
		{
			get => _context.CurrentPageVariable;
			set => _context.CurrentPageVariable = value;
		}

		public string TotalPagesCount
		{
			get => _context.TotalPageVariable;
			set => _context.TotalPageVariable = value;
		}

		public string НомерСтраницы
		{
			get => CurrentPage;
			set => CurrentPage = value;
		}

		public string КоличествоСтраниц
		{
			get => TotalPagesCount;
			set => TotalPagesCount = value;
		}
	}
}
