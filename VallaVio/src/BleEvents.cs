using System.Runtime.InteropServices;

namespace VallaVio {
	// LE connection, as the native Renbelia50x library hands it to the connect handler
	[StructLayout(LayoutKind.Sequential)]
	public struct le_conn_evt_st {
		/// <summary>
		/// Sequential layout with default packing puts a padding byte before handle, so field order
		/// and sizes must match the native struct.
		/// </summary>
		public byte status;
		public ushort handle;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public byte[] peer_addr;
	}

	// LE disconnection, as the native Renbelia50x library hands it to the disconnect handler
	[StructLayout(LayoutKind.Sequential)]
	public struct le_disconnect_st {
		public byte status;
		public ushort handle;
		public byte reason;
	}
}
