/*
 * Class tree for sign rows. SignsTypes creates a new SignsType for each class guid it is asked
 * for, whatever the guid, and SignsType returns its owning tree typed as SignsTypes. SignClasses
 * holds one fixed class guid.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Procedures
{
    public class SignClasses
    {
        public static readonly Guid Sign = new Guid("1fb0d3da-1c8f-465c-90fd-0963328f8f83");
    }

    public class SignsType : ClassObject
    {
        internal SignsType(SignsTypes owner)
            : base(owner)
        {
        }

        public SignsTypes Classes
        {
            get
            {
                return (SignsTypes)base.Classes;
            }
        }
    }

    public class SignsTypes : SpecialClassTree<SignsType>
    {
        internal SignsTypes(ParameterGroup group)
            : base(group)
        {
        }

        protected override SignsType CreateClassObject(Guid classGuid)
        {
            return new SignsType(this);
        }
    }
}
