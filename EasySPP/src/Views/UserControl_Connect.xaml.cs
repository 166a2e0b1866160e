/*
 * Hosts the device-connection view: the button handlers pass the Entry selected in DevicesGrid to
 * RenbeliaUI.Connect, start RenbeliaUI.Scan, and replace a row's valid LinkKey with a new one. The
 * control is its own DataContext, so XAML bindings reach RenbeliaUI. A Reference markup extension
 * subclass resolves named elements at runtime but yields null in the designer.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Markup;
using System.ComponentModel;

using System.Windows.Controls;

using VallaVio;

namespace EasySPP
{
	public partial class UserControl_Connect : UserControl
	{
		// Renbelia Dependancy Property
		public static readonly DependencyProperty RenbeliaUIProperty =
		DependencyProperty.Register("RenbeliaUI", typeof(RenbeliaUI), typeof(UserControl_Connect), new UIPropertyMetadata(null));
		/// <summary>
		/// Supplied from outside through the dependency property; the button handlers dereference
		/// it, so it must be set before any of them runs.
		/// </summary>
		public RenbeliaUI RenbeliaUI
		{
			get { return (RenbeliaUI)GetValue(RenbeliaUIProperty); }
			set { SetValue(RenbeliaUIProperty, value); }
		}
		public UserControl_Connect()
		{
			// Pointing DataContext at the control itself lets bindings declared in the XAML reach
			// RenbeliaUI and the other properties directly.
			this.DataContext = this;
			this.InitializeComponent();
		}
		void HandlerLoaded(object sender, RoutedEventArgs e)
		{
		}
		void ClickConnect(object sender, RoutedEventArgs e)
		{
			// The 'as' cast yields null when nothing is selected or the item is not an Entry, and
			// then no connect is attempted.
			Entry device = DevicesGrid.SelectedItem as Entry;
			if (device != null)
				RenbeliaUI.Connect(device);
		}
		void ClickScan(object sender, RoutedEventArgs e)
		{
			RenbeliaUI.Scan();
		}
        void ButtonClearClick(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is taken as the row's Entry, which identifies the
            // device whose key is cleared.
            Entry device = (sender as Button).DataContext as Entry;
            // Only a key whose isValid is true is replaced with a newly constructed LinkKey; other
            // keys are left untouched.
            if (device.LinkKey.isValid)
            {
                device.LinkKey = new LinkKey();
            }
        }
    }

    /// <summary>
    /// ContentProperty lets XAML give the element name as element content, which is stored in Name.
    /// </summary>
    [ContentProperty("Name")]
    // This isn't possible to create from XAML without defining this subclass:
    public class Reference : System.Windows.Markup.Reference { 
        // Default constructor:
        public Reference() : base() {}

        // Parameterized constructor
        public Reference(string name): base(name) {}

        public override object ProvideValue(IServiceProvider serviceProvider) {
            IProvideValueTarget pvt = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;
            if (pvt != null) {
                DependencyObject d = pvt.TargetObject as DependencyObject;
                // Outside design mode, or when no target object is available, the base class
                // resolves the name as usual.
                if ((d != null) && DesignerProperties.GetIsInDesignMode(d)) {
                    // if in design mode, skip loading element
                    return null;
                }
            }
            return base.ProvideValue(serviceProvider);
        }
    }
}
