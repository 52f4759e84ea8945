using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Model.Macros
{
    /// <summary>
    /// Результат компиляции макроса - список ошибок и предупреждений.
    /// </summary>
    [Serializable]
    public sealed class CompilationResult : IReadOnlyList<CompilationResultElement>
    {
        private readonly List<CompilationResultElement> _elements;

        /// <summary>
        /// Создает пустой результат компиляции (без ошибок и предупреждений).
        /// </summary>
        public CompilationResult()
        {
            _elements = new List<CompilationResultElement>();
        }

        private CompilationResult(IEnumerable<CompilationResultElement> elements)
        {
            _elements = new List<CompilationResultElement>(elements);
        }

        /// <summary>
        /// Значение, показывающее, что при компиляции возникли ошибки.
        /// </summary>
        public bool HasErrors => _elements.Any(element => element.IsError);

        /// <summary>
        /// Значение, показывающее, что при компиляции возникли предупреждения.
        /// </summary>
        public bool HasWarnings => _elements.Any(element => element.IsWarning);

        /// <summary>
        /// Значение, показывающее, что компиляция прошла без ошибок и предупреждений.
        /// </summary>
        public bool IsClean => _elements.Count == 0;

        public int Count => _elements.Count;

        public CompilationResultElement this[int index] => _elements[index];

        public IEnumerator<CompilationResultElement> GetEnumerator() => _elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public static explicit operator CompilationResult(List<CompilationResultElement> elements)
        {
            return elements == null ? null : new CompilationResult(elements);
        }
    }
}
