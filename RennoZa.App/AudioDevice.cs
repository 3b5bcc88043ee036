/*
 * Lists the system's wave output or input devices through the Windows multimedia API (winmm.dll),
 * giving each an AudioDevice with its product name and its device interface string. GetDevices
 * reads each device's capabilities structure for the name, then sends two driver messages: the
 * first asks for the interface string's size and the second copies the string into a buffer of
 * that size. Equality and hashing use the interface string, not the name. GetDeviceByInterface
 * builds on GetDevices to find the device whose interface matches a given string.
 */
using System;
using System.Runtime.InteropServices;

namespace RennoZa.App
{
    #region AudioDevice
    public class AudioDevice
    {
        /// <summary>
        /// Sequential Unicode layout lets Marshal.SizeOf give the byte count that waveOutGetDevCaps
        /// expects, with szPname stored inline as a fixed 32-character field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct waveOutCaps
        {
            public ushort wMid;
            public ushort wPid;
            public uint vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint dwFormats;
            public ushort wChannels;
            public ushort wReserved1;
            public uint dwSupport;
        }

        /// <summary>
        /// Input-side capabilities structure; GetDevices reads only szPname from it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct waveInCaps {
            public ushort  wMid;              
            public ushort  wPid;             
            public uint      vDriverVersion;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szPname;
            public uint      dwFormats;
            public uint   wChannels;
            public uint   wReserved1;      
        };
        // Message definitions 
        // (used to read the device interface string)

        private const uint DRV_QUERYDEVICEINTERFACESIZE = 2061;
        /// <summary>
        /// Driver message IDs sent to waveOutMessage and waveInMessage. The size query writes a
        /// byte count into the buffer passed as the first parameter. The interface query fills a
        /// buffer of that many bytes.
        /// </summary>
        private const uint DRV_QUERYDEVICEINTERFACE = 2060;

        /// <summary>
        /// Product name taken from the capabilities structure; ToString returns it.
        /// </summary>
        private string m_Name;
        /// <summary>
        /// Device interface string; it stays null when the driver reports a size of zero.
        /// </summary>
        private string m_Interface;
        
        [DllImport("Winmm.dll", SetLastError = false)]
        private static extern uint waveOutGetNumDevs();

        [DllImport("Winmm.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern uint waveOutGetDevCaps([In] uint uDeviceID, out waveOutCaps pwoc, [In] uint cbwoc);

        [DllImport("Winmm.dll", SetLastError = false)]
        private static extern uint waveOutMessage([In] uint uDeviceId, [In] uint uMsg,
            [In] IntPtr pParam1, [In] IntPtr pParam2);

        [DllImport("Winmm.dll", SetLastError = false)]
        private static extern uint waveInGetNumDevs();

        [DllImport("Winmm.dll", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern uint waveInGetDevCaps([In] uint uDeviceID, out waveInCaps pwoc, [In] uint cbwoc);

        [DllImport("Winmm.dll", SetLastError = false)]
        private static extern uint waveInMessage([In] uint uDeviceId, [In] uint uMsg, [In] IntPtr pParam1, [In] IntPtr pParam2);

        /// <summary>
        /// Private so instances come only from GetDevices.
        /// </summary>
        private AudioDevice()
        {
        }

        public override string ToString()
        {
            return m_Name;
        }

        /// <summary>
        /// Compares interface strings while ignoring case, against another AudioDevice or a plain
        /// string. The string case is what lets GetDeviceByInterface call d.Equals(iFace).
        /// </summary>
        public override bool Equals(Object obj)
        {
            // Check if is AudioDevice
            if(obj is AudioDevice)
                return (m_Interface.Equals(((AudioDevice)obj).Interface, StringComparison.InvariantCultureIgnoreCase));

            // Check if its a string
            if(obj is String)
                return (m_Interface.Equals(obj.ToString(), StringComparison.InvariantCultureIgnoreCase));
            
            return false;
        }

        public override int GetHashCode()
        {
            return m_Interface.GetHashCode();
        }

        private string Name
        {
            get
            {
                return m_Name;
            }
        }

        private string Interface
        {
            get
            {
                return m_Interface;
            }
        }

        /// <summary>
        /// devOut selects output devices (true) or input devices (false), and device IDs run from 0
        /// to count-1. pln is one 4-byte buffer reused for every size query and freed at the end.
        /// </summary>
        public static AudioDevice[] GetDevices(bool devOut)
        {
            IntPtr pln = Marshal.AllocHGlobal(4);
            IntPtr pB = IntPtr.Zero;
            AudioDevice[] tmpArr = null;

            if (devOut)
            {
                // Obtain all output devices
                tmpArr = new AudioDevice[waveOutGetNumDevs()];

                for (uint i = 0; i < tmpArr.Length; i++)
                {
                    waveOutCaps dc = new waveOutCaps();
                    waveOutGetDevCaps(i, out dc, (uint)Marshal.SizeOf(typeof(waveOutCaps)));

                    tmpArr[i] = new AudioDevice();
                    tmpArr[i].m_Name = dc.szPname;
                    // Zeroing before each query means a driver that writes nothing leaves ln at 0,
                    // so the interface query is skipped.
                    Marshal.WriteInt32(pln, 0);
                    waveOutMessage(i, DRV_QUERYDEVICEINTERFACESIZE, pln, IntPtr.Zero);

                    int ln = Marshal.ReadInt32(pln);

                    if (ln > 0)
                    {
                        pB = Marshal.AllocHGlobal(ln);
                        waveOutMessage(i, DRV_QUERYDEVICEINTERFACE, pB, new IntPtr(ln));
                        // ln is a byte count and each UTF-16 character takes 2 bytes, so ln = 80
                        // reads 40 characters.
                        tmpArr[i].m_Interface = Marshal.PtrToStringUni(pB, ln / 2);
                        Marshal.FreeHGlobal(pB);
                        pB = IntPtr.Zero;
                    }
                }
            }
            else {
                // Obtain all input devices
                tmpArr = new AudioDevice[waveInGetNumDevs()];

                for (uint i = 0; i < tmpArr.Length; i++)
                {
                    waveInCaps dc = new waveInCaps();
                    waveInGetDevCaps(i, out dc, (uint)Marshal.SizeOf(typeof(waveInCaps)));

                    tmpArr[i] = new AudioDevice();
                    tmpArr[i].m_Name = dc.szPname;
                    Marshal.WriteInt32(pln, 0);
                    waveInMessage(i, DRV_QUERYDEVICEINTERFACESIZE, pln, IntPtr.Zero);

                    int ln = Marshal.ReadInt32(pln);

                    if (ln > 0)
                    {
                        pB = Marshal.AllocHGlobal(ln);
                        waveInMessage(i, DRV_QUERYDEVICEINTERFACE, pB, new IntPtr(ln));
                        tmpArr[i].m_Interface = Marshal.PtrToStringUni(pB, ln / 2);
                        Marshal.FreeHGlobal(pB);
                        pB = IntPtr.Zero;
                    }
                }
            }

            if (IntPtr.Zero != pB)
            {
                Marshal.FreeHGlobal(pB);
                pB = IntPtr.Zero;
            }

            // Releases the shared size buffer allocated at the start.
            if (IntPtr.Zero != pln)
            {
                Marshal.FreeHGlobal(pln);
                pln = IntPtr.Zero;
            }

            return tmpArr;
        }

        /// <summary>
        /// Enumerates the devices again on each call and returns the first one whose interface
        /// equals iFace, ignoring case. It returns null when there are no devices or no match.
        /// </summary>
        public AudioDevice GetDeviceByInterface(bool devOut, string iFace)
        {
            AudioDevice[] tmpArr = GetDevices(devOut);

            // Validate
            if(null == tmpArr || 0 == tmpArr.Length)
                return null;

            // Find device
            foreach(AudioDevice d in tmpArr)
            {
                // The null check skips devices that reported no interface before Equals reads
                // m_Interface.
                if(null != d.Interface && d.Equals(iFace))
                    return d;
            }

            return null;
        }
    }
    #endregion //AudioDevice
}
