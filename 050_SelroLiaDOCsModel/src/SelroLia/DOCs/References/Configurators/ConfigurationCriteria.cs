using System;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

using Resources = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.References.Configurators
{
    /// <summary>
    /// Базовый класс для критериев.
    /// </summary>
    /// <remarks>
    /// Подробнее о сценариях создания и работы конфигуратора смотреть в <see cref="Configurator"/>.
    /// </remarks>
    public class ConfigurationCriteria : SpecialReferenceObject<ConfigurationCriteriasReference>
    {
        #region Methods

        /// <summary>
        /// Base criteria have no value format: deserialization yields null and serialization an
        /// empty string until a subclass overrides them.
        /// </summary>
        internal virtual object DeserializeValue(string valueString)
        {
            return null;
        }

        internal virtual ValueTask<object> DeserializeValueAsync(string valueString, CancellationToken cancellationToken)
        {
            // Returns a completed ValueTask whose result is null, matching the synchronous base.
            return default;
        }

        internal virtual string SerializeValue(object value)
        {
            return string.Empty;
        }

        /// <summary>
        /// A serialized value is treated as valid whenever it holds any non-whitespace text;
        /// content is not parsed here.
        /// </summary>
        internal virtual bool IsSerializedValueValid(string valueString)
        {
            return !String.IsNullOrWhiteSpace(valueString);
        }

        /// <summary>
        /// Выполняет применение значения в объект настроек конфигурирования.
        /// </summary>
        /// <param name="configurationSettings">Объект настроек конфигурирования.</param>
        /// <param name="value">Значение критерия.</param>
        /// <param name="apply">Применимость критерия.</param>
        public virtual void ApplyToConfigurationSettings(ConfigurationSettings configurationSettings, object value, bool apply)
        {
        }

        /// <summary>
        /// Получает значение из настроек конфигурирования.
        /// </summary>
        /// <param name="configurationSettings">Объект настроек кофигурирования.</param>
        /// <param name="apply">Применимость критерия.</param>
        /// <returns>
        /// Значение критерия.
        /// </returns>
        public virtual object GetValueFromConfigurationSettings(ConfigurationSettings configurationSettings, out bool apply)
        {
            // The base criterion never applies, so settings built from it ignore this criterion.
            apply = false;
            return null;
        }

        /// <summary>
        /// Возвращает признак того, что значение по умолчанию не пустое.
        /// </summary>
        /// <returns>Признак того, что значение по умолчанию заполнено</returns>
        public virtual bool DefaultValueIsNotNull()
        {
            // Checks only that the stored string is non-empty; it does not check that it
            // deserializes to a value.
            return !DefaultValue.IsEmpty;
        }

        /// <summary>
        /// Возвращает значение по умолчанию.
        /// </summary>
        /// <returns>Значение по умолчанию.</returns>
        public virtual object GetDefaultValue()
        {
            return this.DeserializeValue(DefaultValue.Value);
        }

        public virtual ValueTask<object> GetDefaultValueAsync(CancellationToken cancellationToken)
        {
            return this.DeserializeValueAsync(DefaultValue.Value, cancellationToken);
        }

        /// <summary>
        /// Задает значение по умолчанию.
        /// </summary>
        /// <param name="value">Значение по умолчанию.</param>
        public void SetDefaultValue(object value)
        {
            // The value goes through the subclass serializer, so an unsupported type stores an
            // empty string and clears the default.
            DefaultValue.Value = this.SerializeValue(value);
        }

        protected override Boolean OnSaving()
        {
            // A required criterion cannot be saved without a default value, so the configurator
            // always has something to apply.
            if (IsRequired.Value && DefaultValue.IsEmpty)
            {
                throw new InvalidOperationException(Resources.Strings.Messages.RequiredConfigurationCriteriaMustHaveDefaultValueError);
            }

            return base.OnSaving();
        }

        #endregion

        #region Construction

        internal ConfigurationCriteria(ConfigurationCriteriasReference reference)
            : base(reference)
        {
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Возвращает класс, к которому принадлежит данный критерий.
        /// </summary>
        public new ConfigurationCriteriaType Class
        {
            get { return (ConfigurationCriteriaType)base.Class; }
        }

        /// <summary>
        /// Возвращает параметр, содержащий наименование критерия.
        /// </summary>
        public StringParameter Name
        {
            get { return (StringParameter)this[FieldKeys.Name]; }
        }

        /// <summary>
        /// Возвращает параметр, содержащий сериализованное значение критерия по умолчанию.
        /// </summary>
        public StringParameter DefaultValue
        {
            get { return (StringParameter)this[FieldKeys.DefaultValue]; }
        }

        /// <summary>
        /// Возвращает параметр, содержащий признак того, что критерий должен быть скрыт в конфигураторе.
        /// </summary>
        public BooleanParameter IsHidden
        {
            get { return (BooleanParameter)this[FieldKeys.IsHidden]; }
        }

        /// <summary>
        /// Возвращает параметр, содержащий признак того, что критерий должен быть в режиме "только для чтения" в конфигураторе.
        /// </summary>
        public BooleanParameter IsReadOnly
        {
            get { return (BooleanParameter)this[FieldKeys.IsReadOnly]; }
        }

        /// <summary>
        /// Возвращает параметр, содержащий признак того, что за ним должно быть установлено значение.
        /// </summary>
        public BooleanParameter IsRequired
        {
            get { return (BooleanParameter)this[FieldKeys.IsRequired]; }
        }

        #endregion

        #region Statics

        /// <summary>
        /// Parameter identifiers of the criterion object; they must match the stored reference
        /// schema.
        /// </summary>
        public class FieldKeys
        {
            public static readonly Guid Name = new Guid("64cc8e47-713f-4af7-a625-9b279fd36cf1");
            public static readonly Guid DefaultValue = new Guid("0cdf47ae-cb2b-41cf-8e14-8b95cb86dad9");
            public static readonly Guid IsHidden = new Guid("995febb2-fb9f-48a5-8186-e391d58fc30b");
            public static readonly Guid IsReadOnly = new Guid("82bb618c-f73c-40bd-9e26-9e011bd3599d");
            public static readonly Guid IsRequired = new Guid("d0c1a406-ae13-4203-bf7a-82b828b44ddd");
            public static readonly Guid Code = new Guid("0d68f090-07bd-4703-a259-ac0a869be568");
        }

        public class RelationKeys
        {
            public static readonly Guid PossibleValues = new Guid("5a264311-4772-48c7-adfb-4b5afc657623");
        }

        #endregion
    }
}
