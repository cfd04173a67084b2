/*
 * Mutable pair holding a connection string and a custom-string flag.
 */
namespace RentaZo.CP.ServerManager.Configuration
{
    public class ConnectionStringConfigData
    {
        public string ConnectionString { get; set; }
        public bool IsCustomConnectionString { get; set; }
    }
}
