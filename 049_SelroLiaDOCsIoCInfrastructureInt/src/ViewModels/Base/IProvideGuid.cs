/*
 * Single-member contract for objects that expose an identifying Guid through a read-only property.
 */
using System;
using SelroLia.DOCs.IoC.Infrastructure.Delegates;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.AccessControl;
using SelroLia.DOCs.Model.DataSources;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base
{
    public interface IProvideGuid
    {
        /// <summary>
        /// Получить Guid объекта.
        /// </summary>
        Guid Guid { get; }
    }
}
