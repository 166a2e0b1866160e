using System.Windows.Controls;

namespace EasySPP
{
    // Shows the ComponentData in its DataContext
    public partial class LicenseTab : TabItem
    {
        /// <summary>
        /// No content is set here; everything comes from the XAML bindings.
        /// </summary>
        public LicenseTab()
        {
            this.InitializeComponent();
        }
    }
}
