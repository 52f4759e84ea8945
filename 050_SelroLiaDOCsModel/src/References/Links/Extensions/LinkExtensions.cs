namespace SelroLia.DOCs.Model.References.Links.Extensions
{
    using System;

    using SelroLia.DOCs.Common;
    using SelroLia.DOCs.Common.Extensions;
    using SelroLia.DOCs.Model.Structure;
    using SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Класс содержит методы расширения для связей
    /// </summary>
    public static class LinkExtensions
    {
        /// <summary>
        /// Находит связь <see cref="OneToManyRelation"/> по идентификатору связи у текущего объекта.
        /// </summary>
        /// <param name="desktopObject">Текущий объект.</param>
        /// <param name="linkGuid">Идентификатор связи.</param>
        /// <returns>Возвращает найденную связь или null, если связь не обнаружена.</returns>
        public static OneToManyRelation FindToManyRelation(this DesktopObject desktopObject, Guid linkGuid)
        {
            // The swapped collection is searched first, so when both hold a link with this id the
            // swapped one is returned.
            return desktopObject.Links.SwappedToMany.Find(linkGuid) ?? desktopObject.Links.ToMany.Find(linkGuid);
        }

        /// <summary>
        /// Находит связь <see cref="OneToOneLink"/> по идентификатору связи у текущего объекта.
        /// </summary>
        /// <param name="desktopObject">Текущий объект.</param>
        /// <param name="linkGuid">Идентификатор связи.</param>
        /// <returns>Возвращает найденную связь или null, если связь не обнаружена.</returns>
        public static OneToOneLink FindToOneLink(this DesktopObject desktopObject, Guid linkGuid)
        {
            // The swapped collection is searched first, so when both hold a link with this id the
            // swapped one is returned.
            return desktopObject.Links.SwappedToOne.Find(linkGuid) ?? desktopObject.Links.ToOne.Find(linkGuid);
        }

        /// <summary>
        /// Находит связь <see cref="OneToManyRelation"/> по текущей группе параметров и с учетом направления связи текущего объекта.
        /// </summary>
        /// <param name="desktopObject">Текущий объект.</param>
        /// <param name="linkGroup">Группа параметров.</param>
        /// <returns>Возвращает найденную связь или null, если связь не обнаружена.</returns>
        public static OneToManyRelation FindToManyRelation(this DesktopObject desktopObject, ParameterGroup linkGroup)
        {
            // The swapped collection is used only when the group is swapped and links within the
            // same reference; a swapped group to another reference is looked up in the direct
            // collection.
            return linkGroup.Swapped && linkGroup.LinkToSameReference
                ? desktopObject.Links.SwappedToMany.Find(linkGroup)
                : desktopObject.Links.ToMany.Find(linkGroup);
        }

        /// <summary>
        /// Находит связь <see cref="OneToOneLink"/> по текущей группе параметров и с учетом направления связи текущего объекта.
        /// </summary>
        /// <param name="desktopObject">Текущий объект.</param>
        /// <param name="linkGroup">Группа параметров.</param>
        /// <returns>Возвращает найденную связь или null, если связь не обнаружена.</returns>
        public static OneToOneLink FindToOneLink(this DesktopObject desktopObject, ParameterGroup linkGroup)
        {
            // The swapped collection is used only when the group is swapped and links within the
            // same reference; a swapped group to another reference is looked up in the direct
            // collection.
            return linkGroup.Swapped && linkGroup.LinkToSameReference
                ? desktopObject.Links.SwappedToOne.Find(linkGroup)
                : desktopObject.Links.ToOne.Find(linkGroup);
        }

        /// <summary>
        /// Получить иконку для типа связи.
        /// </summary>
        /// <param name="linkVisibility">Тип видимости связи.</param>
        /// <param name="linkedType">Тип связи.</param>
        /// <param name="throwOnError">Генерация исключения в случае ошибки.</param>
        /// <returns>Иконка для типа связи.</returns>
        public static IconImage GetLinkTypeIcon(LinkVisibility linkVisibility, LinkType linkedType, bool throwOnError = true)
        {
            // Anywhere selects the double-link icon set, Invisible the unknown set, and every other
            // visibility value falls through to the single-link set.
            if (linkVisibility == LinkVisibility.Anywhere)
            {
                switch (linkedType)
                {
                    case LinkType.Undefined:
                        // With throwOnError false, Undefined and unlisted link types both yield
                        // null instead of an exception, so callers must handle a null icon.
                        if (throwOnError)
                        {
                            throw new System.InvalidOperationException();
                        }
                        else
                        {
                            return null;
                        }
                    case LinkType.OneToOne:
                        return IconImage.Get("DoubleLink_1_1_small");
                    case LinkType.OneToMany:
                        return IconImage.Get("DoubleLink_1_N_small");
                    case LinkType.ManyToOne:
                        return IconImage.Get("DoubleLink_N_1_small");
                    case LinkType.ManyToMany:
                    // ManyToMany and AnyReference share one icon in every set.
                    case LinkType.AnyReference:
                        return IconImage.Get("DoubleLink_N_N_small");
                    case LinkType.SearchQuery:
                        return IconImage.Get("DoubleLink_SearchQuery_small");
                    default:
                        if (throwOnError)
                        {
                            // The message carries the text form of the unsupported enum value.
                            throw new NotSupportedException(linkedType.EnumToString());
                        }
                        else
                        {
                            return null;
                        }
                }
            }
            else if (linkVisibility == LinkVisibility.Invisible)
            {
                switch (linkedType)
                {
                    case LinkType.Undefined:
                        if (throwOnError)
                        {
                            throw new System.InvalidOperationException();
                        }
                        else
                        {
                            return null;
                        }
                    case LinkType.OneToOne:
                        return IconImage.Get("Link_1_1_Unknown");
                    case LinkType.OneToMany:
                        return IconImage.Get("Link_1_N_Unknown");
                    case LinkType.ManyToOne:
                        return IconImage.Get("Link_N_1_Unknown");
                    case LinkType.ManyToMany:
                    case LinkType.AnyReference:
                        return IconImage.Get("Link_N_N_Unknown");
                    case LinkType.SearchQuery:
                        // Unlike the other Unknown icons, this name ends in _small.
                        return IconImage.Get("Link_SearchQuery_Unknown_small");
                    default:
                        if (throwOnError)
                        {
                            throw new NotSupportedException(linkedType.EnumToString());
                        }
                        else
                        {
                            return null;
                        }
                }
            }
            else
            {
                switch (linkedType)
                {
                    case LinkType.Undefined:
                        if (throwOnError)
                        {
                            throw new System.InvalidOperationException();
                        }
                        else
                        {
                            return null;
                        }
                    case LinkType.OneToOne:
                        return IconImage.Get("OneLink_1_1_small");
                    case LinkType.OneToMany:
                        return IconImage.Get("OneLink_1_N_small");
                    case LinkType.ManyToOne:
                        return IconImage.Get("OneLink_N_1_small");
                    case LinkType.ManyToMany:
                    case LinkType.AnyReference:
                        return IconImage.Get("OneLink_N_N_small");
                    case LinkType.SearchQuery:
                        return IconImage.Get("OneLink_SearchQuery_small");
                    default:
                        if (throwOnError)
                        {
                            throw new NotSupportedException(linkedType.EnumToString());
                        }
                        else
                        {
                            return null;
                        }
                }
            }
        }

        /// <summary>
        /// Получить иконку поискового запроса для типа связи.
        /// </summary>
        /// <param name="linkedType">Тип связи.</param>
        /// <returns>Иконка для типа связи.</returns>
        public static IconImage GetSystemLinkTypeIcon(LinkType linkedType)
        {
            // This method has no throwOnError switch: Undefined and unlisted types always throw.
            switch (linkedType)
            {
                case LinkType.Undefined:
                    throw new System.InvalidOperationException();
                case LinkType.OneToOne:
                    return IconImage.Get("DoubleLink_1_1_fix_small");
                case LinkType.OneToMany:
                    return IconImage.Get("DoubleLink_1_N_fix_small");
                case LinkType.ManyToOne:
                    return IconImage.Get("DoubleLink_N_1_fix_small");
                case LinkType.ManyToMany:
                case LinkType.AnyReference:
                    return IconImage.Get("DoubleLink_N_N_fix_small");
                case LinkType.SearchQuery:
                    // SearchQuery reuses the non-fixed double-link icon, so it looks the same here
                    // as in GetLinkTypeIcon with Anywhere visibility.
                    return IconImage.Get("DoubleLink_SearchQuery_small");
                default:
                    throw new NotSupportedException(linkedType.EnumToString());
            }
        }

        /// <summary>
        /// Возвращает иконку для разорванной связи по указанному типу.
        /// </summary>
        /// <param name="linkedType">Тип связи.</param>
        /// <returns>Иконка для типа связи.</returns>
        public static IconImage GetCorruptedLinkTypeIcon(LinkType linkedType)
        {
            // Undefined and unlisted types always throw; there is no null fallback.
            switch (linkedType)
            {
                case LinkType.Undefined:
                    throw new System.InvalidOperationException();
                case LinkType.OneToOne:
                    return IconImage.Get("Link_1_1_Corrupted_small");
                case LinkType.OneToMany:
                    return IconImage.Get("Link_1_N_Corrupted_small");
                case LinkType.ManyToOne:
                    return IconImage.Get("Link_N_1_Corrupted_small");
                case LinkType.ManyToMany:
                case LinkType.AnyReference:
                    return IconImage.Get("Link_N_N_Corrupted_small");
                case LinkType.SearchQuery:
                    return IconImage.Get("Link_SearchQuery_Corrupted_small");
                default:
                    throw new NotSupportedException(linkedType.EnumToString());
            }
        }

        /// <summary>
        /// Возвращает описание типа связи.
        /// </summary>
        /// <param name="type">Тип связи.</param>
        /// <returns>Описание типа связи.</returns>
        public static string GetLinkTypeDescription(LinkType type)
        {
            string description;
            // Undefined and any unlisted value throw here, unlike GetLinkTypeIcon, which can
            // return null.
            switch (type)
            {
                case LinkType.OneToOne:
                    description = Texts.OneToOneLinkType;
                    break;
                case LinkType.ManyToOne:
                    description = Texts.ManyToOneLinkType;
                    break;
                case LinkType.OneToMany:
                    description = Texts.OneToManyLinkType;
                    break;
                case LinkType.ManyToMany:
                    description = Texts.ManyToManyLinkType;
                    break;
                case LinkType.AnyReference:
                    description = Texts.AnyReferenceLinkType;
                    break;
                case LinkType.SearchQuery:
                    description = Texts.SearchQueryLinkType;
                    break;
                default:
                    throw new NotSupportedException();
            }

            // The type description is lowercased with the current culture and put in parentheses
            // after the general link text.
            return Texts.Link + " (" + description.ToLower() + ")";
        }
    }
}
