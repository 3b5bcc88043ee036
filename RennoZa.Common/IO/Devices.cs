/*
 * Reads a network adapter's MAC address through a WMI query and can turn it into a string of
 * decimal digits. GetMACNumberPacked drives the path: it takes the address from GetMacNumber,
 * strips the colons, and passes the hex digits to Hex2DecPack with chunks of five. Hex2DecPack
 * converts each chunk to an int and joins the decimals with no separator, so chunk boundaries and
 * leading zeros are not kept.
 */
using System;
using System.Text;
using System.Management;
using System.Net.NetworkInformation;

namespace RennoZa.Common.IO
{
    /// <summary>
    /// 设备访问类
    /// </summary>
    public class Devices
    {

        /// <summary>
        /// 获得当前Mac地址
        /// </summary>
        public static string GetMacNumber()
        {
            StringBuilder strBuilder = new StringBuilder();

            strBuilder.Append("SELECT MACAddress FROM Win32_NetworkAdapter");

            ObjectQuery objOQuery = new ObjectQuery(strBuilder.ToString());

            ManagementObjectSearcher objOSearcher = new ManagementObjectSearcher(objOQuery);

            ManagementObjectCollection objManagerReturnCollection = objOSearcher.Get();

            // The first adapter that reports a MACAddress wins, in whatever order WMI enumerates
            // them.
            foreach (ManagementObject queryObj in objManagerReturnCollection)
            {
                if (queryObj != null && queryObj["MACAddress"] != null)
                {
                    return queryObj["MACAddress"].ToString();
                }
            }
            // An empty string means no adapter reported an address.
            return "";
        }


        /// <summary>
        /// 将16进制字符串转化为10进制打包字符串，每packSize个16进制字符对应一个整型数值
        /// </summary>
        /// <param name="hexStr">16进制字符串</param>
        /// <param name="packSize">打包长度</param>
        public static string Hex2DecPack(string hexStr, int packSize)
        {
            // A packSize above 8 is refused, since more hex digits would not fit the int that
            // Convert.ToInt32 yields.
            if (packSize == 0 || packSize > 8 || string.IsNullOrEmpty(hexStr))
            {
                return null;
            }
            StringBuilder builder = new StringBuilder();
            // Integer division counts only the full chunks; the remainder is handled after the
            // loop.
            for (int i = 0; i < hexStr.Length / packSize; i++)
            {
                int content = i * packSize;
                string sub = hexStr.Substring(content, packSize);
                // Non-hex characters throw FormatException, and an 8-digit chunk above 7FFFFFFF
                // comes out negative.
                int sip = Convert.ToInt32(sub, 16);
                builder.Append(sip);
            }

            // Any leftover shorter than a full chunk is appended as well. So "ABCDE1" ends as "7037101".
            if (0 != (hexStr.Length % packSize))
            {
                int n = hexStr.Length % packSize;
                string sub = hexStr.Substring(hexStr.Length - n, n);
                int sip = Convert.ToInt32(sub, 16);
                builder.Append(sip);
            }
            return builder.ToString();
        }

        /// <summary>
        /// 将16进制字符串转化为10进制打包字符串，每5个16进制字符对应一个整型数值
        /// </summary>
        /// <param name="hexStr">16进制字符串</param>
        public static string Hex2DecPack(string hexStr)
        {
            return Hex2DecPack(hexStr,5);
        }

        public static string GetMACNumberPacked()
        {
            string mac = GetMacNumber();
            if (mac == null)
                return null;
            mac = mac.Replace(":","");
            // "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E", then 418, 736333 and 94, giving
            // "41873633394"; an empty address makes this null.
            mac = Hex2DecPack(mac);
            return mac;
        }
    }
}
