/*
 * Abstract contract for creating a ReferenceObject from a reference, a class object and a Guid.
 */
using System;

using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References
{
    internal abstract class ReferenceObjectInstanceCreator
    {
        public abstract ReferenceObject CreateInstanceOfReferenceObject(Reference reference, ClassObject classObject, Guid parGuid);
    }
}
