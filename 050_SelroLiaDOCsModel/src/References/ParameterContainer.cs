using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Cодержатель параметров.
	/// </summary>
	public abstract class ParameterContainer : IEnumerable<Parameter>
	{
		/// <summary>
		/// Возвращает доступ к коллекции параметров объекта ParameterContainer.
		/// </summary>
		public abstract ParameterCollection ParameterValues { get; }

		internal abstract ParameterGroup MainGroup { get; }

		internal ParameterContainer()
		{
		}

		/// <summary>
		/// Возвращает параметр по его информации.
		/// </summary>
		/// <param name="info">Информация о параметре, который вы хотите получить.</param>
		/// <returns>Параметр, информацию о котором вы указали в параметре info.</returns>
		/// <remarks>Запрашиваемый параметр должен быть один из тех, значения которых были получены при создании или загрузке объекта. При обращении к любому параметру вернётся TechnologyException("Параметр не был загружен.").</remarks>
		public Parameter this[ParameterInfo info]
		{
			get
			{
				return ParameterValues[info];
			}
		}

		/// <summary>
		/// Получение значения параметра
		/// </summary>
		/// <param name="info">Информация о параметре, который вы хотите получить.</param>
		/// <param name="token">Токен отмены операции.</param>
		/// <returns>Параметр, информацию о котором вы указали в параметре info.</returns>
		public ValueTask<Parameter> GetAsync(ParameterInfo info, CancellationToken token = default)
		{
			return ParameterValues.GetAsync(info, token);
		}

		/// <summary>
		/// Получение значения параметра
		/// </summary>
		/// <typeparam name="T">Тип запрашиваемого параметра.</typeparam>
		/// <param name="info">Информация о параметре, который вы хотите получить.</param>
		/// <param name="token">Токен отмены операции.</param>
		public ValueTask<T> GetAsync<T>(ParameterInfo info, CancellationToken token = default) where T : Parameter
		{
			return ParameterValues.GetAsync<T>(info, token);
		}

		/// <summary>
		/// Возвращает параметр по его идентификатору.
		/// </summary>
		/// <param name="parameterId">Идентификатор параметра в базе данных.</param>
		/// <returns>Параметр, значение которого вы указали в параметре parameterId.</returns>
		/// <remarks>Запрашиваемый параметр должен быть один из тех, значения которых были получены при создании или загрузке объекта. При обращении к любому параметру вернётся TechnologyException("Параметр не был загружен.").</remarks>
		public Parameter this[int parameterId]
		{
			get
			{
				return ParameterValues[parameterId];
			}
		}

		/// <summary>
		/// Получение значения параметра
		/// </summary>
		/// <param name="parameterId">Идентификатор параметра в базе данных.</param>
		/// <param name="token">Токен отмены операции.</param>
		/// <returns>Параметр, значение которого вы указали в параметре parameterId.</returns>
		public ValueTask<Parameter> GetAsync(int parameterId, CancellationToken token = default)
		{
			return ParameterValues.GetAsync(parameterId, token);
		}

		/// <summary>
		/// Получение значения параметра
		/// </summary>
		/// <typeparam name="T">Тип запрашиваемого параметра.</typeparam>
		/// <param name="parameterId">Идентификатор параметра в базе данных.</param>
		/// <param name="token">Токен отмены операции.</param>
		public ValueTask<T> GetAsync<T>(int parameterId, CancellationToken token = default) where T : Parameter
		{
			return ParameterValues.GetAsync<T>(parameterId, token);
		}

		/// <summary>
		/// Возвращает параметр по его глобальному уникальному идентификатору (GUID).
		/// </summary>
		/// <param name="parameterGuid">Глобальный уникальный идентификатор параметра.</param>
		/// <returns>Параметр, значение которого вы указали в параметре parameterGuid.</returns>
		/// <remarks>Запрашиваемый параметр должен быть один из тех, значения которых были получены при создании или загрузке объекта. При обращении к любому параметру вернётся TechnologyException("Параметр не был загружен.").</remarks>
		public Parameter this[Guid parameterGuid]
		{
			get
			{
				return ParameterValues[parameterGuid];
			}
		}

		/// <summary>
		/// Получение значения параметра
		/// </summary>
		/// <param name="parameterGuid">Глобальный уникальный идентификатор параметра.</param>
		/// <param name="token">Токен отмены операции.</param>
		/// <returns>Параметр, значение которого вы указали в параметре parameterGuid.</returns>
		public ValueTask<Parameter> GetAsync(Guid parameterGuid, CancellationToken token = default)
		{
			return ParameterValues.GetAsync(parameterGuid, token);
		}

		/// <summary>
		/// Получение значения параметра
		/// </summary>
		/// <typeparam name="T">Тип запрашиваемого параметра.</typeparam>
		/// <param name="parameterGuid">Глобальный уникальный идентификатор параметра.</param>
		/// <param name="token">Токен отмены операции.</param>
		public ValueTask<T> GetAsync<T>(Guid parameterGuid, CancellationToken token = default) where T : Parameter
		{
			return ParameterValues.GetAsync<T>(parameterGuid, token);
		}

		internal void ValidateRequiredParameters(ParameterGroupManager groupManager)
		{
			// A parameter whose empty value is the null entry of its value list counts as filled.
			bool ParameterIsEmpty(Parameter param)
			{
				return !param.HasNullValueFromValueList && param.IsEmpty;
			}

			// New owner can have only params from not user editable list
			bool NewOwnerParamValueIsOutsideValueList(Parameter param)
			{
				return ParameterValues.Owner.IsNew && ParameterHasValueOutsideUneditableValueList(param);
			}

			// Required parameters that are not loaded are left out and never reported as missing.
			var requiredParams = groupManager.GetRequiredParameters().Where(ParameterValues.IsLoaded).ToList();
			// With nothing to check, the method returns without reading any parameter.
			if (requiredParams.Count == 0)
				return;

			// Cleanup of loaded params from requiderParams
			foreach (var info in requiredParams.ToArray())
			{
				var param = ParameterValues.GetParameter(info.Id);
				// A loaded required parameter with no Parameter object stays in the list and is
				// reported.
				if (param == null)
					continue;

				// Removal goes through param.ParameterInfo, so it only takes effect if that object
				// equals the info taken from the group manager.
				if (!ParameterIsEmpty(param) && !NewOwnerParamValueIsOutsideValueList(param))
					requiredParams.Remove(param.ParameterInfo);
			}

			// There are required params left with empty value
			if (requiredParams.Count > 0)
				throw new RequiredParametersException(requiredParams);
		}

		/// <summary>
		/// Derived containers can replace the value-list check that decides when a new owner's
		/// value is rejected.
		/// </summary>
		protected virtual bool ParameterHasValueOutsideUneditableValueList(Parameter param) => param.HasValueOutsideUneditableValueList;

		protected virtual void UpdateDynamicParameters()
		{
		}

		public IEnumerator<Parameter> GetEnumerator()
		{
			return ParameterValues?.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
