/*
 * Plain holder: every property has a public setter and no checks, so it holds whatever values
 * callers assign.
 */
namespace VallaVio
{
    // EEPROM parameters of a module
    public class RenbeliaDevice
    {
        public string Name { get; set; }
        public byte DeviceAddress { get; set; }
        public byte EepromSize { get; set; }
        public byte NumberOfWritableInWriteCycle { get; set; }
        public byte MaximumBytesPerWriteCycle { get; set; }
        public byte AddressBitLength { get; set; }
    }
}
