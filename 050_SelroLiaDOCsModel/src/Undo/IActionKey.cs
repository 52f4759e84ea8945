using System;

namespace SelroLia.DOCs.Model.Undo
{
    /// <summary>
    /// The key of an undo action: actions of one edit with equal keys (the same parameter of the
    /// same object, the same link...) are merged into one undo step. Keys of different kinds order
    /// before one another, so only keys of one kind can be equal.
    /// </summary>
    internal interface IActionKey : IComparable<IActionKey>
    {
    }
}
