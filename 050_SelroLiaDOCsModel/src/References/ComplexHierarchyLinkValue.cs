using System.Diagnostics;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// The value of a path that leads to a hierarchy link of a complex hierarchy.
	/// </summary>
	public class ComplexHierarchyLinkValue : ObjectValue
	{
		private readonly ComplexHierarchyLink _link;

		public ComplexHierarchyLinkValue(ComplexHierarchyLink link)
		{
			_link = link;
		}

		/// <summary>Связь иерархии, хранящаяся в данном экземпляре</summary>
		public ComplexHierarchyLink Link
		{
			[DebuggerStepThrough]
			get { return _link; }
		}

		public override bool IsHierarchyLink => true;

		/// <summary>
		/// Binding sees the link's text form; use Link to reach the link itself.
		/// </summary>
		protected override object GetValue() => _link?.ToString();
	}
}
