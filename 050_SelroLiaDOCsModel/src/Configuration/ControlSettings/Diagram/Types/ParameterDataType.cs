/*
 * Lists a parameter's data kind; None is 0, so an unset field holds None.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration.ControlSettings.Diagram.Types
{
    public enum ParameterDataType
    {
        None,
        Numeric,
        DateTime,
        String
    }
}
