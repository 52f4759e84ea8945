using System;

using SelroLia.DOCs.Model.Internal.Structure;

namespace SelroLia.DOCs.Model.Structure.Builders
{
	/// <summary>
	/// Фабрика для создания строителей информации о параметре (<see cref="ParameterInfoBuilder" />).
	/// </summary>
	public static class ParameterInfoBuildersFactory
	{
		/// <summary>
		/// Создает строитель <see cref="ParameterInfo" />, с которым можно отредактировать 
		/// информацию о переданном параметре.
		/// </summary>
		/// <param name="parameterInfo">Параметр, информацию о котором можно будет редактировать передав строитель
		/// созданный данным методом.</param>
		public static ParameterInfoBuilder CreateParameterInfoBuilder(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
				throw new ArgumentNullException(nameof(parameterInfo));

			// Generated parameters are checked first, so they get the generated builder even if
			// they are also extended.
			if (parameterInfo.IsGenerated)
				return new GeneratedParameterInfoBuilder(parameterInfo);

			if (!parameterInfo.IsExtended)
				return new ParameterInfoBuilder(parameterInfo);

			// Aliased is tested before the general extended type; AliasedParameterInfo may derive
			// from it, and if so the order keeps it from falling through to the wrong builder.
			if (parameterInfo is AliasedParameterInfo aliasedParameterInfo)
				return new AliasedParameterInfoBuilder(aliasedParameterInfo.Connection, aliasedParameterInfo);

			if (parameterInfo is ExtendedParameterInfo extendedParameterInfo)
				return new ExtendedParameterInfoBuilder(extendedParameterInfo.Connection, extendedParameterInfo);

			// An extended parameter of any other runtime type has no builder.
			throw new NotSupportedException(parameterInfo.GetType().FullName);
		}

		/// <summary>
		/// Создает строитель <see cref="ParameterInfo" />, с которым можно будет создать новый
		/// параметр: передав полученный строитель в метод <see cref="ParameterGroup.CreateParameter(ParameterInfoBuilder)" />
		/// группы параметров, в которой будет создаваться новый параметр.
		/// Однако, если передать <see cref="ParameterInfo" />, вернувшийся от метода через 
		/// метод <see cref="ParameterGroup.CreateParameter(ParameterInfoBuilder)" /> мы отредактируем информацию
		/// о переданном параметре.
		/// </summary>
		/// <param name="parameterGroup">Группа параметров, в которой будет создаваться новый параметр, используя строитель, 
		/// созданный данным методом.</param>
		/// <param name="parameterInfo">Параметр, из которого будет взята информацию, для создания нового строителя.</param>
		public static ParameterInfoBuilder Create(ParameterGroup parameterGroup, ParameterInfo parameterInfo)
		{
			if (parameterGroup == null)
				throw new ArgumentNullException(nameof(parameterGroup));

			if (parameterInfo == null)
				throw new ArgumentNullException(nameof(parameterInfo));

			// Same dispatch order as CreateParameterInfoBuilder, but the group and its connection
			// are passed on so the builder targets that group.
			if (parameterInfo.IsGenerated)
				return new GeneratedParameterInfoBuilder(parameterInfo);

			if (!parameterInfo.IsExtended)
				return new ParameterInfoBuilder(parameterGroup, parameterInfo);

			if (parameterInfo is AliasedParameterInfo aliasedParameterInfo)
				return new AliasedParameterInfoBuilder(parameterGroup.Connection, parameterGroup, aliasedParameterInfo);

			if (parameterInfo is ExtendedParameterInfo extendedParameterInfo)
				return new ExtendedParameterInfoBuilder(parameterGroup.Connection, parameterGroup, extendedParameterInfo);

			throw new NotSupportedException(parameterInfo.GetType().FullName);
		}
	}
}
