/*
 * Adds to the common dialog a file filter and filter index, the chosen file name or names,
 * extension handling, and an OpenFile stream.
 */
using System.IO;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface ICommonFileDialog : ICommonDialog
	{
		#region Свойства
		int FilterIndex { get; set; }

		string Filter { get; set; }

		string[] FileNames { get; }

		string FileName { get; set; }

		bool AddExtension { get; set; }

		string DefaultExt { get; set; }
		#endregion

		#region Методы
		Stream OpenFile();
		#endregion Методы
	}
}
