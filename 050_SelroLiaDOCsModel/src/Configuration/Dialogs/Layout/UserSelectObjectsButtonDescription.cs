using System;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание кнопки выбора объектов.
    /// </summary>
    public class UserSelectObjectsButtonDescription : ItemDescription
    {
        /// <summary>
        /// Тэг кнопки выбора объектов в xml-описании размещения элементов управления.
        /// </summary>
        public const string UserSelectObjectsButtonString = "UserSelectObjectsButton";

        /// <summary>
        /// Тэг способа выбора объектов в xml-описании размещения элементов управления.
        /// </summary>
        public const string SelectTypeString = "SelectType";

        /// <summary>
        /// Тэг ссылки которая связывает искомые объекты с текущим в xml-описании размещения элементов управления.
        /// </summary>
        public const string ReferenceGuidString = "ReferenceGuid";

        /// <summary>
        /// Тэг возможности выбора нескольких объектов в xml-описании размещения элементов управления.
        /// </summary>
        public const string IsMultipleSelectString = "IsMultipleSelect";

        /// <summary>
        /// Тэг фильтра для запрашиваемых объектов в xml-описании размещения элементов управления.
        /// </summary>
        public const string ReferenceFilterXmlString = "ReferenceFilterXML";

        /// <summary>
        /// Тэг поиска выбираемых объектов в DOCs Online в xml-описании размещения элементов управления.
        /// </summary>
        public const string KnowledgeBaseObjectGuidString = "KnowledgeBaseObjectGuid";

        /// <summary>
        /// Тэг GUID макроса каталога объектов в xml-описании размещения элементов управления.
        /// </summary>
        public const string ClassObjectGuidString = "ClassObjectGuid";

        /// <summary>
        /// Тэг GUID корневого объекта в xml-описании размещения элементов управления.
        /// </summary>
        public const string RootObjectGuidString = "RootObjectGuid";

        /// <summary>
        /// Тэг GUID прототипа в xml-описании размещения элементов управления.
        /// </summary>
        public const string PrototypeGuidString = "PrototypeGuid";

        /// <summary>
        /// Тэг источника выбираемых объектов ( SelroLia.Model.UserSelectObjectsButton.SourceObjectsTypeEnum )  в xml-описании размещения элементов управления.
        /// </summary>
        public const string SourceObjectsTypeString = "SourceObjectsType";

        /// <summary>
        /// Тэг GUID макроса содержащего метод получения объектов ( SelroLia.Model.UserSelectObjectsButton.SelectObjectsAction.Macros ) в xml-описании размещения элементов управления.
        /// </summary>
        public const string MacrosObjectGuidString = "MacrosObjectGuid";

        /// <summary>
        /// Тэг метода для получения объектов в xml-описании размещения элементов управления.
        /// </summary>
        public const string MacroMethodString = "MacroMethod";

        /// <summary>
        /// Тэг действия с объектом после его получения в xml-описании размещения элементов управления.
        /// </summary>
        public const string ActionResultTypeString = "ActionResultType";

        /// <summary>
        /// Тэг GUID макроса содержащего метод получения объектов в xml-описании размещения элементов управления.
        /// </summary>
        public const string ResultMacrosObjectGuidString = "ResultMacrosObjectGuid";

        /// <summary>
        /// Тэг метода для получения объектов в xml-описании размещения элементов управления.
        /// </summary>
        public const string ResultMacroMethodString = "ResultMacroMethod";

        /// <summary>
        /// Тэг связи выбираемого и текущего объектов в xml-описании размещения элементов управления.
        /// </summary>
        public const string ResultLinkGuidString = "ResultLinkGuid";

        /// <summary>
        /// Тэг скрытия таблицы результата в xml-описании размещения элементов управления.
        /// </summary>
        public const string KnowledgeHideResultViewString = "KnowledgeHideResultView";

        /// <summary>
        /// Тэг текст подсказки в xml-описании размещения элементов управления.
        /// </summary>
        public const string ButtonHintString = "ButtonHint";

        /// <summary>
        /// Тэг изображение кнопки в xml-описании размещения элементов управления.
        /// </summary>
        public const string ButtonImageString = "ButtonImage";

        /// <summary>
        /// Тэг расположение изображения кнопки в xml-описании размещения элементов управления.
        /// </summary>
        public const string ImageLocationString = "ImageLocation";

        /// <summary>
        /// Тэг Отображение текста на кнопки в xml-описании размещения элементов управления.
        /// </summary>
        public const string ButtonTextVisibleString = "ButtonTextVisible";

        /// <summary>
        /// Тэг GUID RSDN просмотра выбираемых объектов в xml-описании размещения элементов управления.
        /// </summary>
        public const string ReferenceViewGuidString = "ReferenceViewGuid";

        /// <summary>
        /// GUID RSDN просмотра выбираемых объектов.
        /// </summary>
        public Guid ReferenceViewGuid { get; set; }

        /// <summary>
        /// Способ выбора объектов.
        /// </summary>
        public int SelectType { get; set; }

        /// <summary>
        /// Ссылка которая связывает искомые объекты с текущим.
        /// </summary>
        public Guid ReferenceGuid { get; set; }

        /// <summary>
        /// Возможность выбора нескольких объектов.
        /// </summary>
        public bool IsMultipleSelect { get; set; }

        /// <summary>
        /// Фильтр для запрашиваемых объектов.
        /// </summary>
        public string ReferenceFilterXml { get; set; }

        /// <summary>
        /// Поиск выбираемых объектов в DOCs Online.
        /// </summary>
        public Guid KnowledgeBaseObjectGuid { get; set; }

        /// <summary>
        /// GUID макроса содержащего метод получения объектов каталога объектов.
        /// </summary>
        public Guid ClassObjectGuid { get; set; }

        /// <summary>
        /// Задает идентификатор объекта, являющегося корнем для поиска.
        /// </summary>
        public Guid RootObjectGuid { get; set; }

        /// <summary>
        /// Задает идентификатор объекта, выступающего образцом при поиске.
        /// </summary>
        public Guid PrototypeGuid { get; set; }

        /// <summary>
        /// Источник выбираемых объектов ( SelroLia.Model.UserSelectObjectsButton.SourceObjectsTypeEnum ).
        /// </summary>
        public int SourceObjectsType { get; set; }

        /// <summary>
        /// GUID макроса содержащего метод получения объектов.
        /// </summary>
        public Guid MacrosObjectGuid { get; set; }

        /// <summary>
        /// Метод для получения объектов.
        /// </summary>
        public string MacroMethod { get; set; }

        /// <summary>
        /// Действия с объектом после его получения.
        /// </summary>
        public int ActionResultType { get; set; }

        /// <summary>
        /// GUID макроса содержащего метод получения объектов.
        /// </summary>
        public Guid ResultMacrosObjectGuid { get; set; }

        /// <summary>
        /// Метод для получения объектов.
        /// </summary>
        public string ResultMacroMethod { get; set; }

        /// <summary>
        /// Связь выбираемого и текущего объектов.
        /// </summary>
        public Guid ResultLinkGuid { get; set; }

        /// <summary>
        /// Скрытия таблицы результата.
        /// </summary>
        public bool KnowledgeHideResultView { get; set; }

        /// <summary>
        /// Текст подсказки.
        /// </summary>
        public string ButtonHint { get; set; }

        /// <summary>
        /// Изображение кнопки.
        /// </summary>
        public System.Drawing.Image ButtonImage { get; set; }

        /// <summary>
        /// Расположение изображения кнопки.
        /// </summary>
        public int ImageLocation { get; set; }

        /// <summary>
        /// Отображение текста на кнопки.
        /// </summary>
        public bool ButtonTextVisible { get; set; }

        /// <summary>
        /// Получает новый общий XElement-элемент.
        /// </summary>
        /// <returns>XElement-элемент.</returns>
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, UserSelectObjectsButtonString));
        }

        /// <summary>
        /// Заполняет общие параметры.
        /// </summary>
        /// <param name="element">XElement-элемент.</param>
        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // The image is converted only on Windows. On other platforms no ButtonImage element is
            // written, so any image set in memory is lost on save.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                string imageString = ButtonImage.ConvertToString64();
            
                if (!String.IsNullOrEmpty(imageString))
                    element.Add(new XElement(ButtonImageString, imageString));
            }

            // Every setting below is written only when it is non-zero, non-empty, not Guid.Empty
            // or true. A missing element leaves the property at its current value when read.
            if (ImageLocation != 0)
                element.Add(new XElement(ImageLocationString, ImageLocation));
            if (SelectType != 0)
                element.Add(new XElement(SelectTypeString, SelectType));
            if (ActionResultType != 0)
                element.Add(new XElement(ActionResultTypeString, ActionResultType));
            if (SourceObjectsType != 0)
                element.Add(new XElement(SourceObjectsTypeString, SourceObjectsType));
            if (!String.IsNullOrEmpty(ReferenceFilterXml))
                element.Add(new XElement(ReferenceFilterXmlString, ReferenceFilterXml));
            if (!String.IsNullOrEmpty(MacroMethod))
                element.Add(new XElement(MacroMethodString, MacroMethod));
            if (!String.IsNullOrEmpty(ResultMacroMethod))
                element.Add(new XElement(ResultMacroMethodString, ResultMacroMethod));
            if (!String.IsNullOrEmpty(ButtonHint))
                element.Add(new XElement(ButtonHintString, ButtonHint));
            // GUID values are written in the default "D" format, which Guid.TryParse accepts when
            // reading.
            if (ReferenceGuid != Guid.Empty)
                element.Add(new XElement(ReferenceGuidString, ReferenceGuid));
            if (KnowledgeBaseObjectGuid != Guid.Empty)
                element.Add(new XElement(KnowledgeBaseObjectGuidString, KnowledgeBaseObjectGuid));
            if (ClassObjectGuid != Guid.Empty)
                element.Add(new XElement(ClassObjectGuidString, ClassObjectGuid));
            if (RootObjectGuid != Guid.Empty)
                element.Add(new XElement(RootObjectGuidString, RootObjectGuid));
            if (PrototypeGuid != Guid.Empty)
                element.Add(new XElement(PrototypeGuidString, PrototypeGuid));
            if (MacrosObjectGuid != Guid.Empty)
                element.Add(new XElement(MacrosObjectGuidString, MacrosObjectGuid));
            if (ResultMacrosObjectGuid != Guid.Empty)
                element.Add(new XElement(ResultMacrosObjectGuidString, ResultMacrosObjectGuid));
            if (ResultLinkGuid != Guid.Empty)
                element.Add(new XElement(ResultLinkGuidString, ResultLinkGuid));
            // Boolean settings are written only when true, so false values cannot be told apart
            // from values that were never saved.
            if (IsMultipleSelect)
                element.Add(new XElement(IsMultipleSelectString, IsMultipleSelect));
            if (KnowledgeHideResultView)
                element.Add(new XElement(KnowledgeHideResultViewString, KnowledgeHideResultView));
            if (ButtonTextVisible)
                element.Add(new XElement(ButtonTextVisibleString, ButtonTextVisible));
            if (ReferenceViewGuid != Guid.Empty)
                element.Add(new XElement(ReferenceViewGuidString, ReferenceViewGuid));
        }

        /// <summary>
        /// Читает описание.
        /// </summary>
        /// <param name="element">XML-элемент.</param>
        protected internal override void ReadXmlElement(XElement element)
        {
            if (element == null)
                return;

            base.ReadXmlElement(element);

            // Child elements can appear in any order. Names that are not recognised are ignored.
            foreach (var subElement in element.Elements())
            {
                switch (subElement.Name.LocalName)
                {
                    case ButtonTextVisibleString:
                    {
                        bool value;
                        if (bool.TryParse(subElement.Value, out value))
                            ButtonTextVisible = value;
                        break;
                    }
                    case ButtonImageString:
                    {
                        // On platforms other than Windows, the saved image is skipped and
                        // ButtonImage keeps its current value. The continue moves straight to the
                        // next child element.
                        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                            continue;

                        // The stored text is passed straight to the conversion, with no check of
                        // its own here.
                        ButtonImage = subElement.Value.ConvertFromString64();
                        break;
                    }
                    case ImageLocationString:
                    {
                        int value;
                        if (int.TryParse(subElement.Value, out value))
                            ImageLocation = value;
                        break;
                    }
                    // The integer settings are stored as plain numbers. Text that does not parse
                    // leaves the current value unchanged.
                    case SelectTypeString:
                    {
                        int value;
                        if (int.TryParse(subElement.Value, out value))
                            SelectType = value;
                        break;
                    }
                    case SourceObjectsTypeString:
                    {
                        int value;
                        if (int.TryParse(subElement.Value, out value))
                            SourceObjectsType = value;
                        break;
                    }
                    case ActionResultTypeString:
                    {
                        int value;
                        if (int.TryParse(subElement.Value, out value))
                            ActionResultType = value;
                        break;
                    }
                    case ReferenceGuidString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value))
                            ReferenceGuid = value;
                        break;
                    }
                    case KnowledgeBaseObjectGuidString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value))
                            KnowledgeBaseObjectGuid = value;
                        break;
                    }
                    case ClassObjectGuidString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value))
                            ClassObjectGuid = value;
                        break;
                    }
                    case RootObjectGuidString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value))
                            RootObjectGuid = value;
                        break;
                    }
                    case PrototypeGuidString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value))
                            PrototypeGuid = value;
                        break;
                    }
                    case MacrosObjectGuidString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value))
                            MacrosObjectGuid = value;
                        break;
                    }
                    case ResultMacrosObjectGuidString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value))
                            ResultMacrosObjectGuid = value;
                        break;
                    }
                    case ResultLinkGuidString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value))
                            ResultLinkGuid = value;
                        break;
                    }
                    case ReferenceViewGuidString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value))
                            ReferenceViewGuid = value;
                        break;
                    }
                    case IsMultipleSelectString:
                    {
                        bool value;
                        if (bool.TryParse(subElement.Value, out value))
                            IsMultipleSelect = value;
                        break;
                    }
                    case KnowledgeHideResultViewString:
                    {
                        bool value;
                        if (bool.TryParse(subElement.Value, out value))
                            KnowledgeHideResultView = value;
                        break;
                    }
                    case ReferenceFilterXmlString:
                    {
                        ReferenceFilterXml = subElement.Value;
                        break;
                    }
                    case MacroMethodString:
                    {
                        MacroMethod = subElement.Value;
                        break;
                    }
                    case ResultMacroMethodString:
                    {
                        ResultMacroMethod = subElement.Value;
                        break;
                    }
                    case ButtonHintString:
                    {
                        ButtonHint = subElement.Value;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Копирует настройки из другого описания.
        /// </summary>
        /// <param name="description">Описание элемента управления, из которого следует скопировать настройки.</param>
        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            // If the source is not a selection button, only the base settings are copied.
            UserSelectObjectsButtonDescription userSelectObjectsButtonDescription = description as UserSelectObjectsButtonDescription;
            if (userSelectObjectsButtonDescription == null)
                return;

            SelectType = userSelectObjectsButtonDescription.SelectType;
            ReferenceGuid = userSelectObjectsButtonDescription.ReferenceGuid;
            IsMultipleSelect = userSelectObjectsButtonDescription.IsMultipleSelect;
            ReferenceFilterXml = userSelectObjectsButtonDescription.ReferenceFilterXml;
            KnowledgeBaseObjectGuid = userSelectObjectsButtonDescription.KnowledgeBaseObjectGuid;
            ClassObjectGuid = userSelectObjectsButtonDescription.ClassObjectGuid;
            RootObjectGuid = userSelectObjectsButtonDescription.RootObjectGuid;
            PrototypeGuid = userSelectObjectsButtonDescription.PrototypeGuid;
            SourceObjectsType = userSelectObjectsButtonDescription.SourceObjectsType;
            MacrosObjectGuid = userSelectObjectsButtonDescription.MacrosObjectGuid;
            MacroMethod = userSelectObjectsButtonDescription.MacroMethod;
            ActionResultType = userSelectObjectsButtonDescription.ActionResultType;
            ResultMacrosObjectGuid = userSelectObjectsButtonDescription.ResultMacrosObjectGuid;
            ResultMacroMethod = userSelectObjectsButtonDescription.ResultMacroMethod;
            ResultLinkGuid = userSelectObjectsButtonDescription.ResultLinkGuid;
            KnowledgeHideResultView = userSelectObjectsButtonDescription.KnowledgeHideResultView;
            ButtonHint = userSelectObjectsButtonDescription.ButtonHint;
            // This copies the reference, so both descriptions then point to the same Image
            // instance.
            ButtonImage = userSelectObjectsButtonDescription.ButtonImage;
            ImageLocation = userSelectObjectsButtonDescription.ImageLocation;
            ButtonTextVisible = userSelectObjectsButtonDescription.ButtonTextVisible;
            ReferenceViewGuid = userSelectObjectsButtonDescription.ReferenceViewGuid;
        }
    }
}
