using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	/// <summary>
	/// События, связанный с выполнением функции активации ссылочного объекта
	/// </summary>
	public class ReferenceActivatedEventArgs : IGatewayEventArgs
	{
		/// <summary>
		/// Null is refused so handlers can always enumerate the affected groups.
		/// </summary>
		public ReferenceActivatedEventArgs(IReadOnlyCollection<ParameterGroup> parameterGroups)
		{
			ParameterGroups = parameterGroups ?? throw new ArgumentNullException(nameof(parameterGroups));
		}

		/// <summary>
		/// Справочники, связанные активацией
		/// </summary>
		/// <remarks>Поскольку функция активации может изменять множество объектов, неявно добавляет связи,
		/// могут выполняется невидимые на клиенте изменения объектов, все используемые группы параметров
		/// возвращаются в этой коллекции</remarks>
		public IReadOnlyCollection<ParameterGroup> ParameterGroups { get; }
	}
}
