using System.Net.NetworkInformation;

namespace com.zalrenex.internet
{
    /// <summary>
    /// Whether the machine has a network connection, without sending anything.
    /// </summary>
    public static class InternetCS
    {
        /// <summary>
        /// True when a network interface other than loopback or tunnel is up.
        /// </summary>
        public static bool IsConnectedToInternet()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
