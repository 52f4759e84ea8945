/*
 * Represents a server error for a parameter group that was not saved, carrying a fixed message
 * from Messages and the ParameterGroupNotSaved fault type; a protected constructor lets the
 * serialization machinery rebuild it.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Diagnostics;
using SelroLia.DOCs.Model.Discussions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Ошибка при сохранении группы параметров
	/// </summary>
	[Serializable]
	public class ParameterGroupNotSavedException : ServerErrorException
	{
		/// <summary>
		/// Internal and parameterless, so only this assembly can create it, and every instance gets
		/// the same message and fault type.
		/// </summary>
		internal ParameterGroupNotSavedException() : base( Messages.ParameterGroupNotSavedExceptionMessage, FaultType.ParameterGroupNotSaved )
		{
		}

		#region Конструкторы для сериализации
		/// <summary>
		/// Конструктор для сериализации
		/// </summary>
		protected ParameterGroupNotSavedException( SerializationInfo serializationInfo, StreamingContext streamingContext ) : base( serializationInfo, streamingContext )
		{
		}
		#endregion
	}
}
