/*
 * Gives macros Russian-named members over the folder dialog. Each member forwards to the matching
 * OpenFolderDialog member, which in turn forwards to the dialog object created by the macro
 * context. Each attribute's Key holds the English member's name as a string, such as "Caption" for
 * Заголовок.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	[TypeInfo( Language.RU, "Диалог выбора папки", Key = nameof( OpenFolderDialog ) )]
	public class ДиалогВыбораПапки : OpenFolderDialog
	{
		/// <summary>
		/// The caption goes to the base constructor, which applies it only when it is neither null
		/// nor empty, then registers the dialog with the context.
		/// </summary>
		public ДиалогВыбораПапки( MacroContext context, string заголовок = null) : base( context, заголовок )
		{
		}

		#region Заголовок : string { get; set; }

		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Заголовок", Key = nameof( Caption ) )]
		public string Заголовок
		{
			get { return Caption; }
			set { Caption = value; }
		}

		#endregion

		#region ИмяПапки : string { get; }

		/// <summary>
		/// Read-only here, although the base DirectoryName also has a setter.
		/// </summary>
		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Имя папки", Key = nameof( DirectoryName ) )]
		public string ИмяПапки
		{
			get { return DirectoryName; }
		}

		#endregion

		#region НачальнаяПапка : string { get; set; }

		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Начальная папка", Key = nameof( InitialDirectory ) )]
		public string НачальнаяПапка
		{
			get { return InitialDirectory; }
			set { InitialDirectory = value; }
		}

		#endregion

		[SelroLia.DOCs.Model.Macros.ObjectModel.Types.Info( Language.RU, "Показать", Key = nameof( Show ) )]
		public bool Показать()
		{
			return Show();
		}
	}
}
