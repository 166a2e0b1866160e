/*
 * Three pairing prompts each forward the user's answer to RenbeliaUI. The PIN prompt sends the
 * typed PIN, or an empty string on cancel, and the SSP prompt confirms or rejects with a boolean.
 * The passkey-entry prompt sends its PassKey property, bound through the self-set DataContext, or
 * a negative reply, and clears PassKey either way.
 */
using System.Windows;
using System.Windows.Threading;

using System.Windows.Controls;

using VallaVio;

namespace EasySPP
{
	public partial class UserControl_PairingPIN : UserControl
	{
		public static readonly DependencyProperty RenbeliaUIProperty =
			DependencyProperty.Register("RenbeliaUI", typeof(RenbeliaUI), typeof(UserControl_PairingPIN), new UIPropertyMetadata(null));
		public RenbeliaUI RenbeliaUI
		{
			get { return (RenbeliaUI)GetValue(RenbeliaUIProperty); }
			set { SetValue(RenbeliaUIProperty, value); }
		}

		public UserControl_PairingPIN()
		{
			this.DataContext = this;
			this.InitializeComponent();
		}
		void HandlerLoaded(object sender, RoutedEventArgs e)
		{
		}
		void ButtonConfirmClick(object sender, RoutedEventArgs e)
		{
			RenbeliaUI.Pair_PIN(Pin.Text);
		}
		void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			// Cancel is expressed as an empty PIN; this control sends no separate cancel signal to
			// Pair_PIN.
			RenbeliaUI.Pair_PIN("");
		}

    }
    public partial class UserControl_PairingSSP : UserControl
    {
		public static readonly DependencyProperty RenbeliaUIProperty =
			DependencyProperty.Register("RenbeliaUI", typeof(RenbeliaUI), typeof(UserControl_PairingSSP), new UIPropertyMetadata(null));
		public RenbeliaUI RenbeliaUI
		{
			get { return (RenbeliaUI)GetValue(RenbeliaUIProperty); }
			set { SetValue(RenbeliaUIProperty, value); }
		}

		public UserControl_PairingSSP()
		{
			this.DataContext = this;
			this.InitializeComponent();
		}
		void HandlerLoaded(object sender, RoutedEventArgs e)
		{
		}
		void ButtonConfirmClick(object sender, RoutedEventArgs e)
		{
			RenbeliaUI.Pair_SSP(true);
		}
		void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			RenbeliaUI.Pair_SSP(false);
		}
	}
    public partial class UserControl_PairingSspEnter : UserControl
    {
		public static readonly DependencyProperty RenbeliaUIProperty =
			DependencyProperty.Register("RenbeliaUI", typeof(RenbeliaUI), typeof(UserControl_PairingSspEnter), new UIPropertyMetadata(null));
		public RenbeliaUI RenbeliaUI
		{
			get { return (RenbeliaUI)GetValue(RenbeliaUIProperty); }
			set { SetValue(RenbeliaUIProperty, value); }
		}

		/// <summary>
		/// Starts as an empty string and is reset to one after every confirm or cancel.
		/// </summary>
		public static readonly DependencyProperty PassKeyProperty =
			DependencyProperty.Register("PassKey", typeof(string), typeof(UserControl_PairingSspEnter), new UIPropertyMetadata(""));
		public string PassKey
		{
			get { return (string)GetValue(PassKeyProperty); }
			set { SetValue(PassKeyProperty, value); }
		}

		public UserControl_PairingSspEnter()
		{
			this.DataContext = this;
			this.InitializeComponent();
		}
		void HandlerLoaded(object sender, RoutedEventArgs e)
		{
		}
		void ButtonConfirmClick(object sender, RoutedEventArgs e)
		{
			RenbeliaUI.UserPassKeyReply(PassKey);
			// Cleared after the reply so a later passkey request does not show the previous entry.
			PassKey = "";
		}
		void ButtonCancelClick(object sender, RoutedEventArgs e)
		{
			RenbeliaUI.UserPassKeyNegativeReply();
			PassKey = "";
		}
	}
}
