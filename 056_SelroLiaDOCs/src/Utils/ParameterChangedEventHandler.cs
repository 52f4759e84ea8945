/*
 * Event signature for parameter changes, used by IDependency.ParameterChanged.
 */
using System;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Utils
{
    public delegate void ParameterChangedEventHandler(Object sender, ParameterChangedEventArgs args);
}
