/*
 * Base macro provider whose public disconnect calls, in English and Russian spellings, both
 * delegate to OnDisconnect, which each subclass must implement.
 */
using Microsoft.Extensions.Logging;


using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.PdmObjects.SerializationObjects;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.DataExchange
{
	[TypeInfo(NoIndexBaseClasses = true)]
	public abstract class MasterServerMacroProvider : MacroProvider
	{
		#region MacroProvider

		protected abstract void OnDisconnect();

		#endregion

		protected MasterServerMacroProvider(MacroContext context) : base(context)
		{
		}

		#region Объекты серверной базы

		#region Разъединение с серверной базой

		[Info(Language.EN)]
		public void Disconnect()
		{
			OnDisconnect();
		}

		/// <summary>
		/// Key is set to the English method's name, and the body is the same as Disconnect's.
		/// </summary>
		[Info(Language.RU, Key = nameof(Disconnect))]
		public void Отключиться()
		{
			OnDisconnect();
		}

		#endregion

		#endregion
	}
}
