/*
 * Class object for number element tokens. Each Is* property calls IsInherit with one key from
 * NumberElementsTypes.Keys, so callers can test a token's class against the base classes defined
 * there without comparing GUIDs themselves.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Codifier.NumberElements
{
	public class NumberElementsType : ClassObject
	{
		#region Constructors
		internal NumberElementsType( NumberElementsTypes owner )
			: base( owner )
		{
		}
		#endregion Constructors

		#region Properties
		public new NumberElementsTypes Classes
		{
			// The cast assumes this class belongs to a NumberElementsTypes tree, which is what its
			// constructor takes as owner.
			get { return ( NumberElementsTypes )base.Classes; }
		}
		public bool IsNumberElements
		{
			get { return IsInherit( NumberElementsTypes.Keys.NumberElements ); }
		}
		public bool IsYear
		{
			get { return IsInherit( NumberElementsTypes.Keys.Year ); }
		}
		public bool IsMonth
		{
			get { return IsInherit( NumberElementsTypes.Keys.Month ); }
		}
		public bool IsSomeText
		{
			get { return IsInherit( NumberElementsTypes.Keys.SomeText ); }
		}
		public bool IsCounter
		{
			get { return IsInherit( NumberElementsTypes.Keys.Counter ); }
		}
		public bool IsParameterText
		{
			get { return IsInherit( NumberElementsTypes.Keys.ParameterText ); }
		}
		public bool IsCurrentDate
		{
			get { return IsInherit( NumberElementsTypes.Keys.CurrentDate ); }
		}
		public bool IsFormula
		{
			get { return IsInherit( NumberElementsTypes.Keys.Formula ); }
		}
		#endregion Properties
	}
}
