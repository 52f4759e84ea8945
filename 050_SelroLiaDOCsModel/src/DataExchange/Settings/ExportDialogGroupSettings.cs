/*
 * Keeps the set of dialog page ids from one dialog group that are chosen for export, and builds
 * Data.ExportDialogGroupSettings from the group id and that selection. Pages can be added, tested
 * and removed by numeric id, by Guid or by page object. Adds accept only ids that match a page in
 * DialogGroup.Pages, and Guid calls look the page up in that same list before touching the set.
 */
namespace SelroLia.DOCs.Model.DataExchange.Settings;

using System;
using System.Collections.Generic;
using System.Linq;
using DataExchange;
using Model.Configuration.Dialogs;

public sealed class ExportDialogGroupSettings
{
	/// <summary>
	/// Only ids are stored, so a page object, its Guid and its id all map to the same entry, and
	/// the set drops duplicates.
	/// </summary>
	private readonly HashSet<int> _dialogPages = [];
	
	internal ExportDialogGroupSettings(DialogGroup dialogGroup)
	{
		DialogGroup = dialogGroup ?? throw new ArgumentNullException(nameof(dialogGroup));
	}
	
	public DialogGroup DialogGroup { get; }

    internal Data.ExportDialogGroupSettings ToServerSettings() => new Data.ExportDialogGroupSettings(DialogGroup.Id) { DialogPages = DialogPages };

    #region DialogPages
    public IReadOnlyCollection<int> DialogPages => _dialogPages;

	public bool HasDialogPages => _dialogPages.Count > 0;
	
	public bool AddDialogPage(int id)
	{
		// Returns false when no page in the group has this id and also when the id is already
		// selected; for example, adding 5 twice gives true and then false.
		return DialogGroup.Pages.Any(p => p.Id == id) && _dialogPages.Add(id);
	}

	public void AddDialogPages(params int[] ids)
	{
		foreach (int id in ids)
			AddDialogPage(id);
	}

	public void AddDialogPages(IEnumerable<int> ids)
	{
		if (ids is null)
			return;

		foreach (int id in ids)
			AddDialogPage(id);
	}

	public bool AddDialogPage(Guid guid)
	{
		DialogPage dialogPage = DialogGroup.Pages.FirstOrDefault(p => p.Guid == guid);
		return dialogPage is not null && _dialogPages.Add(dialogPage.Id);
	}

	public void AddDialogPages(params Guid[] guids)
	{
		foreach (Guid guid in guids)
			AddDialogPage(guid);
	}

	public void AddDialogPages(IEnumerable<Guid> guids)
	{
		if (guids is null)
			return;

		foreach (Guid guid in guids)
			AddDialogPage(guid);
	}

	/// <summary>
	/// The match is by Id against the group's pages, not by reference, so a different page object
	/// with the same Id is accepted.
	/// </summary>
	public bool Add(DialogPage dialogPage) => dialogPage is not null && DialogGroup.Pages.Any(p => p.Id == dialogPage.Id) && _dialogPages.Add(dialogPage.Id);
	
	public void Add(params DialogPage[] dialogPages)
	{
		foreach (DialogPage dialogPage in dialogPages)
			Add(dialogPage);
	}

	public void Add(IEnumerable<DialogPage> dialogPages)
	{
		if (dialogPages is null)
			return;

		foreach (DialogPage dialogPage in dialogPages)
			Add(dialogPage);
	}
	
	public bool ContainsDialogPage(int id) => _dialogPages.Contains(id);

	public bool ContainsDialogPage(Guid guid)
	{
		DialogPage dialogPage = DialogGroup.Pages.FirstOrDefault(p => p.Guid == guid);
		return dialogPage is not null && _dialogPages.Contains(dialogPage.Id);
	}

	public bool Contains(DialogPage dialogPage) => dialogPage is not null && _dialogPages.Contains(dialogPage.Id);
	
	/// <summary>
	/// Unlike the add methods, removing by id does not check the group; it only reports whether the
	/// id was in the set.
	/// </summary>
	public bool RemoveDialogPage(int id) => _dialogPages.Remove(id);
	
	public bool RemoveDialogPage(Guid guid)
	{
		DialogPage dialogPage = DialogGroup.Pages.FirstOrDefault(p => p.Guid == guid);
		return dialogPage is not null && _dialogPages.Remove(dialogPage.Id);
	}
	
	public bool Remove(DialogPage dialogPage) => dialogPage is not null && _dialogPages.Remove(dialogPage.Id);

    #endregion
}
