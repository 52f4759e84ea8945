/*
 * Settings for an edit control that opens a dialog identified by an assembly name and a class
 * name. Validate requires both names, checks the assembly name first and then runs the base
 * checks.
 */
using System;
using System.ComponentModel;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    /// <summary> Управляющий элемент типа Редактируемый текст </summary>
    public class SelroliaRepositorySelectFromDialogEditData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public SelroliaRepositorySelectFromDialogEditData()
        {
            // Empty strings rather than null, but Validate treats both alike, so a new instance
            // fails validation until both names are filled in.
            AsseblyName = string.Empty;
            DialogClassName = string.Empty;
            AllowEditControlValue = true;
        }
        /// <summary>
        /// Имя сборки
        /// </summary>
        [DefaultValue("")]
        public string AsseblyName { get; set; }

        /// <summary>
        /// Полное имя класса
        /// </summary>
        [DefaultValue("")]
        public string DialogClassName { get; set; }

        /// <summary>
        ///  Возможность вводить данные в контроле
        /// </summary>
        [DefaultValue(true)]
        public bool AllowEditControlValue { get; set; }

        /// <inheritdoc />
        public override bool Validate(bool throwOnError = true)
        {
            // An empty or null assembly name fails before the class name is checked. With
            // throwOnError false it returns false, otherwise it throws InvalidOperationException.
            if (string.IsNullOrEmpty(AsseblyName))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Resources.Strings.Messages.NotSetAssemblyPathWarning);
            }

            if (string.IsNullOrEmpty(DialogClassName))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Resources.Strings.Messages.NotSetAssemblyClassNameWarning);
            }

            // Reached only when both names are non-empty, so the base checks never run for an
            // incomplete dialog reference.
            return base.Validate(throwOnError);
        }
    }
}
