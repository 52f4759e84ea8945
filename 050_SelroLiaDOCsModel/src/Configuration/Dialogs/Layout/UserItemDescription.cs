using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание кастомного элемента управления.
    /// </summary>
    public class UserItemDescription : ItemDescription
    {
        /// <summary>
        /// Тэг кастомного элемента управления в xml-описании размещения элементов управления.
        /// </summary>
        public const string UserItemString = "UserItem";

        /// <summary>
        /// Тэг имени сборки с кастомным кодом в xml-описании размещения элементов управления.
        /// </summary>
        public const string AssemblyNameString = "AssemblyName";

        /// <summary>
        /// Тэг идентификатора файлового объекта в xml-описании размещения элементов управления.
        /// </summary>
        public const string FileObjectGuidString = "FileObjectGuid";

        /// <summary>
        /// Тэг имени класса кастомного элемента управления в xml-описании размещения элементов управления.
        /// </summary>
        public const string ClassNameString = "ClassName";

        /// <summary>
        /// Тэг имени ViewModel класса в xml-описании размещения элементов управления.
        /// </summary>
        public const string ViewModelClassNameString = "ViewModelClassName";

        /// <summary>
        /// Получает новый общий XElement-элемент.
        /// </summary>
        /// <returns>XElement-элемент.</returns>
        protected sealed override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, UserItemString));
        }

        /// <summary>
        /// Имя сборки с кастомным кодом.
        /// </summary>
        public string AssemblyName { get; set; }

        /// <summary>
        /// Идентификатор FileObject Guid-а.
        /// </summary>
        public Guid FileObjectGuid { get; set; }

        /// <summary>
        /// Имя класса кастомного элемента управления.
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// Имя класса ViewModel для кастомного элемента управления.
        /// </summary>
        public string ViewModelClassName { get; set; }

        /// <summary>
        /// Заполняет общие параметры.
        /// </summary>
        /// <param name="element">XElement-элемент.</param>
        protected sealed override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // All four values are always written, even empty ones. A null string gives an empty
            // element, which reads back as an empty string. Guid.Empty is written as all zeros.
            element.Add(new XElement(AssemblyNameString, AssemblyName));
            element.Add(new XElement(ClassNameString, ClassName));
            element.Add(new XElement(FileObjectGuidString, FileObjectGuid.ToString()));
            element.Add(new XElement(ViewModelClassNameString, ViewModelClassName));
        }

        /// <summary>
        /// Читает описание.
        /// </summary>
        /// <param name="element">XML-элемент.</param>
        protected internal override void ReadXmlElement(XElement element)
        {
            // A null element leaves the description unchanged before the base reader is called.
            if (element == null)
                return;

            base.ReadXmlElement(element);

            foreach (var subElement in element.Elements())
            {
                switch (subElement.Name.LocalName)
                {
                    case AssemblyNameString:
                    {
                        AssemblyName = subElement.Value;
                        break;
                    }
                    case ClassNameString:
                    {
                        ClassName = subElement.Value;
                        break;
                    }

                    case ViewModelClassNameString:
                        {
                            ViewModelClassName = subElement.Value;
                            break;
                        }
                    // If the GUID text fails to parse, FileObjectGuid is left unchanged and is not
                    // reset to Guid.Empty.
                    case FileObjectGuidString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value)) 
                            FileObjectGuid = value;
                        break;
                    }
                }
            }
        }

        ///<inheritdoc/>
        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            // If the source is not a UserItemDescription, only the base settings are copied.
            if (!(description is UserItemDescription userItemDescription))
                return;

            AssemblyName = userItemDescription.AssemblyName;
            FileObjectGuid = userItemDescription.FileObjectGuid;
            ClassName = userItemDescription.ClassName;
            ViewModelClassName = userItemDescription.ViewModelClassName;
        }
    }
}
