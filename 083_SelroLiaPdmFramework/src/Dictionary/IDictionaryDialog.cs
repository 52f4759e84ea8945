/*
 * Declares a dictionary dialog that is configured through Reference and ParameterPath, shown with
 * ShowDialog, and exposes the selected text in plain and formatted forms.
 */
using System;

namespace SelroLia.PdmFramework.Dictionary
{
    public interface IDictionaryDialog
    {
        Guid Reference { get; set; }
        String ParameterPath { get; set; }
        [Obsolete("Use ParameterPath property")] Guid Parameter { get; set; }
        Boolean ShowDialog();
        String SelectedText { get; }
        String SelectedFormatText { get; }
    }
}
