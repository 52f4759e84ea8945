using System;
using System.Linq;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.References.Users
{
    #region Производственная единица.
    /// <summary>
    /// Производственная единица (пользователь, являющийся машиной, станком или прессом, а также рабочее место).
    /// </summary>
    public class ProductionUnit : UserReferenceObject
    {
        #region Конструкторы.
        /// <summary>
        /// Конструктор производственной единицы.
        /// </summary>
        /// <param name="reference">Ссылка, для которой создается производственная единица.</param>
        internal ProductionUnit(UserReference reference) : base(reference)
        {
        }
        #endregion

        #region Методы, предназначенные для переопределения.

        /// <summary>
        /// Проверяет возможность внесения изменений в связи данного объекта.
        /// </summary>
        /// <remarks>
        /// Если все указанные изменения не могут быть произведены, конкретный объект может отменить
        /// некоторые из изменений и разрешить другие.
        /// Этот метод вызывается автоматически при связывании внутренних объектов с текущим объектом.
        /// </remarks>
        /// <param name="link">Связь данного объекта, в которую вносятся изменения.</param>
        /// <param name="addObject">Объект, для которого в связь будет добавлена ссылка на данный объект
        /// (<see langword="null" /> для отмены добавления ссылки).</param>
        /// <param name="removeObject">Объект, для которого из связи будет удалена ссылка на данный объект
        /// (<see langword="null" /> для отмены удаления ссылки).
        /// </param>
        /// <returns>
        /// <see langword="true" />, если данные изменения могут быть внесены;
        /// <see langword="false" />, если данные изменения не могут быть внесены в объекут.
        /// </returns>
        public override bool CanChangeLink(LinkInfo link, ReferenceObject addObject, ReferenceObject removeObject)
        {
            if (link == EquipmentLink && Class.IsWorkplace && LinkedEquipmentReference.Objects.Any() && addObject != null)
            {
                return false;
            }

            return base.CanChangeLink(link, addObject, removeObject);
        }

        #endregion

        #region Параметры.

        /// <summary>
        /// Параметр "Номер (вход в систему)".
        /// </summary>
        public StringParameter Number
        {
            get { return (StringParameter)ParameterValues[Fields.Number]; }
        }

        /// <summary>
        /// Параметр "Код (таб. номер)".
        /// </summary>
        public StringParameter Code
        {
            get { return (StringParameter)ParameterValues[Fields.Code]; }
        }
       
        /// <summary>
        /// Параметр "Короткое имя".
        /// </summary>
        public StringParameter ShortName
        {
            get { return (StringParameter)ParameterValues[Fields.ShortName]; }
        }

        /// <summary>
        /// Параметр "Функциональное назначение".
        /// </summary>
        public Int32Parameter FunctionType
        {
            get { return (Int32Parameter)ParameterValues[Fields.FunctionType]; }
        }

        /// <summary>
        /// Параметр "Участок крепления".
        /// </summary>
        public Int32Parameter AreaFixingType
        {
            get { return (Int32Parameter)ParameterValues[Fields.AreaFixingType]; }
        }

        /// <summary>
        /// Параметр "Назначение".
        /// </summary>
        public Int32Parameter PurposeType
        {
            get { return (Int32Parameter)ParameterValues[Fields.PurposeType]; }
        }

        #endregion

        #region Связи.

        public OneToManyLink EquipmentLink
        {
            get
            {
                if (Links.ToMany.LinkGroups.Contains(RelationKeys.Equipment))
                {
                    return Links.ToMany[RelationKeys.Equipment] as OneToManyLink;
                }

                return null;
            }
        }

        public Reference LinkedEquipmentReference
        {
            get
            {
                if (EquipmentLink != null)
                {
                    return EquipmentLink.LinkReference;
                }

                return null;
            }
        }

        #endregion

        #region Список идентификаторов параметров и связей.
        /// <summary>
        /// Список идентификаторов параметров и связей.
        /// </summary>
        internal static class Fields
        {
            public static readonly Guid Number = new Guid("1FF481A8-2D7F-4F41-A441-76E83728E420");
            public static readonly Guid Code = new Guid("6D58DF61-2A43-45B2-B8F6-34F3507107FD");
            public static readonly Guid ShortName = new Guid("D834E736-141A-42FA-B2D8-C14F58505686");
            public static readonly Guid FunctionType = new Guid("10952BCE-36BB-40AA-9C91-1AFF02060776");
            public static readonly Guid AreaFixingType = new Guid("8B360FE9-41D3-4F55-B5B2-7C7FFDCC5E1B");
            public static readonly Guid PurposeType = new Guid("12AF3606-F21B-4269-8476-C9F279FF0496");
        }
        #endregion
    }
    #endregion
}
