/*
 * Mutable settings holder for the management service, shaped like the content service holder.
 */
using System.Collections.Generic;

namespace RentaZo.CP.ServerManager.Configuration
{
    public class WsIfConfigManagementData
    {
        public bool IsManagementServiceAddressFilteringEnabled { get; set; }
        /// <summary>
        /// Stays null unless assigned, and nothing here checks it.
        /// </summary>
        public IEnumerable<string> EnabledAddressesForManagementService { get; set; }
        public string ManagementServiceAddress { get; set; }

    }
}
