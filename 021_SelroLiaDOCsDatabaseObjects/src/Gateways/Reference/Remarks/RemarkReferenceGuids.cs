using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.Remarks
{
    /// <summary>
    /// Содержит guid справочников и полей для примечаний.
    /// </summary>
    internal static class RemarkReferenceGuids
    {
        /// <summary>
        /// Guid справочника "Примечания".
        /// </summary>
        public static readonly Guid RemarkReference = new Guid("a34c879d-2855-480e-8fd2-24e96f5db1c6");

        /// <summary>
        /// Guid справочника "Связи для примечаний".
        /// </summary>
        public static readonly Guid DependencyReference = new Guid("d615a9f7-f90c-425c-b92b-4bd9780db3d1");

        /// <summary>
        /// Guid справочника "Связь с примечанием".
        /// </summary>
        public static readonly Guid LinkToRemark = new Guid("903b2122-1ccf-4e6b-b65c-cfb01d68c6dd");

        /// <summary>
        /// Guid поля "Объект справочника" в справочнике "Связи для примечаний".
        /// </summary>
        public static readonly Guid ReferenceObjectField = new Guid("6dc924d7-e13b-49b4-a172-f0e296244a3a");
    }
}
