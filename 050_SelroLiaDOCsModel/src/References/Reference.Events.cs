using System;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Events;

namespace SelroLia.DOCs.Model.References
{
	public partial class Reference
	{
		#region События параметрической группы

		/// <summary>
		/// Происходит перед выполнением обработчиков события параметрической группы справочника.
		/// Подписчик может запретить их выполнение (Cancel) или подменить контекст.
		/// </summary>
		public event EventHandler<GroupEventRaisingEventArgs> GroupEventRaising;

		/// <summary>
		/// Происходит после выполнения обработчиков события параметрической группы справочника.
		/// </summary>
		public event EventHandler<GroupEventRaiseEventArgs> GroupEventRaised;

		/// <summary>
		/// Вызывает <see cref="GroupEventRaising"/>; false, если подписчик запретил выполнение
		/// обработчиков. Контекст, заданный подписчиком, возвращается в <paramref name="context"/>.
		/// </summary>
		internal bool OnEventRaising(ParameterGroupEvent groupEvent, ref MacroContext context)
		{
			var handler = GroupEventRaising;
			if (handler == null)
				return true;

			var args = new GroupEventRaisingEventArgs { Event = groupEvent, Context = context };
			handler(this, args);

			context = args.Context;
			return !args.Cancel;
		}

		/// <summary>
		/// Вызывает <see cref="GroupEventRaised"/>.
		/// </summary>
		internal void OnEventRaised(ParameterGroupEvent groupEvent, MacroContext context)
		{
			GroupEventRaised?.Invoke(this, new GroupEventRaiseEventArgs { Event = groupEvent, Context = context });
		}

		#endregion
	}
}
