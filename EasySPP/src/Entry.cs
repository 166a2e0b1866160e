/*
 * Holds one remote device's address, name, link key and channels for both serialization and WPF
 * binding: every property is a DataMember, and every setter stores its value, then raises
 * PropertyChanged with that property's name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using VallaVio;

namespace EasySPP
{
    // A remote device as RenbeliaUI lists, connects and saves it
    [DataContract]
    public class Entry : INotifyPropertyChanged
    {
        private BdAddress _BdAddr;
        private string _Name;
        private LinkKey _LinkKey;
        private List<byte> _Channels;

        [DataMember]
        public BdAddress BdAddr { get { return _BdAddr; } set { _BdAddr = value; Changed("BdAddr"); } }
        [DataMember]
        public string Name { get { return _Name; } set { _Name = value; Changed("Name"); } }
        [DataMember]
        public LinkKey LinkKey { get { return _LinkKey; } set { _LinkKey = value; Changed("LinkKey"); } }
        [DataMember]
        public List<byte> Channels { get { return _Channels; } set { _Channels = value; Changed("Channels"); } }

        /// <summary>
        /// Without a key the device gets a default-constructed LinkKey.
        /// </summary>
        public Entry(BdAddress BdAddr, string Name) : this(BdAddr, Name, new LinkKey()) { }

        public Entry(BdAddress BdAddr, string Name, LinkKey LinkKey)
        {
            this.BdAddr = BdAddr;
            this.Name = Name;
            this.LinkKey = LinkKey;
            // Channels starts as an empty list rather than null; these setter calls also raise
            // PropertyChanged, though a new object has no subscribers yet.
            Channels = new List<byte>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Changed(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
