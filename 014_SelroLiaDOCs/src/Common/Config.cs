using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceProcess;
using System.Linq.Expressions;
using Microsoft.Win32;

namespace SelroLia.DOCs.Common
{
    #region Класс Config - общие параметры конфигурации
    /// <summary>Класс, определяющий наборы параметров конфигурации.
    /// Класс хранит значения параметров конфигурации в заданном разделе реестра.
    /// Использование параметров конфигурации подразумевает использование открытия/сохранения с экземпляром
    /// конфигурации, который хранит набор из группы параметров.
    ///</summary>
    public abstract class Config
    {
        /// <summary>
        /// Always replaced by the value passed to the only constructor.
        /// </summary>
        private RegistryHive _registryHive = RegistryHive.LocalMachine;

        /// <summary>Получить раздел реестра.</summary>
        protected abstract string RootKey { get; }
        /// <summary>Чтение значений реестра в параметры конфигурации</summary>
        /// <param name="configKey">Ключ реестра с данными конфигурации</param>
        protected abstract void ReadValues(RegistryKey configKey);
        /// <summary>Запись значений параметров конфигурации в реестр</summary>
        /// <param name="configKey">Ключ реестра с данными конфигурации</param>
        protected abstract void WriteValues(RegistryKey configKey);
        /// <summary>Очистить параметры конфигурации.</summary>
        /// <remarks>Метод должен установить параметры конфигурации в значения по умолчанию.</remarks>
        protected abstract void Clear();

        protected Config(RegistryHive registryHive)
        {
            _registryHive = registryHive;
        }

        /// <summary>
        /// Enums are parsed from text ignoring case, and bool is read as an integer where nonzero
        /// means true. Any other type is a direct cast, so T must match what the registry returns:
        /// a DWORD comes back as int, and reading it as long throws. A missing value gives
        /// defaultValue.
        /// </summary>
        protected T GetValue<T>(RegistryKey configKey, string name, T defaultValue)
        {
            object value = configKey.GetValue(name);
            if (value != null)
            {
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.Parse(typeof(T), value.ToString(), true);
                }
                if (defaultValue is bool)
                {
                    return (T)(object)(int.Parse(value.ToString()) != 0);
                }
                return (T)value;
            }
            return defaultValue;
        }
        protected void SetValue<T>(RegistryKey configKey, string name, T value)
        {
            if (value is bool)
            {
                // Bool is stored as DWORD 1 or 0, which GetValue reads back.
                configKey.SetValue(name, Convert.ToBoolean(value) ? 1 : 0);
            }
            else
            {
                // Types the registry does not hold natively, such as enums, are written as their
                // ToString text, which Enum.Parse in GetValue reads back.
                configKey.SetValue(name, value);
            }
        }

        public void Load()
        {
            // RegistryView.Default follows the process bitness, so on 64-bit Windows 32-bit and
            // 64-bit processes may see different keys.
            using (var hk = RegistryKey.OpenBaseKey(_registryHive, RegistryView.Default))
            using (var key = hk.OpenSubKey(RootKey))
            {
                // A missing key leaves the current values untouched; Clear is not called.
                if (key != null)
                {
                    ReadValues(key);
                }
            }
        }
        public void Save()
        {
            using (var hk = RegistryKey.OpenBaseKey(_registryHive, RegistryView.Default))
            using (var key = hk.CreateSubKey(RootKey))
            {
                WriteValues(key);
            }
        }
    } 
    #endregion
}
