/*
 * Class node of the computations class tree. Each Is* flag asks IsInherit whether this class is
 * tied to one of the system group keys declared in ComputationsTypes.Keys. Classes gives access to
 * the owning tree.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.Model.Technology.References.Computations
{
	public class ComputationsType : ClassObject
	{
		internal ComputationsType( ComputationsTypes owner ) : base( owner )
		{
		}

		/// <summary>
		/// Narrows the base Classes to the owning ComputationsTypes tree.
		/// </summary>
		public new ComputationsTypes Classes
		{
			get
			{
				return (ComputationsTypes) base.Classes;
			}
		}

		/// <summary>
		/// Every flag is tested independently against its own key, so the answer for one group says
		/// nothing about the others.
		/// </summary>
		public bool IsFolder { get { return IsInherit( ComputationsTypes.Keys.Folder ); } }
		public bool IsComputation { get { return IsInherit( ComputationsTypes.Keys.Computation ); } }
		public bool IsStepComputation { get { return IsInherit( ComputationsTypes.Keys.StepComputation ); } }
		public bool IsProcessComputation { get { return IsInherit( ComputationsTypes.Keys.ProcessComputation ); } }
		public bool IsOperationComputation { get { return IsInherit( ComputationsTypes.Keys.OperationComputation ); } }
		public bool IsCommonComputation { get { return IsInherit( ComputationsTypes.Keys.CommonComputation ); } }
		public bool IsEquipmentSelection { get { return IsInherit( ComputationsTypes.Keys.EquipmentSelection ); } }
		public bool IsAllowanceComputation { get { return IsInherit( ComputationsTypes.Keys.AllowanceComputation ); } }
		public bool IsRecomputation { get { return IsInherit( ComputationsTypes.Keys.Recomputation ); } }
		/// <summary>
		/// These two flags use the same key names as the NewEquipment and PieceSelect computation
		/// groups.
		/// </summary>
		public bool IsNewEquipmentComputation { get { return IsInherit( ComputationsTypes.Keys.NewEquipmentComputation ); } }
		public bool IsPieceSelectComputation { get { return IsInherit( ComputationsTypes.Keys.PieceSelectComputation ); } }
	}
}
