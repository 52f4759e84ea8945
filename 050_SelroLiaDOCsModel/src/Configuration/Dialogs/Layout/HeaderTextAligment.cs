/*
 * Chooses how header text is aligned or sized, including taking the parent's options.
 */
namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public  enum HeaderTextAligment
    {
        UseParentOptions,
        AutoSize,
        CustomSize,
        Local,
        Recursive
    }
}
