// The namespace the DOCs-side messages import (`using ...DraftFileNameSharings;`); no source
// holds a type of it and the messages use none.
namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide.DraftFileNameSharings
{
}
