using System;
using System.Collections.Generic;
using System.Drawing;

using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.DatabaseDiagnostics.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.DatabaseDiagnosticsCommon;

namespace SelroLia.DOCs.DatabaseDiagnostics.Informing
{
    // Properties.Resources of 020, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    /// <summary>
    /// Класс информирования о ходе работы приложения "SelroLia DOCs Database Diagnostics".
    /// </summary>
    public sealed class ConsoleInformer : IInformer
    {
        /// <summary>
        /// Single shared instance: Create and every fluent method return it, so all callers share
        /// cursor and running-note state.
        /// </summary>
        private static ConsoleInformer _instance = null;
        private ConsoleOutputHelper _outputHelper;
        private bool _needToClear = false;
        private int _times = 0;
        private int _runningNoteLength = 0;
        private string _objectNameForRunningNote = null;
        private bool? _objectNameIsChanged = null;
        // total кол-во шагов на слово "Идёт проверка" - от 1 до 4.
        private const int _timesTotal = 4;
        /// <summary>
        /// Последний вывод в консоль.
        /// </summary>
        public DateTime LastWorkingOutputTimeStamp { get; set; } = DateTime.Now.AddYears(1);
        /// <summary>
        /// Цвет вывода в консоль по умолчанию.
        /// </summary>
        public Color DefaultColor { get; set; } = Color.White;

        ConsoleInformer()
        {

        }

        /// <summary>
        /// Помощник вывода в консоль.
        /// </summary>
        public ConsoleOutputHelper OutputHelper
        {
            get => _outputHelper;
            // Null is rejected because every write path goes through this helper.
            set => _outputHelper = value ?? throw new ArgumentNullException(nameof(OutputHelper));
        }

        /// <summary>
        /// Наименование объекта для вывода бегущего сообщения в консоль.
        /// </summary>
        public string ObjectNameForRunningNote
        {
            get => _objectNameForRunningNote;
            set
            {
                _objectNameForRunningNote = value;
                // Marks the note for a full rewrite on the next WriteRunningNote call.
                _objectNameIsChanged = true;
            }
        }

        /// <summary>
        /// Тихий режим.
        /// </summary>
        public bool SilentMode
        {
            get => _outputHelper.SilentMode;
            set => _outputHelper.SilentMode = value;
        }

        public static ConsoleInformer Create(ConsoleOutputHelper consoleOutputHelper)
        {
            // Repeated calls reuse the instance and only swap the output helper.
            _instance ??= new ConsoleInformer();
            _instance.OutputHelper = consoleOutputHelper;
            return _instance;
        }

        public IInformer SetInformer(object informer)
        {
            // Any argument that is not a ConsoleOutputHelper is ignored and the current helper
            // stays.
            if ((informer as ConsoleOutputHelper) is ConsoleOutputHelper consoleOutputHelper)
            {
                _outputHelper = consoleOutputHelper;
            }
            return _instance;
        }

        /// <summary>
        /// Информировать о версии утилиты.
        /// </summary>
        /// <returns> Информер.</returns>
        public IInformer WriteAboutInfo()
        {
            return Writing(() => OutputHelper?.WriteAboutInfo());
        }

        /// <summary>
        /// Информировать о возможных аргументах.
        /// </summary>
        /// <param name="closeApp"> Флаг завершения приложения после вывода информации.</param>
        /// <returns> Информер.</returns>
        public IInformer WriteArgumentsInfo(bool closeApp)
        {
            return Writing(() => OutputHelper?.WriteArgumentsInfo(closeApp));
        }

        /// <summary>
        /// Вывод информации о полученных аргументах запуска.
        /// </summary>
        /// <param name="switches"> Список ключей запуска.</param>
        /// <param name="configurationFilePath"> Путь к файлу конфигурации.</param>
        public IInformer WriteParsedArgumentsInfo(List<string> switches, string configurationFilePath)
        {
            return Writing(() => OutputHelper?.WriteParsedArgumentsInfo(switches, configurationFilePath));
        }

        /// <summary>
        /// Вывести информацию о настройках для текущей сессии проверки.
        /// </summary>
        /// <param name="settings"> Настройки для текущей сессии проверки.</param>
        public IInformer WriteSettingsInfo(DatabaseDiagnosticsSessionSettings settings)
        {
            // The cast assumes the helper is this application's OutputHelper; another
            // ConsoleOutputHelper type makes it throw.
            return Writing(() => ((Helpers.OutputHelper)OutputHelper)?.WriteSettingsInfo(settings));
        }

        /// <summary>
        /// Информировать о переводе строки.
        /// </summary>
        /// <returns> Информер.</returns>
        public IInformer WriteLine()
        {
            return Writing(() => OutputHelper?.WriteLine());
        }

        /// <summary>
        /// Информировать о текущем шаге с сообщением в выбранном цвете.
        /// </summary>
        /// <param name="message"> Сообщение.</param>
        /// <param name="color"> Цвет сообщения.</param>
        /// <returns> Информер.</returns>
        public IInformer WriteLine(string message, Color color)
        {
            return Writing(() => OutputHelper?.WriteLn(message: message, GetConsoleColor(color)));
        }

        /// <summary>
        /// Информировать о текущем шаге с сообщением в выбранном цвете по умолчанию.
        /// </summary>
        /// <param name="message"> Сообщение.</param>
        /// <returns> Информер.</returns>
        public IInformer WriteLine(string message)
        {
            return WriteLine(message, DefaultColor);
        }

        /// <summary>
        /// Вывести сообщение в выбранном цвете.
        /// </summary>
        /// <param name="message"> Сообщение.</param>
        /// <param name="color"> Цвет сообщения.</param>
        /// <returns> Информер.</returns>
        public IInformer Write(string message, Color color)
        {
            return Writing(() => OutputHelper?.Write(message: message, colorAsConsoleColor: GetConsoleColor(color)));
        }

        /// <summary>
        /// Вывести сообщение в выбранном цвете по умолчанию.
        /// </summary>
        /// <param name="message"> Сообщение.</param>
        /// <returns> Информер.</returns>
        public IInformer Write(string message)
        {
            return Write(message, DefaultColor);
        }

        /// <summary>
        /// Записать информацию, показывающую общий ход проверки.
        /// </summary>
        public IInformer WriteRunningNote()
        {
            if (!SilentMode && OutputHelper != null)
            {
                // The full text is rewritten when the object name changed or a cycle starts;
                // otherwise one dot is appended and the tracked length grows by one.
                if (_objectNameIsChanged == true || _times == 0)
                {
                    var message = !string.IsNullOrEmpty(ObjectNameForRunningNote) ?
                        string.Format(Resources.DatabaseDiagnosticsRunningWithObjectName, ObjectNameForRunningNote) :
                        Resources.DatabaseDiagnosticsRunning;

                    EraseRunningNote();
                    OutputHelper.Write(message: message, colorAsConsoleColor: GetConsoleColor(DefaultColor));
                    _needToClear = true;
                    _objectNameIsChanged = false;
                    _runningNoteLength = message.Length;
                }
                else
                {
                    _runningNoteLength++;
                    OutputHelper.Write(".");
                }

                // Cycles 0,1,2,3: after three dots the next call erases and redraws the text.
                _times = (_times + 1) % _timesTotal;
            }

            return _instance;
        }

        /// <summary>
        /// Очистка бегущей строки.
        /// </summary>
        public IInformer EraseRunningNote()
        {
            if (OutputHelper != null && _needToClear)
            {
                // Number of extra console rows the note wrapped onto; for example a 250-character
                // note in a 120-column buffer gives (249)/120 = 2 rows to move up.
                var needToErasingLineBreakCount = (_runningNoteLength - 1) / OutputHelper.BufferWidth;
                OutputHelper.CursorTop -= needToErasingLineBreakCount;
                OutputHelper.CursorLeft = 0;
                // The note is overwritten with spaces, then the cursor goes back so the next
                // output starts where the note began.
                OutputHelper.Write(new string(' ', _runningNoteLength));
                OutputHelper.CursorTop -= needToErasingLineBreakCount;
                OutputHelper.CursorLeft = 0;
                _needToClear = false;
                _times = 0;
            }

            return _instance;
        }

        /// <summary>
        /// Очистить имя объекта для бегущего сообщения.
        /// </summary>
        /// <returns> Информер.</returns>
        public IInformer ClearObjectNameForRunningNote()
        {
            ObjectNameForRunningNote = null;
            // Null, not false, so the next note is rewritten only at the start of a cycle.
            _objectNameIsChanged = null;

            return _instance;
        }

        public ConsoleInformer PressAnyKey()
        {
            OutputHelper?.PressAnyKey();
            return _instance;
        }

        /// <summary>
        /// Информировать, используя впарвленный алгоритм.
        /// </summary>
        /// <param name="writingAction"> Выполняемый код.</param>
        /// <returns> Информер.</returns>
        IInformer Writing(Action writingAction)
        {
            if (!SilentMode)
            {
                // Any running note is erased first so normal output never mixes with the progress
                // line.
                EraseRunningNote();
                writingAction();
                SetLastOutputTimeStamp();
            }

            return _instance;
        }

        private static ConsoleColor GetConsoleColor(Color color)
        {
            // Maps RGB to the 16 console colours: bit 8 (bright) if any channel exceeds 128, bits
            // 4/2/1 for red/green/blue above 64. White (255,255,255) gives 15, ConsoleColor.White;
            // red (255,0,0) gives 12, ConsoleColor.Red.
            return (ConsoleColor)((((color.R > 128) | (color.G > 128) | (color.B > 128)) ? 8 : 0) |
                    ((color.R > 64) ? 4 : 0) | ((color.G > 64) ? 2 : 0) | ((color.B > 64) ? 1 : 0));
        }

        void SetLastOutputTimeStamp()
        {
            LastWorkingOutputTimeStamp = DateTime.Now;
        }
    }
}
