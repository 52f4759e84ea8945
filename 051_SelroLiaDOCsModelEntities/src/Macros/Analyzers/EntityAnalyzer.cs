/*
 * Builds formula analyzers that use the entity and reference formula contexts, and macro contexts
 * that expose an entity as "CurrentObject". The parameterless overload returns one shared
 * analyzer, as does the reference overload when no description is present. Every other call
 * constructs a new analyzer.
 */
using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Analyzers;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Entities.Macros.Analyzers
{
	public static class EntityAnalyzer
	{
		/// <summary>
		/// Every analyzer created here receives this same context array.
		/// </summary>
		private static readonly IFormulaContext[] _contexts = { EntityContext.Instance, ReferenceContext.Instance };

		private static readonly FormulaAnalyzer _instance = new(null, _contexts);

		public static FormulaAnalyzer Create()
		{
			return _instance;
		}

		public static FormulaAnalyzer Create(ReferenceInfo referenceInfo)
		{
			// A null reference info or description uses the shared instance rather than failing.
			return referenceInfo?.Description is null ? _instance : new FormulaAnalyzer(referenceInfo.Description, null, _contexts);
		}

		public static FormulaAnalyzer Create(ParameterGroup parameterGroup)
		{
			return new FormulaAnalyzer(parameterGroup, null, _contexts);
		}

		public static MacroContext CreateMacroContext(Entity entity)
		{
			if (entity is null)
			{
				throw new ArgumentNullException(nameof(entity));
			}

			// The macro context takes the connection of the entity's parameter group.
			return new MacroContext(entity.ParameterGroup.Connection)
			{
				["CurrentObject"] = entity,
			};
		}
	}
}
