using System.Windows;

namespace EasySPP
{
    public partial class App : Application
    {
    }
}
