/*
 * Declares change-event handlers that take a typed reference-object sender and contravariant
 * ChangesAnnouncerEventArgs-derived arguments.
 */
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology
{
    public delegate void ChangesAnnouncerEventHandler<TReferenceObject, in TEventArgs>(TReferenceObject sender, TEventArgs args)
        where TReferenceObject : ReferenceObject
        where TEventArgs : ChangesAnnouncerEventArgs;
}
