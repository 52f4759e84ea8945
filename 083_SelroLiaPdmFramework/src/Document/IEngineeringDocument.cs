/*
 * Declares a named document with a list of linked working copies and three overloads that pick one
 * of them, optionally with a dialog and an owner handle.
 */
using SelroLia.PdmFramework.Repository;

namespace SelroLia.PdmFramework.Document
{
    public interface IEngineeringDocument
    {
        string Name { get; }

        System.Collections.Generic.List<IWorkingCopy> LinkedWorkingCopys { get; }

        IWorkingCopy GetSelectedLinkedWorkingCopy();
        IWorkingCopy GetSelectedLinkedWorkingCopy(bool showDialog);
        IWorkingCopy GetSelectedLinkedWorkingCopy(System.IntPtr owner, bool showDialog);
    }
}
