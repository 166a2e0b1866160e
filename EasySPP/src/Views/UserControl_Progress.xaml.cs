/*
 * Shows scan progress and offers an abort button forwarding to RenbeliaUI.ScanAbort; like the
 * other views it is its own DataContext and receives RenbeliaUI through a dependency property.
 */
using System.Windows;
using System.Windows.Threading;

using System.Windows.Controls;

using VallaVio;

namespace EasySPP
{
	public partial class UserControl_Progress : UserControl
	{
		public static readonly DependencyProperty RenbeliaUIProperty =
			DependencyProperty.Register("RenbeliaUI", typeof(RenbeliaUI), typeof(UserControl_Progress), new UIPropertyMetadata(null));
		public RenbeliaUI RenbeliaUI
		{
			get { return (RenbeliaUI)GetValue(RenbeliaUIProperty); }
			set { SetValue(RenbeliaUIProperty, value); }
		}
		public UserControl_Progress()
		{
			this.DataContext = this;
			this.InitializeComponent();
		}
        void ClickAbort(object sender, RoutedEventArgs e)
        {
            RenbeliaUI.ScanAbort();
        }
    }
}
