using System;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

namespace SelroLia.DOCs.ShellExtension
{
    public static class ScreenScaleManager
    {
        /// <summary>
        /// Значение точек на дюйм по умолчанию. Запрашивается именно eдля этих задач, 
        /// чтобы не возникало неразберихи при использовании множественных решений
        /// </summary>
        public const int DefaultDpi = 96;

        /// <summary>
        /// Получение текущих настроек в системе
        /// </summary>
        /// <param name="lpszDeviceName">Имя устройства</param>
        /// <param name="iModeNum">модификация</param>
        /// <param name="lpDevMode">Структура, возвращаемая методом</param>
        /// <returns>Возвращает true, если все прошло успешно. В противном случае false</returns>
        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);

        /// <summary>
        /// Получает расширение экрана
        /// </summary>
        /// <returns><see cref="float"/>, отражающий системный масштаб</returns>
        public static float GetScaleMetric()
        {
            // Gives 1.0 at 96 dpi, 1.25 at 120 and 1.5 at 144.
            return GetSystemScaleInfo().Scale;
        }

        /// <summary>
        /// Получает данные масштабирования из класса <see cref="SystemParameters"/>. 
        /// В ситуациях, когда получение информации о точках на дюйм экрана недоступно напрямую,
        /// выполняется его вытягивание из констант, задающих системный предел dpi. 
        /// Если невозможно, будет отдано значение DPI по умолчанию в размере 96 (DefaultDpi) и масштаб 100% (scaleMetric).
        /// </summary>
        /// <returns>Возвращает <see cref="SystemScaleInfo"/> - информация о системном масштабе</returns>
        public static SystemScaleInfo GetSystemScaleInfo()
        {
            int dpi;

            // Reads a non-public WPF property by reflection; if it is absent (or WPF itself, as
            // under Mono) the registry value is used instead.
            var dpiInfo = Type.GetType("System.Windows.SystemParameters, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35")?.GetProperty("Dpi", BindingFlags.Static | BindingFlags.NonPublic);
            if (dpiInfo != null)
            {
                dpi = (int)dpiInfo.GetValue(null, null);
            }
            else
            {
                // The fallback reads the current user's applied DPI, which may differ from a
                // per-monitor setting.
                var key = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop\\WindowMetrics");
                if (key == null)
                {
                    return new SystemScaleInfo(1f, DefaultDpi);
                }
                var appliedDpi = key.GetValue("AppliedDPI");
                key.Close();
                if (appliedDpi == null)
                {
                    return new SystemScaleInfo(1f, DefaultDpi);
                }

                dpi = Convert.ToInt32(appliedDpi);
            }

            // Scale is dpi divided by 96; the extra multiply and divide by 100 leave the value
            // unchanged, e.g. 120 gives 1.25.
            return new SystemScaleInfo((dpi * 100f / DefaultDpi) / 100, dpi);
        }

        /// <summary>
        /// Получает данные масштабирования для сторонних видеоадаптеров.
        /// </summary>
        /// <param name="deviceName">Имя сторонннего адаптера</param>
        /// <param name="width">Текущая ширина экрана</param>
        /// <returns>Возвращает <see cref="SystemScaleInfo"/> - информация о системном масштабе, если метод отработал успешно. 
        /// В противном случае - null</returns>
        public static SystemScaleInfo GetDeviceScaleInfo(string deviceName, decimal width)
        {
            var mode = new DEVMODE();
            // dmSize must be set before the call so the API knows which structure layout it is
            // filling.
            mode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));

            const int ENUM_CURRENT_SETTINGS = -1;

            if (EnumDisplaySettings(deviceName, ENUM_CURRENT_SETTINGS, ref mode))
            {
                // Scale is the physical pixel width over the given logical width rounded to two
                // places, e.g. 1920 / 1536 = 1.25, giving 120 dpi; a zero width throws.
                var scaleMetric = Math.Round(((decimal) mode.dmPelsWidth / width), 2);
                return new SystemScaleInfo((float)scaleMetric, (int)(DefaultDpi * scaleMetric));
            }
            else
            {
                // если метод не сработал, возвращаем null
                return null;
            }
        }
    }
}
