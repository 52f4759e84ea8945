using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCsFilePreview.Services;
using SelroLia.Model;

namespace SelroLia.DOCsFilePreview.Measures
{
    /// <summary>
    /// Turns the objects and values of a measuring in the CAD control into a <see cref="CadMeasureInfo"/>.
    /// </summary>
    public class CadMeasureInfoCreator
    {
        private readonly MessageWindowService _messageWindowService;

        public CadMeasureInfoCreator(MessageWindowService messageWindowService)
        {
            _messageWindowService = messageWindowService;
        }

        /// <summary>
        /// Measures are taken of one object or between two; for more the user is told that this
        /// is not supported, and nothing measured is passed on. A value with no number counts as 0.
        /// </summary>
        public CadMeasureInfo CreateMeasuresInfo(IList<ModelObject> objects, IList<Measure.Value> values)
        {
            if (objects.Count > 2)
            {
                _messageWindowService.ShowWarning(SelroLia.DOCs.Resources.Strings.Messages.MeasuresForMoreThenTwoObjectsNotSupported);
                return new CadMeasureInfo(new List<CadMeasure>(), new List<string>());
            }

            var measures = values.Select(value => new CadMeasure
            {
                Unit = value.Unit?.ToString(),
                Nominal = value.RealValue ?? 0,
            }).ToList();

            var searchStrings = objects.Where(o => o != null).Select(o => o.CreateCADObjectInfo().SearchString).ToList();
            return new CadMeasureInfo(measures, searchStrings);
        }
    }
}
