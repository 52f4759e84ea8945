/*
 * Declares a library-elements factory that creates a closable control exposing a WinForms Control
 * and an icon.
 */
using SelroLia.PdmFramework.Repository;

namespace SelroLia.PdmFramework.Libraries
{
    public interface ILibraryElements
    {
        ILibraryElementsControl CreateControl();
    }

    public interface ILibraryElementsControl
    {
        System.Windows.Forms.Control Control { get; }
        System.Drawing.Icon Icon { get; }
        void Close();
    }
}
