using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Model.Logging;

/// <summary>
/// Схема дополнительных элементов XML-описания типа события <c>Connect</c>(=1), <c>Disconnect</c>(=3), <c>Rejected</c>(=4).
/// </summary>
[XmlRoot("SessionEvent")]
[XmlInclude(typeof(SessionEventBaseXmlDescription))]
[XmlInclude(typeof(SessionEventLoginFailedXmlDescription))]
public class SessionEventBaseXmlDescription : IInternalStateDump
{
    /// <summary>
    /// Внутренний конструктор для того, чтобы нельзя было извне сгенерировать объект этого класса.
    /// </summary>
    internal SessionEventBaseXmlDescription()
    {
    }

    /// <summary>
    /// Адрес клиента.
    /// </summary>
    [XmlAttribute("ClientAddress")]
    public string? ClientAddress { get; set; }

    /// <summary>
    /// Сообщение.
    /// </summary>
    [XmlAttribute("Message")]
    public string? Message { get; set; }

    /// <inheritdoc cref="SessionEventLoginFailedXmlDescription.GetDump()"/>
    public virtual string GetDump()
    {
        // The derived class builds on this string, so its format is part of the derived dump's
        // output.
        return $"Type: {GetType().Name}; Message = {Message}; ClientAddress = {ClientAddress}";
    }
}

/// <summary>
/// Схема дополнительных элементов XML-описания типа события <c>Login failed</c>(=2).
/// </summary>
[XmlRoot("SessionEvent")]
public class SessionEventLoginFailedXmlDescription : SessionEventBaseXmlDescription
{
    /// <summary>
    /// Внутренний конструктор для того, чтобы нельзя было извне сгенерировать объект этого класса.
    /// </summary>
    internal SessionEventLoginFailedXmlDescription()
    {
    }

    /// <summary>
    /// Признак использования Windows-аутентификации.
    /// </summary>
    [XmlAttribute("WindowsAuthentication")]
    public bool WindowsAuthentication { get; set; }

    /// <summary>
    /// Логин.
    /// </summary>
    [XmlAttribute("Login")]
    public string? Login { get; set; }

    /// <summary>
    /// Пароль.
    /// </summary>
    [XmlAttribute("Password")]
    public string? Password { get; set; }

    /// <summary>
    /// Хост.
    /// </summary>
    [XmlAttribute("Host")]
    public string? Host { get; set; }

    /// <summary>
    /// Версия контракта взаимодействия.
    /// </summary>
    [XmlAttribute("ContractVersion")]
    public int ContractVersion { get; set; }

    /// <summary>
    /// Версия клиента.
    /// </summary>
    [XmlAttribute("ClientVersion")]
    public string? ClientVersion { get; set; }

    /// <summary>
    /// Sid пользователя.
    /// </summary>
    [XmlAttribute("Sid")]
    public string? Sid { get; set; }

    /// <summary>
    /// Уникальный идентификатор рабочей конфигурации.
    /// </summary>
    [XmlAttribute("ConfigurationGuid")]
    public Guid ConfigurationGuid { get; set; }

    /// <summary>
    /// Признак того, что запрос был через веб-сервер (а не через AppClient).
    /// </summary>
    [XmlAttribute("IsWebServer")]
    public bool IsWebServer { get; set; }

    /// <inheritdoc cref="IInternalStateDump.GetDump()"/>
    public override string GetDump()
    {
        // The base dump is taken first and appended at the end, after a line break, so base fields
        // follow the derived ones.
        string base_dump = base.GetDump();

        // The segments are joined with nothing between them, so each label starts right after the
        // previous value.
        return $"Type: {GetType().Name}" +
               $"WindowsAuthentication: {WindowsAuthentication}" +
               $"Login: {Login}" +
               $"Password: {(Password == null ? null : "***")}" +
               $"Host: {Host}" +
               $"ContractVersion: {ContractVersion}" +
               $"ClientVersion: {ClientVersion}" +
               $"Sid: {Sid}" +
               $"ConfigurationGuid: {ConfigurationGuid}" +
               $"IsWebServer: {IsWebServer}" +
               $"{Environment.NewLine}Base dump: {base_dump}";
    }
}
