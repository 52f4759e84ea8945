/*
 * Declares the configuration settings gateway, which creates a captioned, closable control and
 * opens a parameter description selection, with or without an owner handle.
 */
using System;
using SelroLia.PdmFramework.Nomenclature;
using SelroLia.PdmFramework.Structure;

namespace SelroLia.PdmFramework.Product
{
    /// <summary>Визуальная часть рабочего окна, в котором отображаются конфигурации продуктов.</summary>
    public interface IConfigurationSettingsControl
    {
        System.Windows.Forms.Control Control { get; }

        System.Drawing.Icon Icon { get; }

        String Caption { get; }

        void Close();
    }

    /// <summary>API PDMConfigurationSettings</summary>
    public interface IConfigurationSettingsGateway
    {
        IConfigurationSettingsControl CreateControl();
        IParameterDescription SelectParameterDescription();
        IParameterDescription SelectParameterDescription(IntPtr owner);
    }
}
