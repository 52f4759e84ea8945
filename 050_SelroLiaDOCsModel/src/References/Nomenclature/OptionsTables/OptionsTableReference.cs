using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Nomenclature.OptionsTables;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
    /// <summary>
    /// Ссылка на справочник таблиц опций.
    /// </summary>
    public class OptionsTableReference : SpecialReference<OptionsTableReferenceObject>
    {
        /// <summary>
        /// Создает ссылку на справочник.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        public OptionsTableReference(ServerConnection connection) : base(connection, ReferenceId)
        {
        }
               
        private OptionsTableReference(ParameterGroup masterGroup) : base(masterGroup)
        {
        }

        /// <summary>
        /// Типы объектов.
        /// </summary>
        public new OptionsTableTypes Classes
        {
            get { return (OptionsTableTypes)base.Classes; }
        }

        /// <summary>
        /// Создает объект ссылки.
        /// </summary>
        /// <param name="classObject">Тип объекта ссылки.</param>
        /// <returns>Объект ссылки.</returns>
        protected override OptionsTableReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // Returns null for a class that is not an options table type, so no object is created
            // for it.
            if (!(classObject is OptionsTableType t))
                return null;

            // The diversity check comes first, so such types get the derived class rather than the
            // plain table object.
            if (t.IsDiversityTable)
                return new DiversityTableReferenceObject(this);

            return new OptionsTableReferenceObject(this);
        }

        public new class Factory : SpecialReferenceFactory<OptionsTableReference, OptionsTableTypes>
        {
            internal Factory()
            {}

            /// <summary>
            /// Создает ссылку на справочник в указанной группе.
            /// </summary>
            /// <param name="masterGroup">Группа, для которой создается ссылка.</param>
            /// <returns>Объект ссылки.</returns>
            public override OptionsTableReference CreateReference(ParameterGroup masterGroup)
            {
                // Used by the factory to build a reference inside a given parameter group rather
                // than from a server connection.
                return new OptionsTableReference(masterGroup);
            }

            /// <summary>
            /// Создает коллекцию типов объектов справочника в указанной группе.
            /// </summary>
            /// <param name="masterGroup">Группа, для которой создается коллекция.</param>
            /// <returns>Объект коллекции.</returns>
            public override OptionsTableTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new OptionsTableTypes(masterGroup);
            }
        }

        /// <summary>
        /// Идентификатор справочника таблиц опций.
        /// </summary>
        public static readonly Guid ReferenceId = new Guid("c8d60799-7e99-4296-9703-b6bae33e15cc");
    }
}
