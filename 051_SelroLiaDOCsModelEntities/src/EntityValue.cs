using System.Diagnostics;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Entities
{
	/// <summary>
	/// Value of a path step that ends on an entity, with the hierarchy row it was reached through
	/// (null for a plain record).
	/// </summary>
	public class EntityValue : ObjectValue
	{
		public EntityValue(Entity entity, HierarchyEntity hierarchyEntity)
		{
			Entity = entity;
			HierarchyEntity = hierarchyEntity;
		}

		public Entity Entity { [DebuggerStepThrough] get; }

		public HierarchyEntity HierarchyEntity { [DebuggerStepThrough] get; }

		public override bool IsObject => true;

		// As with the model's object values, the value seen is the entity's text form.
		protected override object GetValue() => Entity?.ToString();
	}

	/// <summary>
	/// Value of a path step that ends on a hierarchy row.
	/// </summary>
	public class HierarchyEntityValue : ObjectValue
	{
		public HierarchyEntityValue(HierarchyEntity hierarchyEntity)
		{
			HierarchyEntity = hierarchyEntity;
		}

		public HierarchyEntity HierarchyEntity { [DebuggerStepThrough] get; }

		public override bool IsHierarchyLink => true;

		protected override object GetValue() => HierarchyEntity?.ToString();
	}

	/// <summary>
	/// Value of a parameter read from an entity.
	/// </summary>
	public class ParameterEntityValue : ObjectValue
	{
		private readonly object _value;

		public ParameterEntityValue(Structure.ParameterInfo parameter, object value)
		{
			Parameter = parameter;
			_value = value;
		}

		public Structure.ParameterInfo Parameter { get; }

		public override bool IsParameter => true;

		protected override object GetValue() => _value;
	}
}
