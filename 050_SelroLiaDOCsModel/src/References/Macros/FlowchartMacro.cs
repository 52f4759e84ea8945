/*
 * Runs flowchart macros through a FlowchartMacroManager, created the first time Run or Validate
 * needs it. Before running or validating, the macro's name and code are copied into the manager
 * and the version is marked compiled, but only when it is not already compiled. There are no entry
 * points, and ClearMacroCache disposes the manager.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Macros.MacroFlowchart;

namespace SelroLia.DOCs.Model.References.Macros
{
	public class FlowchartMacro : Macro
	{
		private FlowchartMacroManager _macro;

		internal FlowchartMacro(MacroReference reference) : base(reference)
		{
		}

		protected override object RunImplement(MacroContext context, string entryPoint, object[] parameters)
		{
			try
			{
				if (_macro == null)
					_macro = new FlowchartMacroManager();

				BeforeRunning(true);

				return _macro.Calculate(context, parameters);
			}
			catch (MacroException)
			{
				// A MacroException passes through unchanged; any other exception is wrapped in
				// MacroInvocationException.
				throw;
			}
			catch (Exception ex)
			{
				throw new MacroInvocationException(Name, ex);
			}
		}

		/// <summary>
		/// Run passes true and Validate passes false, so only running lets validation throw.
		/// </summary>
		private void BeforeRunning(bool canThrow)
		{
			_macro.AllowThrowOnValidate = canThrow;

			if (!IsCompiled)
			{
				_macro.Name = Name;
				_macro.Code = Code;

				UpdateCompiledVersion();
			}
		}

		public override MacroValidationResults Validate()
		{
			if (IsCompiled)
				return MacroValidationResults.Empty;

			if (_macro == null)
				_macro = new FlowchartMacroManager();

			BeforeRunning(false);

			return _macro.Validate();
		}

		/// <summary>
		/// False until a manager exists, it has compiled, and the base class reports the current
		/// version.
		/// </summary>
		public override Boolean IsCompiled { get { return _macro != null && _macro.IsCompiled && base.IsCompiled; } }

		public override IEnumerable<IEntryPoint> GetEntryPoints()
		{
			return Array.Empty<IEntryPoint>();
		}

		public override Boolean IsLimitedCountEntryPointParameters { get { return false; } }

		public override Boolean IsMethod { get { return true; } }

		/// <summary>
		/// The next run or validation creates a new manager and recopies the code.
		/// </summary>
		internal override void ClearMacroCache()
		{
			if (_macro == null)
				return;

			_macro.Dispose();
			_macro = null;
		}
	}
}
