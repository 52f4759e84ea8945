/*
 * Reads one fixed parameter, identified by the id from the settings, off the master entity or
 * reference object. The declared value type and the single-value type are the same, because one
 * parameter gives one value. GetValue is not overridden, so for entities the base class returns
 * GetOneValue's result.
 */
using System;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Search.Path.Performers;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Extensions;

namespace SelroLia.DOCs.Model.Entities.Path.Performers
{
	internal sealed class EntityParameterPathPerformer : EntityPathPerformer
	{
		private readonly ParameterInfo _parameterInfo;
		private readonly Int32 _parameterId;
		/// <summary>
		/// Computed once in the constructor from the parameter's real type, so both type queries
		/// return the same tuple.
		/// </summary>
		private readonly ValueTuple<Type, ParameterType> _parameterType;

		public EntityParameterPathPerformer(PathPerformerSettings settings) : base(settings)
		{
			_parameterInfo = ((ParameterPathPerformerSettings)settings).Parameter;
			_parameterId = _parameterInfo.Id;
			_parameterType = new ValueTuple<Type, ParameterType>(_parameterInfo.GetRealType(), _parameterInfo.GetRealParameterType());
		}

		#region Инициализация типов

		public sealed override ValueTuple<Type, ParameterType> GetValueLanguageType() => _parameterType;

		public sealed override ValueTuple<Type, ParameterType> GetOneValueLanguageType() => _parameterType;

		#endregion Инициализация типов

		/// <summary>
		/// Returns null when the master has no value for the parameter; the master is an entity or
		/// a hierarchy node, depending on the FromHierarchy setting.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetOneValue(Entity entity, HierarchyEntity hierarchyEntity = null)
			=> _getEntityMaster(entity, hierarchyEntity).TryGetParameter(_parameterId, out var value) ? value : null;

		#region Для ReferenceObject

		/// <summary>
		/// A missing parameter gives null here through the null-conditional access rather than a
		/// Try call.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public sealed override object GetOneValue(ReferenceObject referenceObject, ComplexHierarchyLink hierarchyLink = null)
			=> _getMaster(referenceObject, hierarchyLink).ParameterValues.GetParameter(_parameterId)?.Value;

		#endregion Для ReferenceObject
	}
}
