/*
 * Defines the document-set reference, identified by ReferenceGuid, and decides which object type
 * wraps each record according to the record's class. The nested Factory builds the reference and
 * its class tree, SetOfDocumentsTypes, from a parameter group. CreateReferenceObjectForClass maps
 * technological documents, plain documents and technological sets to their own subclasses, and
 * falls back to the base object for every other class.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.Model.Technology.References.SetOfDocuments
{
    /// <summary>
    /// Ссылка "Комплект документов"
    /// </summary>
    public class SetOfDocumentsReference : SpecialReference<SetOfDocumentsReferenceObject>
    {
        #region Идентификаторы сущностей

        /// <summary>
        /// Идентификатор справочника "Комплект документов"
        /// </summary>
        public static readonly Guid ReferenceGuid = new Guid("454c9856-189f-4a53-a2d5-0691dc34c85e");
        #endregion

        /// <summary>
        /// Создает экземпляр справочника "Комплект документов"
        /// </summary>
        [System.Obsolete]
        public SetOfDocumentsReference() : this(ServerGateway.Connection) { }


        /// <summary>
        /// Создает экземпляр справочника "Комплект документов" по соединению
        /// </summary>
        /// <param name="connection">Соединение с сервером</param>
        public SetOfDocumentsReference(ServerConnection connection)
            : base(connection, ReferenceGuid) 
        { }

        /// <summary>
        /// Создает экземпляр справочника "Комплект документов" по группе параметров
        /// </summary>
        public SetOfDocumentsReference(ParameterGroup parameterGroup)
            : base(parameterGroup)
        { }
        #region Открытые свойства

        /// <summary>
        /// Классификатор справочника
        /// </summary>
        public new SetOfDocumentsTypes Classes
        {
            // Returns null rather than throwing if the base class tree is some other type.
            get { return base.Classes as SetOfDocumentsTypes; }
        }
        #endregion

        /// <summary>
        /// Checks run from the most specific class to the least. If a class inherits both the
        /// technological-document key and the document key, the first branch must win; otherwise
        /// the record would be wrapped as a plain Document and lose Generate.
        /// </summary>
        protected override SetOfDocumentsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
        {
            // A hard cast that holds for classes from SetOfDocumentsTypes, because its
            // CreateClassObject builds every node as SetOfDocumentsType.
            var type = (SetOfDocumentsType)classObject;

            if (type.IsTechnologicalDocument)
            {
                return new TechnologicalDocument(this);
            }
            else if (type.IsDocument)
            {
                return new Document(this);
            }
            else if (type.IsTechnologicalSet)
            {
                return new TechnologicalSet(this);
            }
            // Classes matching none of the three flags, including a plain document set, get the
            // base object with only the common fields.
            return new SetOfDocumentsReferenceObject(this);
        }

        /// <summary>
        /// Фабрика для справочника "Комплект документов"
        /// </summary>
        public class Factory : SpecialReferenceFactory<SetOfDocumentsReference, SetOfDocumentsTypes>
        {
            /// <summary>
            /// The internal constructor means factory instances are created only within this
            /// assembly.
            /// </summary>
            internal Factory() { }

            public override SetOfDocumentsReference CreateReference(ParameterGroup masterGroup)
            {
                return new SetOfDocumentsReference(masterGroup);
            }

            public override SetOfDocumentsTypes CreateClassTree(ParameterGroup masterGroup)
            {
                return new SetOfDocumentsTypes(masterGroup);
            }

        }
    }
}
