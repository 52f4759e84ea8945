using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.Macros;

namespace SelroLia.DOCs.Model.References.Macros
{
    /// <summary>
    /// Объект типа "T-Макрос"
    /// </summary>
    public class TechnologyMacro : CodeMacro
    {
        /// <summary>
        /// Макрос, созданный в справочнике "Макросы"
        /// </summary>
        public TechnologyMacro(MacroReference reference) : base(reference)
        {
        }

        /// <summary>
        /// Код макроса в окончательном виде для компиляции
        /// </summary>
        internal override string CompileCode => Class.IsTechnologyMacro ? GetCompiledCode(Code) : base.CompileCode;

        /// <summary>
        /// Возвращает имена сборок в .NET, используемые в C#-макросе
        /// </summary>
        public override IEnumerable<string> GetReferences()
        {
            // The technology model assembly is always added, because the generated wrapper derives
            // from TechnologyMacroProvider.
            var assemblyNames = base.GetReferences().ToList();
            assemblyNames.Add("SelroLia.Model.Technology.dll");
            return assemblyNames;
        }

        /// <summary>
        /// Возвращает количество строк в сгенерированной части макроса перед кодом пользователя
        /// </summary>
        public override int GetUserCodeOffset()
        {
            // 20 is the number of generated lines before the user code: 10 using lines, a blank
            // line, the class header, a brace, the three-line constructor with its closing brace,
            // a blank line, the Run signature and its brace. User line 1 therefore sits on line
            // 21. Adding a line to the wrapper means this must become 21.
            return Class.IsTechnologyMacro
                ? 20 // Необходимо пересчитывать при изменении string GetCompiledCode
                : base.GetUserCodeOffset();
        }

        /// <summary>
        /// Получает исходный код программы на языке C#
        /// </summary>
        /// <param name="code">Код макроса</param>
        /// <returns>Полный исходный код программы на языке C#</returns>
        private string GetCompiledCode(string code)
        {
            // The user code is pasted as the body of Run(), so it must consist of statements only.
            var text = "using System;\r\n" +
                       "using System.Collections;\r\n" +
                       "using System.Collections.Generic;\r\n" +
                       "using System.IO;\r\n" +
                       "using System.Linq;\r\n" +
                       "using System.Windows.Forms;\r\n" +
                       "using SelroLia.DOCs.Model.Macros;\r\n" +
                       "using SelroLia.DOCs.Model.Macros.ObjectModel;\r\n" +
                       "using SelroLia.Model.Technology.Macros;\r\n" +
                       "using SelroLia.Model.Technology.Macros.ObjectModel;\r\n" +
                       "\r\n" +
                       "public class Macro : TechnologyMacroProvider\r\n" +
                       "{\r\n" +
                       "    public Macro(MacroContext context)\r\n" +
                       "        : base(context)\r\n" +
                       "    {\r\n" +
                       "    }\r\n" +
                       "\r\n" +
                       "    public override void Run()\r\n" +
                       "    {\r\n" +
                       code + "\r\n" +
                       "    }\r\n" +
                       "}";
            return text;
        }
        
        /// <summary>
        /// Возвращает признак, что тип макроса - метод расширения интерфейса
        /// </summary>
        public override bool IsMethod => true;
    }
}
