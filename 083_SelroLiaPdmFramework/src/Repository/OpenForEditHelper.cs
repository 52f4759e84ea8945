/*
 * Delegate types whose signatures match IWorkingCopy's OpenForEdit, Submit, UndoCheckOut and
 * Remove and IFileRepository's SaveAs, so those methods can be bound to them. OpenFileHandler
 * takes an absolute path and returns a bool.
 */
using System;
using SelroLia.PdmFramework.Repository;
using SelroLia.PdmFramework.Structure;

namespace SelroLia.PdmFramework.Repository
{
    public delegate bool OpenFileHandler(AbsolutePath path);

    public delegate void OpenForEditDelegate(Boolean copy, Boolean recursive, Boolean update, Boolean check);

    public delegate IWorkingCopy SaveAsDelegate(AbsolutePath info, AddDialogResult parameters);

    public delegate void SubmitDelegate(String comment, Boolean unlock, Boolean recursive, Boolean remove, Boolean check);

    public delegate void UndoCheckOutDelegate(Boolean remove, Boolean recursive, Boolean check);

    public delegate void RemoveDelegate(Boolean recursive, Boolean check);
}
