/*
 * Resolves formula path expressions against Entity objects for the formula analyzer. A
 * current-object call takes the entity from the macro context's "CurrentObject" entry, while an
 * object call takes the object passed in. Either way, a code block that carries an
 * EntityPathPerformer is evaluated by it, and the others are resolved through the entity's
 * GetObjectValue. Each method returns false only when no Entity is found. Link paths yield the
 * linked entity, and parameter paths turn a DomainObject or BaseEntity value into its string.
 */
using SelroLia.DOCs.Model.Entities.Path.Performers;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Analyzers;
using SelroLia.DOCs.Model.Search.Path.Performers;

namespace SelroLia.DOCs.Model.Entities.Macros.Analyzers
{
	internal class EntityContext : IFormulaContext
	{
		/// <summary>
		/// The constructor is protected, so this shared instance is the only one unless a subclass
		/// is made.
		/// </summary>
		public static IFormulaContext Instance { get; } = new EntityContext();

		protected EntityContext()
		{
		}

		public PathPerformer Build(PathPerformerSettings settings)
		{
			return EntityPathPerformer.Build(settings);
		}

		public bool TryCalculateCurrentObject(MacroContext context, out object result)
		{
			result = context["CurrentObject"] as Entity;
			return result is not null;
		}

		public bool TryCalculateCurrentObjectLinkPath(MacroContext context, StringPathCodeBlock codeBlock, out object result)
		{
			if (context["CurrentObject"] is not Entity entity)
			{
				result = null;
				return false;
			}

			// Returns true even when the path gives no linked entity, in which case result is
			// null.
			result = codeBlock.PathPerformer is EntityPathPerformer performer ? performer.GetValue(entity) : CalculateObjectLinkPathCore(entity, codeBlock);
			return true;
		}

		public bool TryCalculateObjectLinkPath(object obj, StringPathCodeBlock codeBlock, out object result)
		{
			if (obj is not Entity entity)
			{
				result = null;
				return false;
			}

			result = codeBlock.PathPerformer is EntityPathPerformer performer ? performer.GetValue(entity) : CalculateObjectLinkPathCore(entity, codeBlock);
			return true;
		}

		private static Entity CalculateObjectLinkPathCore(Entity entity, StringPathCodeBlock codeBlock)
		{
			// A typed Path is preferred, and the string path is the fallback; any value that is
			// not an EntityValue yields null.
			var entityValue = (codeBlock.Path is not null ? entity.GetObjectValue(codeBlock.Path) : entity.GetObjectValue(codeBlock.StringPath, hierarchyEntity: null)) as EntityValue;
			if (entityValue is null)
			{
				return null;
			}

			return entityValue.Entity;
		}

		public bool TryCalculateCurrentObjectParameterPath(MacroContext context, StringPathCodeBlock codeBlock, out object result)
		{
			if (context["CurrentObject"] is not Entity entity)
			{
				result = null;
				return false;
			}

			result = codeBlock.PathPerformer is EntityPathPerformer performer ? performer.GetValue(entity) : CalculateObjectParameterPathCore(entity, codeBlock);

			// Object values become their ToString text, so a formula sees a string instead of the
			// object.
			if (result is DomainObject or BaseEntity)
			{
				result = result.ToString();
			}

			return true;
		}

		public bool TryCalculateObjectParameterPath(object obj, StringPathCodeBlock codeBlock, out object result)
		{
			if (obj is not Entity entity)
			{
				result = null;
				return false;
			}

			result = codeBlock.PathPerformer is EntityPathPerformer performer ? performer.GetValue(entity) : CalculateObjectParameterPathCore(entity, codeBlock);

			if (result is DomainObject or BaseEntity)
			{
				result = result.ToString();
			}

			return true;
		}

		private static object CalculateObjectParameterPathCore(Entity entity, StringPathCodeBlock codeBlock)
		{
			// Reads the same path choice as the link case but returns the raw Value of the
			// resolved object value.
			return codeBlock.Path is null ? entity.GetObjectValue(codeBlock.StringPath, hierarchyEntity: null).Value : entity.GetObjectValue(codeBlock.Path).Value;
		}
	}
}
