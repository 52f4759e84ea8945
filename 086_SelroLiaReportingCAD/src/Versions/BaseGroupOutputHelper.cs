/*
 * Abstract base for the group-form output helpers. DataHelper casts the generator's Helper with
 * "as", so it is null when the helper is not a BaseGroupGeneratorHelper.
 */
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Model2D;
using SelroLia.Model.Model2D.Base;
using SelroLia.Reporting;
using SelroLia.Reporting.Bom;
using SelroLia.Reporting.CAD.Output;
using BomObject = SelroLia.Model.Model2D.BOMObject;

namespace SelroLia.Reporting.CAD.Versions
{
    public abstract class BaseGroupOutputHelper : OutputHelper
    {
        public BaseGroupOutputHelper(BomGenerator generator) : base(generator)
        {
        }

        public BaseGroupGeneratorHelper DataHelper => Generator.Helper as BaseGroupGeneratorHelper;
    }
}
