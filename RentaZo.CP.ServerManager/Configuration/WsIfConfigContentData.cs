/*
 * Mutable settings holder for the content service, with no behavior or validation.
 */
using System.Collections.Generic;

namespace RentaZo.CP.ServerManager.Configuration
{
    public class WsIfConfigContentData
    {
        public bool IsContentServiceAddressFilteringEnabled { get; set; }
        /// <summary>
        /// Stays null unless a caller assigns it.
        /// </summary>
        public IEnumerable<string> EnabledAddressesForContentService { get; set; }
        public string ContentServiceAddress { get; set; }
    }
}
