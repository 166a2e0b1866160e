/*
 * Builds an SPP connect request. The payload holds the device address, a baud-rate code, 0x16
 * followed by five bytes the constructor does not write, 0x01, and the server channel. The full
 * constructor then adds a bonding flag, followed by the link key when that key is valid. The short
 * constructor omits the bonding flag and always uses code 0x07.
 */
using System;
using System.Collections.Generic;

namespace VallaVio
{
	public class TCU_SPP_CONNECT_REQ : SppPacket
	{
		BdAddress Bd_Addr;
		LinkKey Link_Key;
		byte Server_Channel;

		public TCU_SPP_CONNECT_REQ(BdAddress Bd_Addr, byte Server_Channel, LinkKey Link_Key, int Baudrate)
			: base(Constant_SppOpCodes.TCU_SPP_CONNECT_REQ)
		{
			this.Bd_Addr = Bd_Addr;
			this.Link_Key = Link_Key;
			this.Server_Channel = Server_Channel;

			// Ten bytes follow the address: the code, 0x16, five skipped bytes, 0x01, the channel
			// and the bonding flag. The key length is added only for a valid key.
			int len = Bd_Addr.Length + 10;
			if (Link_Key.isValid)
				len += Link_Key.Length;

			offset = Initialise(len);

			int i = 0;
			Array.Copy(Bd_Addr.Data, 0, buf, offset + i, Bd_Addr.Length);
			i += Bd_Addr.Length;
			// Only exactly 9600 selects code 0x03; every other baud rate gives 0x07.
			if (Baudrate == 9600)
				buf[offset + i] = 0x03;
			else
				buf[offset + i] = 0x07;
			i++;
			buf[offset + i] = 0x16;
			// Advances past 0x16 and five more bytes without writing them.
			i += 6;

			buf[offset + i] = 0x01;
			i++;
			buf[offset + i] = Server_Channel;
			i++;
		
			// link key
			if (Link_Key.isValid == false)
			{
				buf[offset + i] = (int)BondingEnum.NOT_BONDED;
				i++;
			}
			else
			{
				buf[offset + i] = (int)BondingEnum.BONDED;
				i++;
				Array.Copy(Link_Key.Data, 0, buf, offset + i, Link_Key.Length);
			}
		}

		/// <summary>
		/// The length is set to 9 + the Bd_Addr-length
		/// </summary>
		public TCU_SPP_CONNECT_REQ(BdAddress Bd_Addr, byte Server_Channel)
			: base(Constant_SppOpCodes.TCU_SPP_CONNECT_REQ)
		{
			this.Bd_Addr = Bd_Addr;
			// A null key here makes Debug skip the key line.
			Link_Key = null;
			this.Server_Channel = Server_Channel;

			// The layout is the same as the full constructor's but without the bonding flag: 1 + 1
			// + 5 + 1 + 1 = 9 bytes after the address.
			int len = Bd_Addr.Length + 9;

			offset = Initialise(len);

			int i = 0;
			Array.Copy(Bd_Addr.Data, 0, buf, offset + i, Bd_Addr.Length);
			i += Bd_Addr.Length;
			buf[offset + i] = 0x07;
			i++;

			buf[offset + i] = 0x16;
			i += 6;

			buf[offset + i] = 0x01;
			i++;
			buf[offset + i] = Server_Channel;
			i++;
		}

        public override List<string> Debug()
        {
        	List<string> lines = new List<string>();
        	lines.Add("Bd_Addr: " + Bd_Addr.ToString());
        	if (Link_Key != null)
        	{
	        	if (Link_Key.isValid)
				lines.Add("Link_Key: " + Link_Key.ToString());
			}
			lines.Add("Server_Channel: " + Server_Channel);
        	return lines;
        }
	}
}
