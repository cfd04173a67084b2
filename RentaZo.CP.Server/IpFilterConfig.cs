/*
 * Holds the IP filter settings: a flag that turns filtering on and the list of included addresses.
 */
using System.Collections.Generic;

namespace RentaZo.CP.Server
{
    public class IpFilterConfig
    {
        public bool IpFilteringEnabled;
        public List<string> IpAddressesIncluded = new List<string>();

        public IpFilterConfig()
        {
        }

        public IpFilterConfig(bool ipFilteringEnabled, IEnumerable<string> ipAddressesIncluded)
        {
            this.IpFilteringEnabled = ipFilteringEnabled;
            this.IpAddressesIncluded.AddRange(ipAddressesIncluded);
        }

        /// <summary>
        /// Copies the flag and the addresses into a new list, so changing the clone's list leaves
        /// this one untouched.
        /// </summary>
        public IpFilterConfig Clone()
        {
            return new IpFilterConfig(this.IpFilteringEnabled, this.IpAddressesIncluded);
        }
    }
}
