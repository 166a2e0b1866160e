/*
 * Connects the window to one RenbeliaUI: it becomes the DataContext, button handlers call its
 * methods, and its events write the status bar, packet log, received text and detected port. Every
 * change of its State property runs ShowState, which enables or disables the panels and puts the
 * control for that state into StateView, so the UI follows the state rather than the clicks.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Win32;

namespace EasySPP
{
    public partial class MainWindow : Window
    {
        private readonly RenbeliaUI Renbelia = new RenbeliaUI();

        public MainWindow()
        {
            this.DataContext = Renbelia;
            this.InitializeComponent();

            Renbelia.updateStatusBar += (message) => { Status.Text = message; };
            Renbelia.LogMessage += Log;
            Renbelia.ReceiveCharacters += (c) => { Received.AppendText(Encoding.ASCII.GetString(c)); Received.ScrollToEnd(); };
            Renbelia.AutoDetectEvent += (port) => { Ports.SelectedItem = port; Status.Text = "Renbelia found on " + port; };
            DependencyPropertyDescriptor.FromProperty(RenbeliaUI.StateProperty, typeof(RenbeliaUI)).AddValueChanged(Renbelia, (sender, e) => ShowState());

            Ports.ItemsSource = SerialPort.GetPortNames();
            Ports.SelectedIndex = 0;
            // Called once by hand, since the value-changed handler reports only later changes.
            ShowState();
        }

        // the control that fits the state, and what may be used in it
        private void ShowState()
        {
            string s = Renbelia.State;
            // In "Scanning", for example, ports, baud rate and data are off, commands are on, and
            // StateView gets a UserControl_Progress.
            PortPanel.IsEnabled = s == "None";
            ChangeBaudrateButton.IsEnabled = s == "Init";
            CommandPanel.IsEnabled = s != "None" && s != "Checking" && s != "Initializing";
            DataPanel.IsEnabled = s == "Connected";

            // Each state change builds a new control; states with no control, such as "Connected"
            // or "None", empty the view.
            if (s == "Init")
                StateView.Content = new UserControl_Init { RenbeliaUI = Renbelia };
            else if (s == "Idle")
                StateView.Content = new UserControl_Connect { RenbeliaUI = Renbelia };
            else if (s == "Scanning")
                StateView.Content = new UserControl_Progress { RenbeliaUI = Renbelia };
            else if (s == "PairingPIN")
                StateView.Content = new UserControl_PairingPIN { RenbeliaUI = Renbelia };
            else if (s == "PairingSSP")
                StateView.Content = new UserControl_PairingSSP { RenbeliaUI = Renbelia };
            else if (s == "PairingSspEnter")
                StateView.Content = new UserControl_PairingSspEnter { RenbeliaUI = Renbelia };
            else
                StateView.Content = null;
        }

        private void Log(string prefix, string name, List<string> p, List<string> g, List<string> u)
        {
            // Null lists count as empty and g is not logged: p ["A"] and u ["B"] after prefix "TX"
            // and name "N" give "TX N  A; B".
            var fields = (p ?? new List<string>()).Concat(u ?? new List<string>());
            PacketLog.Items.Add(prefix + " " + name + "  " + string.Join("; ", fields));
            PacketLog.ScrollIntoView(PacketLog.Items[PacketLog.Items.Count - 1]);
        }

        void ClickAutoDetect(object sender, RoutedEventArgs e)
        {
            // Probes every port present now; a find comes back through AutoDetectEvent, which
            // selects that port.
            Renbelia.Check(SerialPort.GetPortNames().ToList());
        }

        void ClickSelect(object sender, RoutedEventArgs e)
        {
            if (Ports.SelectedItem != null)
                Renbelia.Select((string)Ports.SelectedItem);
        }

        void ClickChangeBaudrate(object sender, RoutedEventArgs e)
        {
            Renbelia.ChangeBaudrate();
        }

        void ClickAbout(object sender, RoutedEventArgs e)
        {
            new About { Owner = this }.ShowDialog();
        }

        void ClickSend(object sender, RoutedEventArgs e)
        {
            Renbelia.Send(Encoding.ASCII.GetBytes(SendText.Text));
        }

        void ClickSendFile(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog();
            // ShowDialog returns bool?, so == true treats a cancel (false or null) as no file.
            if (dialog.ShowDialog(this) == true)
                Renbelia.Send(dialog.FileName);
        }

        void ClickRssi(object sender, RoutedEventArgs e)
        {
            int rssi;
            Rssi.Text = Renbelia.GetRSSI(out rssi) ? rssi + " dBm" : "(none)";
        }

        void ClickDisconnect(object sender, RoutedEventArgs e)
        {
            Renbelia.Disconnect();
        }

        void ClickExecute(object sender, RoutedEventArgs e)
        {
            byte[] command;
            // An empty field also fails: "" splits to one empty part, which byte.Parse rejects;
            // "1G" gives FormatException, "100" OverflowException, and nothing is sent.
            try
            {
                command = HexEncoding.GetBytes(Command.Text);
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                Status.Text = "Command: hex bytes separated by ':'";
                return;
            }
            // IsChecked is bool?, so an indeterminate box counts as unchecked.
            Renbelia.ExecuteCommand(command, AddLength.IsChecked == true);
        }

        void WindowClosing(object sender, CancelEventArgs e)
        {
            Renbelia.Close();
        }
    }
}
