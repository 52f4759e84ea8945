using System.Windows;

namespace SelroLia.DOCs.DbObfuscatorUI
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
