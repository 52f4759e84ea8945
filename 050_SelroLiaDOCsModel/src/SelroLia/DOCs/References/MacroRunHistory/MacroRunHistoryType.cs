/*
 * Class of a macro run history object in the MacroRunHistoryTypes tree. IsRecord reports whether
 * it inherits the class keyed MacroRunHistoryTypes.Keys.Record.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.MacroRunHistory
{
	public class MacroRunHistoryType : ClassObject
	{
		internal MacroRunHistoryType( MacroRunHistoryTypes owner ) : base( owner )
		{
		}

		public MacroRunHistoryTypes Classes
		{
			get { return ( MacroRunHistoryTypes )base.Classes; }
		}

		public Boolean IsRecord
		{
			get { return IsInherit( MacroRunHistoryTypes.Keys.Record ); }
		}
	}
}
