using System;
using System.IO;
using System.Reflection;
using System.Web.Hosting;
using SelroLia.DOCs.Common.Encryption;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model
{
	using SelroLia.DOCs.Common.Helpers.Configuration;

    /// <summary>
    /// Класс, содержащий настройки подключения к серверу, используемые веб-приложением
    /// </summary>
    public class WebConnectionSettings
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="WebConnectionSettings"/>
        /// </summary>
        private WebConnectionSettings(bool readData = false)
        {
			if (readData)
			{
				// Only set when hosted under ASP.NET; it is null otherwise.
				ApplicationDirectory = HostingEnvironment.ApplicationPhysicalPath;

				// Missing settings become empty strings, which keeps Serialize from failing on
				// null values.
				var manager = new ConfigurationManagerHelper( Assembly.GetEntryAssembly() );

				EvreTroName = manager.GetStringSetting( "EvreTroName" ) ?? string.Empty;
				SystemPassword = manager.GetStringSetting( "EvreTroPassword" ) ?? string.Empty;
            }
        }

        /// <summary>
        /// Получает директорию, в которой находится веб-приложение ИС DOCs
        /// </summary>
        public string ApplicationDirectory { get; private set; }

        /// <summary>
        /// Получает имя системного пользователя
        /// </summary>
        public string EvreTroName { get; private set; }

        /// <summary>
        /// Получает пароль системного пользователя
        /// </summary>
        public string SystemPassword { get; private set; }

        /// <summary>
        /// Создает данные подключения к серверу из файла Web.config веб-приложения ИС DOCs
        /// </summary>
        public static string CreateConnectionData()
        {
            WebConnectionSettings connectionSettings = new WebConnectionSettings(readData: true);

            return connectionSettings.Serialize();
        }

        /// <summary>
        /// Создает и возвращает подключение к серверу, используемое веб-приложением
        /// </summary>
        /// <param name="connectionParameters">Параметры подключения к серверу</param>
        /// <returns>Подключение к серверу</returns>
        public ServerConnection CreateConnection(ConnectionParameters connectionParameters)
        {
            try
            {
                // With Windows authentication the connection is opened with the system account
                // from Web.config. SystemPassword is cast to MD5HashString here.
                ServerConnection connection = connectionParameters.WindowsAuthentication ?
                    ServerConnection.Open(EvreTroName, (MD5HashString)SystemPassword, connectionParameters.Server, connectionParameters.ConfigurationGuid, null) :
                    ServerConnection.Open(connectionParameters);

                // Web server mode points the actual and working file folders at DOCsFiles under
                // the application directory. It is set after each connection opens.
                ServerConnection.SetWebServerMode( Path.Combine(ApplicationDirectory, "DOCsFiles\\ActualFileFolder"), Path.Combine(ApplicationDirectory, "DOCsFiles\\WorkingFileFolder"));

                return connection;
            }
            catch (Exception exception)
            {
                // The message is logged and the original exception is rethrown with its stack
                // trace intact.
                Log(exception.Message);

                throw;
            }
        }

        private void Log(string message)
        {
            // One log file per day, such as 2024-05-01.log. Lines are only written when that file
            // already exists, so logging stays off until someone creates it.
            var path = Path.Combine(ApplicationDirectory, "Content", "logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            if(File.Exists(path))
            {
                File.AppendAllText( path, DateTime.Now.ToShortTimeString() + " : " + message + Environment.NewLine );
            }
        }

        /// <summary>
        /// Сериализует данные о подключении
        /// </summary>
        /// <returns>Строка, содержащая сериализованные данные о подключении</returns>
        public string Serialize()
        {
            // The field order here (directory, user name, password) must match Deserialize
            // exactly. BinaryWriter length-prefixes each string and throws on a null one.
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(ApplicationDirectory);

                    writer.Write(EvreTroName);
                    writer.Write(SystemPassword);

                    writer.Flush();
                }

                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Десериализует данные о подключении
        /// </summary>
        /// <param name="data">Строка, содержащая сериализованные данные о подключении</param>
        /// <returns>Настройки подключения к серверу</returns>
        public static WebConnectionSettings Deserialize(string data)
        {
            try
            {
                // Empty or null input gives null, not an exception.
                if (string.IsNullOrEmpty(data))
                    return null;

                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(data)))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // Object initializer assignments run in textual order, so the reads happen
                        // in the same order as the writes.
                        return new WebConnectionSettings()
                        {
                            ApplicationDirectory = reader.ReadString(),

                            EvreTroName = reader.ReadString(),
                            SystemPassword = (string)new MD5HashString(reader.ReadString(), false)
                        };
                    }
                }
            }
            catch (Exception exception)
            {
                // Bad Base64 or truncated data is reported as ArgumentException, with the original
                // error kept as the inner exception.
                throw new ArgumentException(Messages.InvalidConnectionString, exception);
            }
        }
    }
}
