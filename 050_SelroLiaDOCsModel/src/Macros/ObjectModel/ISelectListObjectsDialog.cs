/*
 * Selection dialog over a supplied list of reference objects. It has flags for ordering, the
 * search panel, default columns and mirroring, and AddColumn adds a column whose text comes from a
 * per-object function.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public interface ISelectListObjectsDialog : ISelectObjectsFromReferencesDialog
	{
		#region Свойства
		bool AllowOrderResult { get; set; }

		bool ShowSearchPanel { get; set; }

		bool HideDefaultColumns { get; set; }

        bool MirrorDialog { get; set; }

        List<ReferenceObject> ListObjects { get; set; }
		#endregion Свойства

		#region Методы
		void AddColumn(string name, Func<ReferenceObject, string> calculateValue);
		#endregion Методы
	}
}
