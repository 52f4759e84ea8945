/*
 * Exposes a parameterless AfterReset event, so subscribers receive no details about what was reset
 * and must keep their own reference to the source.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Legacy;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.AccessControl;
using SelroLia.DOCs.Model.Permissions;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface ISuportObjectResetEvent
    {
        event Action AfterReset;
    }
}
