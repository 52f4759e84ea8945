/*
 * Replaces the selected range of text with textToInsert and returns the new string. A negative
 * start or length throws InvalidOperationException.
 */
using System;
using System.Text;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.TextEditor
{
    public class TextEditor : ITextEditor
    {
        public string InsertText(int selectionStart, int selectionLength, string text, string textToInsert)
        {
            if (selectionLength < 0)
                throw new InvalidOperationException(Messages.TechnologyTextEditorSelectionLengthError);
            if (selectionStart < 0)
                throw new InvalidOperationException(Messages.TechnologyTextEditorInsertionIndexError);
            // Null or empty text yields textToInsert, or string.Empty if that is empty too.
            if (string.IsNullOrEmpty(text))
            {
                if (!string.IsNullOrEmpty(textToInsert))
                    return textToInsert;
                return string.Empty;
            }
            // When there is nothing to insert, text comes back unchanged, so the selection is not
            // deleted in this case.
            if (string.IsNullOrEmpty(textToInsert))
                return text;
            if (selectionLength == 0)
                return text.Insert(selectionStart, textToInsert);
            // Example: "abcdef", start 2, length 3, "XY". Remove gives "abf", and Insert at 2
            // gives "abXYf".
            StringBuilder builder = new StringBuilder();
            builder.Append(text.Remove(selectionStart, selectionLength));
            builder.Insert(selectionStart, textToInsert);
            return builder.ToString();
        }
    }
}
