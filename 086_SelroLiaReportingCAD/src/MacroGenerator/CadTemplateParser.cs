/*
 * Wraps each paragraph text of a document in a TextObject and returns them in a list, keeping the
 * order in which SafeGetTexts yields them.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCsFilePreview;
using SelroLia.Model;
using SelroLia.Model.Model2D;
using SelroLia.Reporting.Bom;
using SelroLia.Reporting.CAD.MacroGenerator.ReportModel;

namespace SelroLia.Reporting.CAD.MacroGenerator
{
    /// <summary>Парсер шаблона для CAD</summary>
    public class CadTemplateParser
    {
        #region Public methods

        internal List<TextObject> ParseTemplate(Document document)
        {
            var objects = new List<TextObject>();
            // OfType skips every text that is not a ParagraphText, so a document without
            // paragraphs gives an empty list.
            foreach (var parToParse in document.SafeGetTexts().OfType<ParagraphText>())
            {
                objects.Add(new TextObject(parToParse));
            }

            return objects;
        }

        #endregion
    }
}
