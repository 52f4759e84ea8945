/*
 * Restricts the reference object array variable to user objects by pinning ReferenceGuid to a
 * fixed GUID and reporting UserReferenceObject as its type, while reusing all lookup, caching and
 * serialization logic of the base.
 */
using System;

using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public class ReferenceUserArrayVariable : ReferenceObjectArrayVariable
    {
        public ReferenceUserArrayVariable()
        {
        }

        public ReferenceUserArrayVariable(ReferenceUserArrayVariable source)
            : base(source)
        {
        }

        #region Свойства

        public override Guid ReferenceGuid
        {
            // The getter always returns this fixed GUID, so values set through the setter, by
            // copying or from XML never change which reference is searched.
            get => new Guid("8ee861f3-a434-4c24-b969-0896730b93ea");
            set => base.ReferenceGuid = value;
        }

        public override Type Type => typeof(UserReferenceObject);

        #endregion

        #region Реализации абстрактных методов

        public override Variable Clone()
        {
            return new ReferenceUserArrayVariable(this);
        }

        #endregion
    }
}
