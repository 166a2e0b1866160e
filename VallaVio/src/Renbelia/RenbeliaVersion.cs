/*
 * The subclasses differ only in the number Version reports (202, 203, 500, 501, or 0 for unknown);
 * all other behaviour is shared here. Init stores the RenbeliaHci that READ_BD_ADDR and ToEeprom
 * call through, so it must run before them.
 */
namespace VallaVio
{
    // Features that depend on the firmware of the module (see RenbeliaHci.Select)
    public abstract class RenbeliaVersion
    {
        // EEPROM address of the BD address that the module takes at reset
        public const ushort BdAddressInEeprom = 0x0000;

        protected RenbeliaHci Hci = null;

        public abstract int Version { get; }

        // most bytes one TCU_SPP_DATA_TRANSFER_REQ carries
        public int MaxDataLength { get { return 512; } }

        public RenbeliaError Init(RenbeliaHci Hci)
        {
            this.Hci = Hci;

            // If I2C enabling fails its error is returned and EEPROM write enabling is not tried;
            // otherwise the result of that second step is returned.
            RenbeliaError e = Hci.TCU_HCI_M2_BTL_SET_I2C_ENABLE();
            if (!e.Code)
                return e;

            return Hci.TCU_HCI_M2_BTL_EEPROM_WRITE_ENABLE();
        }

        public RenbeliaError READ_BD_ADDR(out BdAddress BdAddr)
        {
            return Hci.TCU_HCI_READ_BD_ADDR(out BdAddr);
        }

        public RenbeliaError ToEeprom(BdAddress Address)
        {
            // Writes the address bytes at BdAddressInEeprom; the result is the HCI call's error
            // value.
            return Hci.TCU_HCI_M2_GENERAL_WRITE_EEPROM(BdAddressInEeprom, Address.Data);
        }
    }

    public class Renbelia_V202 : RenbeliaVersion
    {
        public override int Version { get { return 202; } }
    }

    public class Renbelia_V203 : RenbeliaVersion
    {
        public override int Version { get { return 203; } }
    }

    public class Renbelia_V500 : RenbeliaVersion
    {
        public override int Version { get { return 500; } }
    }

    public class Renbelia_V501 : RenbeliaVersion
    {
        public override int Version { get { return 501; } }
    }

    public class Renbelia_Unknown : RenbeliaVersion
    {
        public override int Version { get { return 0; } }
    }
}
