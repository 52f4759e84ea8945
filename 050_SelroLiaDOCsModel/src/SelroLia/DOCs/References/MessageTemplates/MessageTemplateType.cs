/*
 * Class object of the template tree. It narrows its owner to MessageTemplateTypes and uses
 * IsInherit to tell whether it derives from the base template class key.
 */
namespace SelroLia.DOCs.References.MessageTemplates
{
    using System;
    using SelroLia.DOCs.Model.Classes;

    public class MessageTemplateType : ClassObject
    {
        internal MessageTemplateType(MessageTemplateTypes owner)
            : base(owner)
        {
        }

        public new MessageTemplateTypes Classes => (MessageTemplateTypes)base.Classes;

        public Boolean IsMessageTemplate => this.IsInherit(MessageTemplateTypes.Keys.MessageTemplate);
    }
}
