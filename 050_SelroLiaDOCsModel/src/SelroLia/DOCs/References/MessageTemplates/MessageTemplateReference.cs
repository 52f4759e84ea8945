/*
 * Message template reference. It is opened from a server connection by the fixed ReferenceId, or
 * built by the nested factory from a master group through the private constructor. It exposes its
 * class tree as MessageTemplateTypes and makes a MessageTemplate only for rows of class
 * MessageTemplateType.
 */
namespace SelroLia.DOCs.References.MessageTemplates
{
    using System;
    using SelroLia.DOCs.Model;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.Classes;
    using SelroLia.DOCs.Model.Structure;

    public class MessageTemplateReference : SpecialReference<MessageTemplate>
    {
        public class Factory : SpecialReferenceFactory<MessageTemplateReference, MessageTemplateTypes>
        {
            /// <summary>
            /// Internal, so factories are only made inside this assembly.
            /// </summary>
            internal Factory()
            {
            }

            public override MessageTemplateReference CreateReference(ParameterGroup masterGroup) => new MessageTemplateReference(masterGroup);

            public override MessageTemplateTypes CreateClassTree(ParameterGroup masterGroup) => new MessageTemplateTypes(masterGroup);
        }

        /// <summary>Идентификатор справочника "Шаблоны" (<see cref="MessageTemplate"/>)</summary>
        public static readonly Guid ReferenceId = new Guid("fa7cf0eb-c729-4d56-b783-dcbcbd9f7937");

        public MessageTemplateReference(ServerConnection connection) : base(connection, ReferenceId) { }

        /// <summary>Группа строк шаблонов</summary>
        private MessageTemplateReference(ParameterGroup masterGroup) : base(masterGroup) { }

        /// <summary>Классы шаблонов</summary>
        public new MessageTemplateTypes Classes => (MessageTemplateTypes)base.Classes;

        /// <summary>
        /// Any other class yields null, so no MessageTemplate is made for it.
        /// </summary>
        protected override MessageTemplate CreateReferenceObjectForClass(ClassObject classObject) =>
            classObject is MessageTemplateType ? new MessageTemplate(this) : null;
    }
}
