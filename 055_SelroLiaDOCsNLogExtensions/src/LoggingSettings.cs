namespace SelroLia.DOCs.NLog.Extensions
{
  using System;
  using System.Runtime.Serialization;
  using System.Xml.Serialization;

  using SelroLia.DOCs.ShellExtension;
  #region Сериализуемый класс LoggingSettings
  /// <summary>
  /// Settings for audit logging; disposing releases the impersonation held in Impersonation, but
  /// not ImpersonationSettings.
  /// </summary>
  [Serializable]
  [DataContract()]
  public class LoggingSettings : IDisposable
  {
    /// <summary>
    /// Binary serialization skips both backing fields, while data contract and XML serialization
    /// save ImpersonationSettings through its property and skip Impersonation.
    /// </summary>
    [NonSerialized]
    private ImpersonationSettings _impersonationSettings;
    [NonSerialized]
    private Impersonation _Impersonation;
    private bool alreadyDisposed = false;
    // Имя файла конфигурации NLog
    [DataMember(Order = 1, EmitDefaultValue = false)]
    [XmlAttribute("configFile")]
    public virtual string ConfigFile { get; set; }

    // Имя регистратора
    [DataMember(Order = 2, EmitDefaultValue = false)]
    [XmlAttribute("loggerName")]
    public virtual string LoggerName { get; set; } = "NLogHelper";

    // Папка с журналами аудита
    [DataMember(Order = 3, EmitDefaultValue = false)]
    [XmlAttribute("logFolder")]
    public virtual string Folder { get; set; }

    // Параметры вызова
    [DataMember(Order = 4, EmitDefaultValue = false)]
    public virtual ImpersonationSettings ImpersonationSettings
    {
      get => _impersonationSettings;
      set => _impersonationSettings = value;
    }

    // Объект вызова
    [IgnoreDataMember]
    [XmlIgnore]
    public virtual Impersonation Impersonation
    {
      get => _Impersonation;
      set => _Impersonation = value;
    }

    // Логи хранятся в сетевом ресурсе
    public bool IsNetworkResource => !(ImpersonationSettings is null) && !string.IsNullOrEmpty(ImpersonationSettings.Server);
    #region IDisposable
    // Защищенный метод вызывается из метода Dispose или из финализатора
    protected virtual void Dispose(bool disposing)
    {
      // Проверим, чтобы Dispose был вызван единожды
      if (!alreadyDisposed)
      {
        // Проверим источник вызова - не из финализатора
        if (disposing)
        {
          // Only on an explicit Dispose, since the finalizer path must not touch other managed
          // objects.
          Impersonation?.Dispose();
          Impersonation = null;
        }
        // Set on both paths, so any later call does nothing.
        alreadyDisposed = true;
      }
    }

    // Вызов этого метода должен освобождать все занятые ресурсы
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
  #endregion Сериализуемый класс LoggingSettings
}
