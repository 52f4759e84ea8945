/*
 * Defines the classification of task resource links. ResourceLinkTypes is the class tree and
 * creates a ResourceLinkType for every class GUID it is asked for. Each ResourceLinkType reports
 * its resource kind by testing inheritance from one of the fixed keys in Keys.
 */
using System;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Views;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Projects
{
	/// <summary>
	/// Описывает классы 'Оъекта классификации ресурсов заданий'.
	/// </summary>
	public class ResourceLinkType : ClassObject
	{
		#region Constructors

		internal ResourceLinkType(ResourceLinkTypes owner) : base(owner)
		{
		}

		#endregion

		#region Properties

		public new ResourceLinkTypes Classes
		{
			get { return (ResourceLinkTypes)base.Classes; }
		}

		/// <summary>
		/// Each of these properties calls IsInherit with one key, so a class reports true for every
		/// kind whose key it inherits.
		/// </summary>
		public bool IsBaseResource
		{
			get { return IsInherit(ResourceLinkTypes.Keys.BaseResource); }
		}

		public bool IsLabourResource
		{
			get { return IsInherit(ResourceLinkTypes.Keys.LabourResource); }
		}

		public bool IsMaterialResource
		{
			get { return IsInherit(ResourceLinkTypes.Keys.MaterialResource); }
		}

		public bool IsSpendingResource
		{
			get { return IsInherit(ResourceLinkTypes.Keys.SpendingResource); }
		}

		#endregion
	}

	/// <summary>
	/// Описывает классификацию 'Классификация объекта обеспечения задачи ресурса'.
	/// </summary>
	public class ResourceLinkTypes : SpecialClassTree<ResourceLinkType>
	{
		#region Constructors

		internal ResourceLinkTypes(ParameterGroup group) : base(group)
		{
		}

		#endregion

		#region Keys

		public static class Keys
		{
			public static readonly Guid BaseResource = new Guid("961c4025-fc2d-4a93-95ae-d8930818146b");
			public static readonly Guid LabourResource = new Guid("b4387965-6ab6-4c89-a76d-23c42c1fe7c3");
			public static readonly Guid MaterialResource = new Guid("ef1e2c32-71ac-4c88-bf12-3f32d65b9a8a");
			public static readonly Guid SpendingResource = new Guid("2c921124-0725-4ced-9658-7f9bf2971b09");
		}

		#endregion

		/// <summary>
		/// The classGuid is ignored, so every class in this tree gets the same wrapper type.
		/// </summary>
		protected override ResourceLinkType CreateClassObject(Guid classGuid)
		{
			return new ResourceLinkType(this);
		}
	}
}
