/*
 * Holds settings for a combo box editor whose items come from another parameter's value list.
 * ParameterPath names that parameter, and Validate resolves the path against the server connection
 * to confirm it ends at a parameter with a value list.
 */
namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System;
    using System.ComponentModel;

    using SelroLia.DOCs.Model.Search.Path;
    using SelroLia.DOCs.Model.Structure;
    using SelroLia.DOCs.Resources.Strings;

    /// <summary>
    /// Представляет данные инициализирующие редактор на основе списка значений
    /// </summary>
    public class AnyValueListComboBoxEditData : SelroliaRepositoryItemXMLData
    {
        #region Конструкторы
        /// <summary>
        /// Конструктор
        /// </summary>
        public AnyValueListComboBoxEditData()
        {
            // Starts empty, matching the DefaultValue attribute, so a new instance fails Validate
            // until a path is assigned.
            this.ParameterPath = String.Empty;
        }
        #endregion
        #region Свойства
        /// <summary>
        /// Gets or sets a <see cref="System.String"/> value.
        /// </summary>
        [DefaultValue("")]
        public string ParameterPath { get; set; }
        #endregion

        #region Методы
        /// <summary>
        /// Выполняет проверку корректности инициализации объекта
        /// </summary>
        /// <param name="throwOnError">Флаг указывающий, генерировать ли исключение при ошибках</param>
        public override bool Validate(bool throwOnError = true)
        {
            // Checks run in order: the path is set, it resolves to a parameter, and that parameter
            // has a value list. The first failure either throws or returns false, depending on
            // throwOnError.
            if (String.IsNullOrEmpty(this.ParameterPath))
            {
                if (throwOnError)
                {
                    throw new InvalidOperationException(string.Format(Messages.ValueListForParameterNotSetException, this.Parameter));
                }

                return false;
            }

            var path = this.ParameterPath;
            // The connection comes from the parameter's group and falls back to ParameterGroup. If
            // neither yields one, this throws even when throwOnError is false.
            ServerConnection connection = this.Parameter?.Group?.Connection ?? this.ParameterGroup?.Connection ?? throw new InvalidOperationException("Connection");
            ReferencePath reference = ReferencePath.Parse(path, connection);
            // Only a path whose current item is a parameter item is accepted; any other kind of
            // path item is rejected.
            if (!(reference.CurrentItem is ParameterPathItem parameterPathItem))
            {
                if (throwOnError)
                {
                    throw new InvalidOperationException(string.Format(Messages.NotParameterException, reference.CurrentItem));
                }

                return false;
            }

            ParameterInfo parameter = parameterPathItem.Parameter;
            if (parameter.ValueList == null)
            {
                if (throwOnError)
                {
                    throw new InvalidOperationException(string.Format(Messages.ParameterNotContainsValueListException, parameter.Name, parameter.Group));
                }

                return false;
            }

            // Once all local checks pass, the base class rules decide the result.
            return base.Validate(throwOnError);
        }
        #endregion
    }
}
