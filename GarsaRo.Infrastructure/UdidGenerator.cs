using System;
using Microsoft.Win32;

namespace GarsaRo.Infrastructure
{
    public static class UdidGenerator
    {
        /// <summary>
        /// A stable id of this machine, formatted like a GUID: the MD5 of the machine GUID that
        /// Windows keeps in the registry, or of the machine name where there is none.
        /// </summary>
        public static string getUdid()
        {
            string machineId = null;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
            {
                if (key != null)
                    machineId = key.GetValue("MachineGuid") as string;
            }
            if (String.IsNullOrEmpty(machineId))
                machineId = Environment.MachineName;
            return Md5Hasher.getHashFormated(machineId);
        }
    }
}
