/*
 * Reads the hardware address of the machine's first active network adapter that is not loopback,
 * as a hex string such as 001A2B3C4D5E.
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace Statistic
{
    class Mac
    {
        // 取第一个已启用且不是回环的网卡的物理地址；没有这样的网卡时抛出异常
        public static string GetMacAddress()
        {
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces().First(
                n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            return adapter.GetPhysicalAddress().ToString();
        }
    }
}
