/*
 * Collects every descendant of an entity or reference object, for path steps that ask for all
 * children. There are two source paths. For an Entity, it reads the entity's Children collection.
 * For a ReferenceObject, it either walks a complex hierarchy into a list of hierarchy links or
 * loads the children recursively. The group's hierarchy type chooses between the flat and the
 * hierarchical form.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityAllChildrenPathPerformer : EntityPathPerformer
	{
		public EntityAllChildrenPathPerformer(PathPerformerSettings settings) : base(settings)
		{
		}

		#region Инициализация типов

		public sealed override ValueTuple<Type, ParameterType> GetValueLanguageType() =>
			new ValueTuple<Type, ParameterType>(typeof(DesktopObject[]), null);

		public sealed override ValueTuple<Type, ParameterType> GetOneValueLanguageType() =>
			new ValueTuple<Type, ParameterType>(typeof(DesktopObject), null);

		#endregion Инициализация типов

		/// <summary>
		/// Complex groups yield the full hierarchy and other groups yield a flat entity list, so
		/// the result's shape depends on the reference group.
		/// </summary>
		public override object GetValue(Entity entity, HierarchyEntity hierarchyEntity = null)
			=> entity.ReferenceGroup.HierarchyType == ReferenceHierarchyType.Complex ?
				entity.Children.GetAllHierarchy() : (object)entity.Children.GetAllEntities();

		/// <summary>
		/// Works on either branch of GetValue only if that result can be cast to
		/// IReadOnlyList&lt;BaseEntity&gt;; an empty result gives null.
		/// </summary>
		public override object GetOneValue(Entity entity, HierarchyEntity hierarchyEntity = null)
			=> ((IReadOnlyList<BaseEntity>)GetValue(entity, hierarchyEntity)).FirstOrDefault();

		#region Для ReferenceObject

		public override object GetValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
		{
			if (referenceObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
			{
				// The walk runs in two passes over the same tree: the first counts into capacity,
				// and the second fills a list presized to that count.
				var capacity = 0;
				var operatedIds = new HashSet<Int32>(capacity);
				AllChildrenPathPerformer.FillCapacity(referenceObject, ref capacity, operatedIds);
				// The id set is shared by both passes, so it is emptied here; otherwise the
				// filling pass would start with every id already marked.
				operatedIds.Clear();

				var list = new List<ComplexHierarchyLink>(capacity);
				AllChildrenPathPerformer.FillComplex(referenceObject, list, operatedIds);
				return list;
			}

			// Non-complex references skip the counting pass and load the children recursively
			// instead.
			return referenceObject.Children.RecursiveLoad(false, null);
		}

		public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
			=> ((IReadOnlyList<DesktopObject>)GetValue(referenceObject, hierarchyLink)).FirstOrDefault();

		#endregion Для ReferenceObject
	}
}
