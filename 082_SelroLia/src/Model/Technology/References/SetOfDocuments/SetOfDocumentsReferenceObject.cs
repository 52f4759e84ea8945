using System;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Reporting;

namespace SelroLia.Model.Technology.References.SetOfDocuments
{
    /// <summary>
    /// Объект "Комплект документов"
    /// </summary>
    public class SetOfDocumentsReferenceObject : SpecialReferenceObject<SetOfDocumentsReference>
    {
        /// <summary>
        /// Ключи полей
        /// </summary>
        public class FieldKeys
        {
            /// <summary>
            /// Наименование
            /// </summary>
            public static readonly Guid Name = new Guid("11b85954-867b-4ca2-9b76-374e3c8c3ae9");
            /// <summary>
            /// Обозначение
            /// </summary>
            public static readonly Guid Denotation = new Guid("d650d3f8-f423-4854-8777-472b2fd93921");
            /// <summary>
            /// Количество листов
            /// </summary>
            public static readonly Guid PageCount = new Guid("b1ef7b75-b9cf-4ac2-8087-4ad28d39d94c");
            /// <summary>
            /// Начальный лист
            /// </summary>
            public static readonly Guid FirstPageNumber = new Guid("69d6b917-0d31-4551-b53c-5c3b0fc1a2ca");
            /// <summary>
            /// Количество листов вычисляется вручную
            /// </summary>
            public static readonly Guid IsPageCountManually = new Guid("2df7bf1f-d457-480f-a631-1afa2675fddc");
            /// <summary>
            /// Буква
            /// </summary>
            public static readonly Guid Letter = new Guid("706f638d-710a-43ed-b98c-1e899931321d");
        }

        /// <summary>
        /// Ключи связей
        /// </summary>
        public class RelationKeys
        {
            /// <summary>
            /// Ссылка на технологический объект
            /// </summary>
            public static readonly Guid DocSetToTechnologyLink = new Guid("cc38caed-f747-45ce-9fbf-771566841796");
            /// <summary>
            /// Ссылка на отчет
            /// </summary>
            public static readonly Guid DocSetToReportLink = new Guid("2c6d23a9-45f4-4664-82e4-792638d4f475");
            /// <summary>
            /// Ссылка на файл вычисленного комплекта документов
            /// </summary>
            public static readonly Guid DocSetToFileLink = new Guid("6b18c3fc-7cd1-4ece-a526-cacad8101f09");
            /// <summary>
            /// Ссылка на папку выходного документа
            /// </summary>
            public static readonly Guid DocSetToFolderLink = new Guid("9f22f919-09f8-416c-876c-c52f4fbb36cd");
        }

        /// <summary>
        /// Создает экземпляр объекта "Комплект документов"
        /// </summary>
        /// <param name="reference">Ссылка "Комплект документов"</param>
        public SetOfDocumentsReferenceObject(SetOfDocumentsReference reference)
            : base(reference)
        {
        }

        /// <summary>
        /// Класс объекта
        /// </summary>
        public new SetOfDocumentsType Class
        {
            get { return (SetOfDocumentsType)base.Class; }
        }

        #region Открытые свойства

        /// <summary>
        /// Наименование
        /// </summary>
        public StringParameter Name
        {
            get { return (StringParameter)this[FieldKeys.Name]; }
        }

        /// <summary>
        /// Обозначение
        /// </summary>
        public StringParameter Denotation
        {
            get { return (StringParameter)this[FieldKeys.Denotation]; }
        }
        
        /// <summary>
        /// Буква
        /// </summary>
        public StringParameter Letter
        {
            get { return (StringParameter)this[FieldKeys.Letter]; }
        }
        
        /// <summary>
        /// Количество листов
        /// </summary>
        public Int32Parameter PageCount
        {
            get { return (Int32Parameter)this[FieldKeys.PageCount]; }
        }
        
        /// <summary>
        /// Начальный лист
        /// </summary>
        public Int32Parameter FirstPageNumber
        {
            get { return (Int32Parameter)this[FieldKeys.FirstPageNumber]; }
        }
        
        /// <summary>
        /// Количество листов вычисляется вручную
        /// </summary>
        public BooleanParameter IsPageCountManually
        {
            get { return (BooleanParameter)this[FieldKeys.IsPageCountManually]; }
        }
        #endregion

        /// <summary>
        /// Clamps a negative page count to 1 before saving; zero is kept as is.
        /// </summary>
        protected override bool OnSaving()
        {
            // Кол-во листов не может быть отрицательным.
            if (PageCount < 0)
            {
                PageCount.Value = 1;
            }

            return base.OnSaving();
        }

        /// <summary>
        /// Display text is "Name - Denotation", or just the name when the denotation is empty.
        /// </summary>
        protected override string ToStringBase()
        {
            if (Denotation.IsEmpty)
                return Name;

            return string.Join(" - ", new string[] { Name, Denotation });
        }
    }
}
