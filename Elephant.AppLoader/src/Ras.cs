using System;
using System.Runtime.InteropServices;

namespace Elephant.AppLoader.Ras
{
    [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
    struct RASCONN
    {
        public int dwSize;
        public IntPtr hrasconn;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=257)]
        public string szEntryName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=17)]
        public string szDeviceType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=129)]
        public string szDeviceName;
    }

    public class RasConnection
    {
        [DllImport("rasapi32.dll", CharSet=CharSet.Auto)]
        private extern static int RasHangUp(IntPtr hrasconn);

        private IntPtr handle;

        internal RasConnection(IntPtr handle)
        {
            this.handle = handle;
        }

        public void HangUp()
        {
            RasHangUp(handle);
        }
    }

    public class RasConnectionEnumerator
    {
        private const int ERROR_BUFFER_TOO_SMALL = 603;

        [DllImport("rasapi32.dll", CharSet=CharSet.Auto)]
        private extern static int RasEnumConnections([In, Out] RASCONN[] lprasconn, ref int lpcb, ref int lpcConnections);

        public static RasConnection[] GetConnections()
        {
            int structSize = Marshal.SizeOf(typeof(RASCONN));
            int bufferSize = structSize;
            int count = 0;
            RASCONN[] buffer;
            do
            {
                buffer = new RASCONN[bufferSize / structSize];
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i].dwSize = structSize;
                }
            }
            while (RasEnumConnections(buffer, ref bufferSize, ref count) == ERROR_BUFFER_TOO_SMALL);

            RasConnection[] connections = new RasConnection[count];
            for (int i = 0; i < connections.Length; i++)
            {
                connections[i] = new RasConnection(buffer[i].hrasconn);
            }
            return connections;
        }
    }
}
