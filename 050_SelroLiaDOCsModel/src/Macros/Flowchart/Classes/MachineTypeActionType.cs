/*
 * Chooses the client or the server machine for a flowchart action. The labels equal the member
 * names in both languages.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart.Classes
{
	/// <summary>
	/// Тип действия для объекта справочника.
	/// </summary>
	public enum MachineTypeActionType
	{
		#region Client
		[CodeDefaultInfoAttribute(Language.EN, @"Client", Language.RU, @"Client")]
		Client,
		#endregion

		#region Server
		[CodeDefaultInfoAttribute(Language.EN, @"Server", Language.RU, @"Server")]
		Server,
		#endregion
	}
}
