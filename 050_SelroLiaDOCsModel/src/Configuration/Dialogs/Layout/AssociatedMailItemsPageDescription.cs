using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
	/// <summary>
    /// Описание свойств страницы сообщений, связанных с объектом
    /// </summary>
	public class AssociatedMailItemsPageDescription : ItemDescription
	{
		/// <summary>
		/// Строковое представление типа.
		/// </summary>
		public const string AssociatedMailItemsPageString = "AssociatedMailItemsPageControlUserSelectObjectsButton";

        /// <summary>
        /// Строковое представление имени свойства <see cref="FilterText"/>.
        /// </summary>
        public const string FilterString = "FilterString";

        /// <summary>
        /// Строковое представление имени свойства <see cref="MailItemsType"/>.
        /// </summary>
        public const string MailItemsTypeString = "MailItemsType";

		/// <summary>
		/// Строковое представление имени свойства <see cref="ShowOnlyPrivateMailItems"/>.
		/// </summary>
		public const string ShowOnlyPrivateMailItemsString = "ShowOnlyPrivateMailItems";

		/// <summary>
		/// Строковое представление имени свойства <see cref="Users"/>.
		/// </summary>
        public const string UsersString = "Users";

        /// <summary>
        /// Строка поиска для фильтра сообщений
        /// </summary>
        public string FilterText { get; set; }

        /// <summary>
        /// Тип отображаемых сообщений
        /// </summary>
		public MailItemsType MailItemsType { get; set; }

        /// <summary>
        /// Если установлено в true, отображать только сообщения, у которых <see cref="MailItem.OnlyUser"/> установлено в true
        /// </summary>
        public bool ShowOnlyPrivateMailItems { get; set; }

		/// <summary>
		/// список пользователей, для фильтра сообщений
		/// </summary>
		public List<int> Users { get; set; }
		
		/// <summary>
		/// Возвращает экземпляр <see cref="XElement"/>, подходящий для текущего объекта описания
		/// </summary>
		/// <returns>Экземпляр <see cref="XElement"/></returns>
		protected override XElement GetXmlElementInstance()
		{
			return new XElement(ControlString, new XAttribute(TypeString, AssociatedMailItemsPageString));
		}

		/// <summary>
		/// Заполняет указанный <paramref name="element"/> данными текущего объекта описания
		/// </summary>
		/// <param name="element">Xml-элемент, в который следует внести данные</param>
		protected override void FillXmlElement(XElement element)
		{
			base.FillXmlElement(element);

			// Each value is written only if it differs from its default (blank text, type All,
			// false, or no users), so defaults give no element.
			AddStringXmlElement(element, FilterText, FilterString, DefaultStringIsNullOrWhiteSpaceValidator);
			AddXmlElement(element, MailItemsType, MailItemsTypeString, type => type == MailItemsType.All);
			AddBooleanXmlElement(element, ShowOnlyPrivateMailItems, ShowOnlyPrivateMailItemsString, false);
            AddStringXmlElement(element, string.Join(";", Users ?? new List<int>()), UsersString, string.IsNullOrEmpty);
        }

		/// <summary>
		/// Состановливает свойства текущего объекта описания из указанного Xml-элемента
		/// </summary>
		/// <param name="element">Xml-элемент описания</param>
		protected internal override void ReadXmlElement(XElement element)
		{
			base.ReadXmlElement(element);

			foreach (var innerElement in element.Elements())
			{
				var value = innerElement.Value;

				switch (innerElement.Name.LocalName)
				{
					case FilterString:
						FilterText = value;
						break;
					case MailItemsTypeString:
						// Enum.Parse throws on an unknown name, so a bad MailItemsType value fails
						// the whole read.
						var type = (MailItemsType)(System.Enum.Parse(typeof(MailItemsType), value));
						MailItemsType = type;
						break;
                    case ShowOnlyPrivateMailItemsString:
                        // A value that is not a valid boolean is skipped, keeping the current
                        // setting.
                        if (bool.TryParse(value, out var showOnlyPrivateMailItems))
                        {
                            ShowOnlyPrivateMailItems = showOnlyPrivateMailItems;
                        }
						break;
					// The user ids are written separated by ';'.
					case UsersString:
						Users = value.Split(';').Select(int.Parse).ToList();
						break;
				}
			}
		}

		/// <summary>
		/// Копирует объекта из текущего набора
		/// </summary>
		/// <param name="description">Копируемый объект</param>
		public override void CopyFrom(Description description)
		{
			base.CopyFrom(description);

			if (!(description is AssociatedMailItemsPageDescription))
			{
				return;
			}

			var itemDescription = (AssociatedMailItemsPageDescription)description;

			MailItemsType = itemDescription.MailItemsType;
            ShowOnlyPrivateMailItems = itemDescription.ShowOnlyPrivateMailItems;
			FilterText = itemDescription.FilterText;

            // An empty source list leaves this object's users unchanged; a non-empty one is
            // copied, not shared.
            if (!itemDescription.Users.IsNullOrEmpty())
            {
                Users = new List<int>(itemDescription.Users);
            }
        }
    }
}
