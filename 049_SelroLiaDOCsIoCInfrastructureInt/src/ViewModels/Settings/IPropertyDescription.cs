/*
 * Describes one settings property by id, description, page and visibility, with separate calls to
 * apply and to provide its value.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Settings
{
    public interface IPropertyDescription
    {
        void ApplyValue();
        void ProvideValue();

        String Description { get; set; }
        String Id { get; }
        String Page { get; set; }
        Boolean IsVisible { get; }
    }
}
