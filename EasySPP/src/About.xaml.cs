/*
 * Fills an About window with the program's assembly details and with the license text of two
 * bundled third-party components. The Informations constructor reads the entry assembly's
 * attributes, and the window copies those values into its labels once. Each component's name,
 * link, license name and resource text go into its own ComponentData, which becomes the
 * DataContext of one tab. The file also holds a data-contract settings snapshot built from a
 * RenbeliaUI object, and a checkable list item with a header, a byte parameter and a bindable
 * Checked flag.
 */
using System;
using System.Diagnostics;
using System.Deployment.Application;
using System.Text;


using System.Windows;
using System.Windows.Controls;

using EasySPP.Properties;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace EasySPP
{
    /// <summary>
    /// Interaktionslogik für About.xaml
    /// </summary>
    public partial class About : Window
    {
        public About()
        {
            // The DataContext is set before InitializeComponent, so XAML bindings with no explicit
            // source resolve against this window as soon as it loads.
            this.DataContext = this;

            InitializeComponent();

            // The labels copy the values once, so any later change to the Informations object does
            // not reach them.
            Informations inform = new Informations();

            LabelTitle.Content = inform.Title;
            LabelCompany.Content = inform.Company;
            LabelCopyright.Content = inform.Copyright;
            LabelTrademark.Content = inform.Trademark;
            LabelDescription.Content = inform.Description;
            LabelVersion.Content = inform.Version;

            // Each component gets its own ComponentData, assigned as the DataContext of a single
            // tab so that tab's bindings read only that component. GetString returns null for a
            // missing resource key, and the license text is then empty.
            ComponentData StatelessLicense = new ComponentData();
            StatelessLicense.ComponentName = "stateless - A C# Hierarchical State Machine";
            StatelessLicense.ComponentHttp = "http://code.google.com/p/stateless/";
            StatelessLicense.ComponentLicense = "Apache License 2.0";
            StatelessLicense.ComponentText = Properties.Resources.ResourceManager.GetString("Apache_License_2_0");
            TabStateless.DataContext = StatelessLicense;

            ComponentData LicenseWPFDynamicDataDisplay = new ComponentData();
            LicenseWPFDynamicDataDisplay.ComponentName = "WPF Dynamic Data Display";
            LicenseWPFDynamicDataDisplay.ComponentHttp = "http://dynamicdatadisplay.codeplex.com/";
            LicenseWPFDynamicDataDisplay.ComponentLicense = "Microsoft Reciprocal License (Ms-RL)";
            LicenseWPFDynamicDataDisplay.ComponentText = Properties.Resources.ResourceManager.GetString("License_WPFDynamicDataDisplay");
            TabWPFDynamicDataDisplay.DataContext = LicenseWPFDynamicDataDisplay;
            
        }
    }


    /// <summary>
    /// Every property defaults to an empty string, so a value stays empty when its assembly
    /// attribute is absent or there is no entry assembly.
    /// </summary>
    public class Informations : DependencyObject
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(Informations), new UIPropertyMetadata(""));

        public static readonly DependencyProperty CompanyProperty =
            DependencyProperty.Register("Company", typeof(string), typeof(Informations), new UIPropertyMetadata(""));

        public static readonly DependencyProperty CopyrightProperty =
            DependencyProperty.Register("Copyright", typeof(string), typeof(Informations), new UIPropertyMetadata(""));

        public static readonly DependencyProperty TrademarkProperty =
            DependencyProperty.Register("Trademark", typeof(string), typeof(Informations), new UIPropertyMetadata(""));

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(Informations), new UIPropertyMetadata(""));

        public static readonly DependencyProperty VersionProperty =
            DependencyProperty.Register("Version", typeof(string), typeof(Informations), new UIPropertyMetadata(""));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Company
        {
            get { return (string)GetValue(CompanyProperty); }
            set { SetValue(CompanyProperty, value); }
        }

        public string Copyright
        {
            get { return (string)GetValue(CopyrightProperty); }
            set { SetValue(CopyrightProperty, value); }
        }

        public string Trademark
        {
            get { return (string)GetValue(TrademarkProperty); }
            set { SetValue(TrademarkProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public string Version
        {
            get { return (string)GetValue(VersionProperty); }
            set { SetValue(VersionProperty, value); }
        }

        public Informations()
        {
            // GetEntryAssembly returns null when there is no managed entry point, and all
            // properties then keep their empty defaults.
            System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
            if (entry == null) return;
            object[] attributs = entry.GetCustomAttributes(true);
            if (attributs == null) return;
            // Attributes are matched by the string form of TypeId, which for a plain Attribute is
            // its type's full name. Unmatched attributes are only written to the trace output. If
            // an attribute kind appears more than once, the last one read wins.
            foreach (Attribute capacite in attributs)
            {
                if (capacite.TypeId.ToString().Equals("System.Reflection.AssemblyTitleAttribute")) Title = ((System.Reflection.AssemblyTitleAttribute)capacite).Title;
                else if (capacite.TypeId.ToString().Equals("System.Reflection.AssemblyCompanyAttribute")) Company = ((System.Reflection.AssemblyCompanyAttribute)capacite).Company;
                else if (capacite.TypeId.ToString().Equals("System.Reflection.AssemblyCopyrightAttribute")) Copyright = ((System.Reflection.AssemblyCopyrightAttribute)capacite).Copyright;
                else if (capacite.TypeId.ToString().Equals("System.Reflection.AssemblyTrademarkAttribute")) Trademark = ((System.Reflection.AssemblyTrademarkAttribute)capacite).Trademark;
                else if (capacite.TypeId.ToString().Equals("System.Reflection.AssemblyDescriptionAttribute")) Description = ((System.Reflection.AssemblyDescriptionAttribute)capacite).Description;
                else if (capacite.TypeId.ToString().Equals("System.Reflection.AssemblyFileVersionAttribute")) Version = ((System.Reflection.AssemblyFileVersionAttribute)capacite).Version;
                else System.Diagnostics.Trace.WriteLine(capacite.TypeId.ToString());
            }
            if (ApplicationDeployment.IsNetworkDeployed)
                Version = ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
        }
    }

    /// <summary>
    /// This is a plain holder with no change notification, so its values must be set before it is
    /// assigned as a DataContext, as the About constructor does.
    /// </summary>
    class ComponentData
    {
        string _name;
        string _http;
        string _license;
        string _text;
        public string ComponentName { get { return _name; } set { _name = value; } }
        public string ComponentHttp { get { return _http; } set { _http = value; } }
        public string ComponentLicense { get { return _license; } set { _license = value; } }
        public string ComponentText { get { return _text; } set { _text = value; } }
    }

    /// <summary>
    /// DataContractSerializer reads and writes only the fields marked DataMember, so a new setting
    /// needs that attribute to persist.
    /// </summary>
    [DataContract]
    public class RenbeliaProperties
    {
        public RenbeliaProperties() { }
        /// <summary>
        /// Five settings are copied from data. Reserved is not copied and keeps its default of
        /// false.
        /// </summary>
        public RenbeliaProperties(RenbeliaUI data)
        {
            DeviceName = data.DeviceName;
            ClassOfDevice = data.ClassOfDevice;
            AllowIncoming = data.AllowIncoming;
            IsDiscoverable = data.IsDiscoverable;
            GpioControl = data.GpioControl;
        }

        [DataMember]
        public string DeviceName;

        [DataMember]
        public string ClassOfDevice;

        [DataMember]
        public bool AllowIncoming;

        [DataMember]
        public bool IsDiscoverable;

        [DataMember]
        public bool Reserved;

        [DataMember]
        public bool GpioControl;

    }

    /// <summary>
    /// Only Checked is a dependency property, so bindings see its changes. Header and Parameter are
    /// plain fields that need to be set before the item is displayed.
    /// </summary>
    public class CheckedItem : DependencyObject
    {
        string _header;
        byte _param;

        public static readonly DependencyProperty CheckedProperty =
            DependencyProperty.Register("Checked", typeof(bool), typeof(CheckedItem), new UIPropertyMetadata(false));

        public string Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public byte Parameter
        {
            get { return _param; }
            set { _param = value; }
        }

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }
    }
}
