/*
 * Controls how a console tool ends. Quit writes an optional message through the OutputHelper from
 * DI.Container, logs it, optionally waits for a key and then calls Environment.Exit. The
 * constructor hooks Ctrl+C and Ctrl+Break, and the handler reads DisableAppBreaking to decide what
 * happens. If it is set, the handler cancels the break and logs a warning; if not, it reports the
 * break as an error and lets it proceed. On Windows the same property also grays out and removes
 * the Close command of the console window through Win32 calls.
 */
using System;
using System.Runtime.InteropServices;
using Autofac;
using SelroLia.DOCs.Server.Common;

namespace ConsoleCommons.Helpers
{
    public class AppTerminateHelper
    {
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_GRAYED = 0x00000001;
        private const uint MF_DISABLED = 0x00000002;
        private const uint MF_BYCOMMAND = 0x00000000;

        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);

        [DllImport("user32.dll")]
        private static extern int EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);

        private static void EnableCloseButton(bool bEnabled)
        {
            // Passing false to GetSystemMenu gets the window's current menu rather than resetting
            // it to the default.
            IntPtr hMenu = GetSystemMenu(GetConsoleWindow(), false);
            // Disabling sets both the grayed and the disabled flag; enabling clears them.
            EnableMenuItem(hMenu, SC_CLOSE, (MF_BYCOMMAND | (bEnabled ? MF_ENABLED : MF_GRAYED | MF_DISABLED)));
        }

        private static void DeleteCloseMenu()
        {
            IntPtr hMenu = GetSystemMenu(GetConsoleWindow(), false);
            DeleteMenu(hMenu, SC_CLOSE, MF_BYCOMMAND);
        }

        private bool _disableAppBreaking;

        public virtual bool DisableAppBreaking
        {
            get => _disableAppBreaking;
            set
            {
                // The value is stored before the platform check, so the Ctrl+C handler honours it
                // on every OS.
                _disableAppBreaking = value;
                // The console window's close menu exists only on Windows; elsewhere only Ctrl+C is blocked.
                if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return;
                }
                EnableCloseButton(!_disableAppBreaking);
                // Only the disabling direction deletes the Close command, after it has been grayed
                // out above.
                if (value)
                {
                    DeleteCloseMenu();
                }
            }
        }

        public AppTerminateHelper()
        {
            // Every instance adds its own handler, so each constructed helper reacts to a break.
            Console.CancelKeyPress += ConsoleCancelEventHandler;
        }

        public virtual void Quit(int exitCode, bool requirePressAnyKey = true)
        {
            // An empty message makes the four-argument Quit skip its output and logging step and
            // go straight to the key prompt and exit.
            Quit(string.Empty, exitCode, false, requirePressAnyKey);
        }

        public virtual void Quit(string message, int exitCode, bool isError = true, bool requirePressAnyKey = true)
        {
            var outputHelper = DI.Container.Resolve<OutputHelper>();

            if (!string.IsNullOrEmpty(message))
            {
                if (isError)
                {
                    outputHelper.WriteError(message, true, ConsoleColor.Red);
                    LoggerHelper.LogError(message);
                }
                else
                {
                    outputHelper.WriteInfo(message, ConsoleColor.White);
                    LoggerHelper.LogInformation(message);
                }
            }

            if (requirePressAnyKey)
            {
                outputHelper.PressAnyKey();
            }

            // Environment.Exit ends the process, so statements after a Quit call in any caller do
            // not run.
            Environment.Exit(exitCode);
        }

        /// <summary> Обработчик прерывания </summary>
        /// <param name="sender">Инициатор</param>
        /// <param name="args">Параметры</param>
        public virtual void ConsoleCancelEventHandler(object sender, ConsoleCancelEventArgs args)
        {
            var outputHelper = DI.Container.Resolve<OutputHelper>();

            //Прерывание работы программы
            var specialKey = args.SpecialKey; //Получаем - что было нажато
            // Setting Cancel keeps the process alive. In the other branch Cancel stays false, so
            // the runtime ends the process once the handler returns.
            if (DisableAppBreaking)
            {
                //Работу программы прервать не получится
                args.Cancel = true;
                LoggerHelper.LogWarning("Попытка прервать работу приложения по нажатию [{0}]", specialKey);
            }
            else
            {
                //Работу программы прервать можно
                var message = "Работа приложения прервана пользователем по нажатию [{0}]";
                outputHelper.WriteError(string.Format(message, specialKey), true, ConsoleColor.Red);
                // The console gets the formatted text, while the logger receives the template and
                // the key separately.
                LoggerHelper.LogError(message, specialKey);
            }
        }
    }
}
