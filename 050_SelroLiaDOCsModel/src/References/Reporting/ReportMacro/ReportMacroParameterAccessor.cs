/*
 * Name-based indexer over the kit parameter list, handed to report macros. It registers itself
 * with the macro context on construction. It overrides InitializeLifetimeService to return null,
 * which under .NET remoting gives the object an unlimited lease.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.Reporting;
using SelroLia.DOCs.Model.References.Reporting.ReportsKit;
using SetOfReportsParameter = SelroLia.Reporting.SetOfReportsParameter;

namespace SelroLia.DOCs.Model.References.Reporting.ReportMacro
{
	public class ReportMacroParameterAccessor : MarshalByRefObject
	{
		private List<SetOfReportsParameter> _parameters;

		internal ReportMacroParameterAccessor( List<SetOfReportsParameter> parameters, MacroContext context )
		{
			_parameters = parameters;
			Context = context;
			Context.Register( this );
		}

		internal MacroContext Context { get; private set; }

		public DynamicType this[string name]
		{
			get
			{
				// Culture-sensitive, case-sensitive comparison; the first entry wins on duplicate
				// names, and an unknown name yields a DynamicType wrapping null.
				var obj = _parameters.FirstOrDefault( v => String.Compare( v.Name, name ) == 0 );
				return new DynamicType( obj == null ? null : obj.Value );
			}
			set
			{
				// Setting an unknown name is ignored; no entry is added.
				var obj = _parameters.FirstOrDefault( v => String.Compare( v.Name, name ) == 0 );

				if ( obj != null )
				{
					obj.Value = value;
				}
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
