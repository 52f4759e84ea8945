/*
 * Template class tree. It finds the base template class by its fixed GUID and creates a
 * MessageTemplateType for each class GUID.
 */
namespace SelroLia.DOCs.References.MessageTemplates
{
    using System;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Structure;

    public class MessageTemplateTypes : SpecialClassTree<MessageTemplateType>
    {
        public class Keys
        {
            public static readonly Guid MessageTemplate = new Guid("8c5d1923-cde6-4992-9c59-29848b49efe2");
        }

        internal MessageTemplateTypes(ParameterGroup group)
            : base(group)
        {
        }

        /// <summary>Базовые Шаблоны</summary>
        public MessageTemplateType MessageTemplate => this.Find(Keys.MessageTemplate);

        /// <summary>
        /// classGuid is ignored, so every class in the tree is a MessageTemplateType.
        /// </summary>
        protected override MessageTemplateType CreateClassObject(Guid classGuid)
        {
            return new MessageTemplateType(this);
        }
    }
}
