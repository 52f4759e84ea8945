using System.Xml.Serialization;
using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Users
{
    /// <summary>
    /// Опции политики паролей пользователей.
    /// </summary>
    /// <remarks>
    /// Здесь указываются опции политики паролей пользователей - макссимальный срок использования пароля,
    /// минимальная длина пароля и другие параметры.
    /// </remarks>
    [XmlRoot("PasswordPolicySettingsData", IsNullable = false)]
    public class PasswordPolicySettingsData
    {
        public PasswordPolicySettingsData()
        {
        }

        public PasswordPolicySettingsData(PasswordPolicySettingsData source) : this()
        {
            Duration = source.Duration;
            MinimumLength = source.MinimumLength;

            NecessaryUseDigits = source.NecessaryUseDigits;
            NecessaryUseCapitalLetters = source.NecessaryUseCapitalLetters;
            NecessaryUseSpecialSymbols = source.NecessaryUseSpecialSymbols;

            MinimalCountOfChangedSymbols = source.MinimalCountOfChangedSymbols;
        }

        /// <summary>
        /// Определяет максимальный срок действия пароля.
        /// </summary>
        /// <remarks>Если null, то пароль бессрочный.</remarks>
        [XmlElement("Duration")]
        public DateTimeParameterOffset? Duration { get; set; }

        /// <summary>
        /// Опередяет минимальную длину пароля.
        /// </summary>
        [XmlElement("MinimumLength")]
        public int MinimumLength { get; set; }

        /// <summary>
        /// Определяет, использовать ли в пароле цифры. 
        /// </summary>
        [XmlElement("NecessaryUseDigits")]
        public bool NecessaryUseDigits { get; set; }

        /// <summary>
        /// Определяет, использовать ли в пароле заглавные буквы. 
        /// </summary>
        [XmlElement("NecessaryUseCapitalLetters")]
        public bool NecessaryUseCapitalLetters { get; set; }

        /// <summary>
        /// Определяет, использовать ли в пароле специальные символы (подчеркивание, точку и т. д.) 
        /// </summary>
        [XmlElement("NecessaryUseSpecialSymbols")]
        public bool NecessaryUseSpecialSymbols { get; set; }

        /// <summary>
        /// Определяет минимальное количество измененных символов при смене пароля.
        /// </summary>
        [XmlElement("MinimalCountOfChangedSymbols")]
        public int MinimalCountOfChangedSymbols { get; set; }
    }
}
