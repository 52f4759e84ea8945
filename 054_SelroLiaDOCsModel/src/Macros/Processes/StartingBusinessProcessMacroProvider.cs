/*
 * Macro provider for the start of a business process. It narrows Data to
 * StartingBusinessProcessContextData and lets macros read and change the process name under an
 * English and a Russian name.
 */
using System;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	public abstract class StartingBusinessProcessMacroProvider : BaseStartingBusinessProcessMacroProvider
	{
		#region Ctor

		protected StartingBusinessProcessMacroProvider(EventContext context)
			: base(context)
		{
			// Fails fast when the context data is not of the starting-process type, since every
			// property below dereferences Data.
			if (Data == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		#endregion

		#region Data

		public new StartingBusinessProcessContextData Data
		{
			get { return GetData<StartingBusinessProcessContextData>(); }
		}

		#endregion

		#region EN

		#region Properties

		[Info(Language.EN)]
		public string ProcessName
		{
			get { return Data.ProcessName; }
			// Assigns directly to the context data, so the new name is stored there.
			set { Data.ProcessName = value; }
		}
		#endregion

		#endregion

		#region RU

		#region Properties

		[Info(Language.RU, Key = "ProcessName", Description = "Имя процесса")]
		public string ИмяПроцесса
		{
			// Routes through ProcessName so both names share one get and set path.
			get { return ProcessName; }
			set { ProcessName = value; }
		}

		#endregion

		#endregion
	}
}
