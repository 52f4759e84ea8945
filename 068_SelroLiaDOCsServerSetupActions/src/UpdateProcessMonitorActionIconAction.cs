using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.ServerSetup.Actions;

/// <summary>
/// Добавляет иконку для действий процесса в мониторинге
/// </summary>
public class UpdateProcessMonitorActionIconAction : SetupAction
{
    public override bool Visible => false;

    public override string ActionComment =>
        ServerResources.Strings.Texts.UpdateProcessMonitorActionIconAction;

    protected override void Run(Database.DatabaseSession session)
    {
        // Adds a custom icon to the "Действия процесса" folder in the settings of three process
        // monitor chart views.
        DatabaseGateway database = session.Database;
        
        // Параметры представления ProcessMonitorByProcessesView для графика действий процесса
        int interfaceId = UpdateSettingHelper.GetInterfaceId(database, SettingParameterNameType.Interface,
            "SelroLia.DOCs.Client.ViewModels.Processes.ProcessMonitor.TimeChartProcessMonitorByProcessesViewModel");
        
        // Выполнить изменения, если запись найдена
        if (interfaceId != -1)
            UpdateSettingHelper.ReplaceSubstringInSettingsData(database, interfaceId, _original, _replacement, _required);
            
        // Параметры представления ProcessMonitorByObjectsView для графика действий процесса
        interfaceId = UpdateSettingHelper.GetInterfaceId(database, SettingParameterNameType.Interface,
            "SelroLia.DOCs.Client.ViewModels.Processes.ProcessMonitor.TimeChartProcessMonitorByObjectsViewModel");
        
        // Выполнить изменения, если запись найдена 
        if (interfaceId != -1)
            UpdateSettingHelper.ReplaceSubstringInSettingsData(database, interfaceId, _original, _replacement, _required);
            
        // Параметры представления ProcessMonitorByExecutorsView для графика действий процесса
        interfaceId = UpdateSettingHelper.GetInterfaceId(database, SettingParameterNameType.Interface,
            "SelroLia.DOCs.Client.ViewModels.Processes.ProcessMonitor.TimeChartProcessMonitorByExecutorsViewModel");
        
        // Выполнить изменения, если запись найдена
        if (interfaceId != -1)
            UpdateSettingHelper.ReplaceSubstringInSettingsData(database, interfaceId, _original, _replacement, _required);
    }
    
    /// <summary>
    /// Строка изменений параметров представления графика действия
    /// </summary>
    private readonly string _original = "UserFolderName=\"Действия процесса\"";
    
    /// <summary>
    /// Строка вставки иконки для папки с действиями процесса
    /// </summary>
    private readonly string _replacement = "UserFolderName=\"Действия процесса\" CustomIconGuid=\"7e0c1ed2-c482-4d1b-88f3-4c25dc6dab7d\"";
    
    /// <summary>
    /// Строка проверки наличия в тексте замены в виде подстроки
    /// </summary>
    private readonly string _required = "CustomIconGuid";
}
