using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.EventServiceConfig;

namespace SelroLia.DOCs.EventService
{
    /// <summary>
    /// Класс для обмена токенами через запущенные экземпляры EventService
    /// </summary>
    public static class ServerExchangeToken
    {
        private static string _token;

        /// <summary>
        /// Получить текущий токен
        /// </summary>
        /// <returns></returns>
        public static string Get()
        {
            // Made once per process and reused; the static field has no lock, so two threads
            // calling this at the same time can each generate a token.
            return _token ??= GenerateToken();
        }

        /// <summary>
        /// Получение префикса для имени объекта синхронизации
        /// </summary>
        public static string GetInstanceName()
        {
            if(!string.IsNullOrEmpty(EventServiceConfiguration.InstanceName))
                return $"{EventServiceConfiguration.InstanceName}_{Get()}";
            return Get();
        }

        private static string GenerateToken()
        {
            // On Linux the token is the number of a free dynamic TCP port.
            if (CurrentOperatingSystem.IsLinux())
                return Networks.GetAvailableDynamicTcpPort().ToString();
            List<char> charset = new List<char>(36);

            // Заполняем доступными значениями
            for (int i = 0; i < 10; i++)
            {
                charset.Add(i.ToString()[0]);
            }

            // '{' comes right after 'z', so this adds 'a' to 'z', giving 36 symbols together with
            // the digits.
            for (char c = 'a'; c != '{'; c++)
            {
                charset.Add(c);
            }

            // Получаем строку из 32 символов заданного набора символов
            Random r = new Random();
            char[] sourceChars = new char[32];
            for (int i = 0; i < 32; i++)
            {
                // The upper bound is exclusive, so every index from 0 to 35 can be picked.
                sourceChars[i] = charset[r.Next(0, 36)];
            }

            return new string(sourceChars);
        }
    }
}
