/*
 * Restricts the single reference object variable to user objects by pinning ReferenceGuid to a
 * fixed GUID and reporting UserReferenceObject as its type, reusing the base lookup and
 * serialization.
 */
using System;

using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Configuration.Variables
{
    public class ReferenceUserVariable : ReferenceObjectVariable
    {
        public ReferenceUserVariable()
        {
        }

        public ReferenceUserVariable(ReferenceUserVariable source)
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
            return new ReferenceUserVariable(this);
        }

        #endregion
    }
}
