using System;

namespace SelroLia.DOCs.Model.Macros
{
    /// <summary>
    /// Результат сборки - информация об ошибке или предупреждении.
    /// </summary>
    public sealed class CompilationResultElement : IEquatable<CompilationResultElement>
    {
        string _text;

        /// <summary>
        /// Создает экземпляр класса <see cref="CompilationResultElement"/>.
        /// </summary>
        public CompilationResultElement()
        {
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="CompilationResultElement"/>.
        /// </summary>
        /// <param name="line">Номер строки.</param>
        /// <param name="number">Номер ошибки.</param>
        /// <param name="text">Текст.</param>
        /// <param name="column">Позиция символа.</param>
        /// <param name="codeSource">Источник кода.</param>
        public CompilationResultElement(int line, string number, string text, int column = 0, string codeSource = null)
        {
            _text = text;
            Line = line;
            Column = column;
            Number = number;
            CodeSource = codeSource;
        }

        /// <summary>
        /// Серьезность элемента компиляции.
        /// </summary>
        public CompilationResultElementSeverity Severity { get; set; }

        /// <summary>
        /// Номер строки.
        /// </summary>
        public int Line { get; set; }

        /// <summary>
        /// Позиция символа.
        /// </summary>
        public int Column { get; set; }

        /// <summary>
        /// Номер ошибки.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Источник кода.
        /// </summary>
        public string CodeSource { get; set; }

        /// <summary>
        /// Значение, показывающее, что это элемент из основного кода.
        /// </summary>
        public bool IsMainSourceCode { get; internal set; }

        /// <summary>
        /// Текст.
        /// </summary>
        public string Text
        {
            get
            {
                // The prefix is added only for code outside the main source that names a source,
                // so main-code messages and those without a source keep the bare text.
                if (IsMainSourceCode || String.IsNullOrEmpty(CodeSource))
                    return _text;

                // For example, source "Lib" and text "missing ;" read as "Lib: missing ;".
                return CodeSource + ": " + _text;
            }
            set
            {
                // Stores the text without the source prefix, which the getter adds back.
                _text = value;
            }
        }

        /// <summary>
        /// Значение, показывающее, что это элемент является предупреждением.
        /// </summary>
        public bool IsWarning
        {
            get
            {
                return Severity == CompilationResultElementSeverity.Warning;
            }
        }

        /// <summary>
        /// Значение, показывающее, что это элемент является ошибкой.
        /// </summary>
        public bool IsError
        {
            get
            {
                return Severity == CompilationResultElementSeverity.Error;
            }

        }
        public static bool operator ==(CompilationResultElement cr1, CompilationResultElement cr2)
        {
            // Object.Equals handles null and same-reference cases before calling the Equals
            // override.
            return Object.Equals(cr1, cr2);
        }

        public static bool operator !=(CompilationResultElement cr1, CompilationResultElement cr2)
        {
            return !(cr1 == cr2);
        }

        public bool Equals(CompilationResultElement other)
        {
            // This goes through operator ==, which returns false here without calling back into
            // this method.
            if (other == null)
                return false;

            // Column and Severity are ignored. Text is compared with its prefix, so
            // IsMainSourceCode affects equality through it.
            return
                Line == other.Line &&
                Number == other.Number &&
                Text == other.Text &&
                CodeSource == other.CodeSource;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CompilationResultElement);
        }

        public override int GetHashCode()
        {
            // Uses only fields that equality also compares, so equal elements hash alike. Changing
            // them while the element is in a hashed collection breaks lookup.
            return (Text, Number, Line).GetHashCode();
        }

        public override string ToString()
        {
            return String.Format("{0} ({1}): {2} ({3}).", CodeSource, Line, Text, Number);
        }
    }
}
