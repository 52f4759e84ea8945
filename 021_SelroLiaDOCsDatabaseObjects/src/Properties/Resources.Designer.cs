namespace SelroLia.DOCs.DatabaseObjects.Properties
{
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически с помощью класса StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SelroLia.DOCs.DatabaseObjects.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Перезаписывает свойство CurrentCulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Исходный справочник.
        /// </summary>
        internal static string ImportCatalogFolderName
        {
            get
            {
                return ResourceManager.GetString("ImportCatalogFolderName", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Произошла исключительная ситуация при попытке импорта объекта &quot;{0}&quot;
        ///- возможно, неправильно выбран объект, или перерван процесс импорта данных. Дальнейшая работа с системой невозможна..
        /// </summary>
        internal static string ImportObjectError
        {
            get
            {
                return ResourceManager.GetString("ImportObjectError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Была попытка обратиться к объекту {0} в связанном типе &quot;{1}&quot;, по индексу {2}, но этот объект не был найден в системе.
        /// </summary>
        internal static string NomenclatureLinkedObjectNotFound
        {
            get
            {
                return ResourceManager.GetString("NomenclatureLinkedObjectNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Была попытка обратиться к типу связанному с классом &quot;{0}&quot;, но система не смогла найти тип на который был задан ссылка в параметре {1} по свойству {2}..
        /// </summary>
        internal static string NomenclatureTypeLinkedReferenceNotFound
        {
            get
            {
                return ResourceManager.GetString("NomenclatureTypeLinkedReferenceNotFound", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Не удалось зарегистрировать внешние группы..
        /// </summary>
        internal static string RegisterExternalGroupsError
        {
            get
            {
                return ResourceManager.GetString("RegisterExternalGroupsError", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Восстановлено из корзины.
        /// </summary>
        internal static string RestoreRecycleBinComment
        {
            get
            {
                return ResourceManager.GetString("RestoreRecycleBinComment", resourceCulture);
            }
        }
    }
}
