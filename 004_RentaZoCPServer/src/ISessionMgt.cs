/*
 * Contract for a session that can extend its expiry and report expiry.
 */
namespace RentaZo.CP.Server
{
    interface ISessionMgt
    {
        void UpdateTimeOfExpiration();
        bool IsExpired();
    }
}
