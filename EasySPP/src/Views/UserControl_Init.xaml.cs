/*
 * Lets the user set a device address and start initialisation: on load the current
 * RenbeliaUI.Address fills the masked box DA, and on click a completely entered mask replaces the
 * address before RenbeliaUI.Init runs with the EEPROM checkbox state.
 */
using System.Windows;
using System.Windows.Threading;

using System.Windows.Controls;

using VallaVio;

namespace EasySPP
{
    public partial class UserControl_Init : UserControl
    {
		public static readonly DependencyProperty RenbeliaUIProperty =
			DependencyProperty.Register("RenbeliaUI", typeof(RenbeliaUI), typeof(UserControl_Init), new UIPropertyMetadata(null));
		public RenbeliaUI RenbeliaUI
		{
			get { return (RenbeliaUI)GetValue(RenbeliaUIProperty); }
			set { SetValue(RenbeliaUIProperty, value); }
		}

		public UserControl_Init()
		{
			this.DataContext = this;
			this.InitializeComponent();
		}
		void HandlerLoaded(object sender, RoutedEventArgs e)
		{
			if (RenbeliaUI.Address != null)
				DA.Text = RenbeliaUI.Address.ToString();
		}
		void ClickInit(object sender, RoutedEventArgs e)
		{
			bool updateEeprom = false;
			// IsChecked is nullable, so comparing with true treats both unchecked and
			// indeterminate as false.
			if(CheckBoxUpdateInEeprom.IsChecked == true)
				updateEeprom = true;
			if (DA.MaskCompleted)
				RenbeliaUI.Address = new BdAddress(DA.Text);
			RenbeliaUI.Init(updateEeprom);
		}
	}
}
