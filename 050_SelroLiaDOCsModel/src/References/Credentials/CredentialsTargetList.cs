/*
 * Describes the reference of credentials target list entries, built only through its nested
 * factory, which also creates the CredentialsTargetTypes class tree.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Credentials
{
    public class CredentialsTargetList : SpecialReference<CredentialsTargetListObject>
    {
        /// <summary>
        /// Overrides only the two creation methods; IsStatic and required parameters keep the base
        /// behaviour.
        /// </summary>
        public class Factory : SpecialReferenceFactory<CredentialsTargetList, CredentialsTargetTypes>
        {
            internal Factory() { }

            public override CredentialsTargetList CreateReference(ParameterGroup masterGroup)
            {
                return new CredentialsTargetList(masterGroup);
            }

            public override CredentialsTargetTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new CredentialsTargetTypes(masterGroup);
            }
        }

        /// <summary>
        /// Private, so instances come only from Factory.CreateReference.
        /// </summary>
        private CredentialsTargetList(ParameterGroup masterGroup) : base(masterGroup) { }

        /// <summary>
        /// Casts the base tree, relying on the factory having built CredentialsTargetTypes.
        /// </summary>
        public new CredentialsTargetTypes Classes => (CredentialsTargetTypes)base.Classes;
        
        protected override CredentialsTargetListObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            CredentialsTargetType credentialsTargetType = classObject as CredentialsTargetType;

            // A class outside CredentialsTargetType yields null; every CredentialsTargetType
            // yields a CredentialsTargetListObject.
            if (credentialsTargetType == null)
                return null;

            if (credentialsTargetType.IsCredentialsTargetListObject)
                return new CredentialsTargetListObject(this);

            // Удаленный класс, в синхронизации полной синхронизации желательно загрузить объект, иначе как его удалять из кэша
            return new CredentialsTargetListObject(this);
        }
    }
}
