// The namespace the DOCs-side messages import (`using ...DraftFileNameSharings;`); the first commit
// holds no type of it and the messages use none.
namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide.DraftFileNameSharings
{
}
