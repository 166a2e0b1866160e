/*
 * Dialog for one channel number: OK accepts only whole numbers 1 to 30, stores it in Channel and
 * closes with DialogResult true; otherwise the text box gets focus again.
 */
using System.Windows;

namespace EasySPP
{
    public partial class Window_ChannelSelection : Window
    {
        public int Channel { get; private set; }

        public Window_ChannelSelection()
        {
            this.InitializeComponent();
        }

        void ClickOk(object sender, RoutedEventArgs e)
        {
            int channel;
            if (!int.TryParse(ChannelText.Text, out channel) || channel < 1 || channel > 30)
            {
                ChannelText.Focus();
                return;
            }
            Channel = channel;
            DialogResult = true;
        }
    }
}
