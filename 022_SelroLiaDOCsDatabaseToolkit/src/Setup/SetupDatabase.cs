using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Setup
{
    /// <summary>
    /// Данные о базе данных для установки.
    /// </summary>
    [System.Serializable]
    [System.Runtime.Serialization.DataContract]
    public class SetupDatabase
    {
        /// <summary>
        /// Получает или задает тип сервера база данных. 
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 1, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("platform")]
        public virtual DatabaseServerType Platform { get; set; }

        /// <summary>
        /// Получает или задает имя сервера базы данных.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 2, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("server")]
        public virtual string Server { get; set; }

        /// <summary>
        /// Получает или задает порт.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 3, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("port")]
        public virtual int Port { get; set; } = 1434;

        /// <summary>
        /// Получает или задает имя базы данных.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 4, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("database")]
        public virtual string DatabaseName { get; set; }

        /// <summary>
        /// Получает или задает пароль к базе.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 5, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("databasepassword")]
        public virtual string DatabasePassword { get; set; }

        /// <summary>
        /// Получает или задает пользователя или схему для входа в базу.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 6, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("user")]
        public virtual string User { get; set; }

        /// <summary>
        /// Получает или задает пароль пользователя или схемы для входа в базу.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 7, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("password")]
        public virtual string Password { get; set; }

        /// <summary>
        /// Получает или задает путь к каталогу базы данных.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 8, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("databaseFolder")]
        public virtual string DatabaseFolder { get; set; }

        /// <summary>
        /// Получает или задает, необходимо ли использование проверки подлинности Windows.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 9, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("useWindowsIdentity")]
        public virtual bool UseWindowsIdentity { get; set; } = true;

        /// <summary>
        /// Получает или задает путь к каталогу сервера базы данных.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Order = 10, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute("serverHomePath")]
        public virtual string ServerHomePath { get; set; }
    }
}
