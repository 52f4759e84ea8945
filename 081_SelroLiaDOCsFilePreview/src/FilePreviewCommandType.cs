namespace SelroLia.DOCsFilePreview
{
    /// <summary>
    /// The kind of a command of a <see cref="FilePreviewCommandSet"/>, by which
    /// <see cref="FilePreviewCommands.ExchangeData"/> runs it.
    /// </summary>
    public enum FilePreviewCommandType
    {
        DeleteSelection,
        Redraw,
        EnableFragmentEditing,
        DropAction,
        ObjectChangeAction,
        OpenFile,
        SaveFile,
        SaveFileAs,
        AutoInsertFragment,
        UserInsertFragment,
        FragmentEdit,
        Create3DLayout,
        ChangeVariables,
        SelectObject,
        DeselectAll
    }
}
