/*
 * Code editor surface: exposes its document, goes to a method, line or segment, inserts tools or
 * code at a cursor position, and resets undo history and error lines.
 */
using SelroLia.DOCs.Model.Macros.Tools;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Macro.Code
{
    public interface ICodeView
    {
        object Document { get; }

        void GoTo(string method);

        void ResetUndoStack();

        void Insert(Tool tool);

        void Insert(string code, int cursorPosition);

        void ResetErrorLines();

        void SelectSegment(object segment);
        
        void SelectLine(int line);
    }
}
