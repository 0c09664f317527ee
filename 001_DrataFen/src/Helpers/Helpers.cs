using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media;

namespace DrataFen.Helpers
{
    public static class Helpers
    {
        /// <summary>
        /// True when a network connection that can lead out of this computer is up: an operating
        /// adapter, not loopback or tunnel, that has a default gateway.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                return false;
            }

            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                .Any(n => n.GetIPProperties().GatewayAddresses.Any(g => g.Address != null && !g.Address.Equals(System.Net.IPAddress.Any) && !g.Address.Equals(System.Net.IPAddress.IPv6Any)));
        }

        /// <summary>
        /// Every element of type T below parent in the visual tree, at any depth.
        /// </summary>
        public static IEnumerable<T> FindVisualChilds<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                yield break;
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                {
                    yield return found;
                }

                foreach (T childOfChild in FindVisualChilds<T>(child))
                {
                    yield return childOfChild;
                }
            }
        }
    }
}
