/*
 * Contract that supplies sketch data: a settable current source file, the available variables, the
 * files for a selected technology element, and a source name used by row expressions.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.FilePreview;

using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.SketchSources
{
    public interface ISketchDataProvider
    {
        IFileObject CurrentSourceFile { get; set; }
        IReadOnlyList<IVariable> GetVariables();
        IReadOnlyList<IFileObject> GetFiles(TechnologyElement selectedReferenceObject);

        /// <summary>
        /// Название источника данных, необходимое для нормальной работы выражений строк
        /// </summary>
        string SourceNameForExpression { get; }
    }
}
