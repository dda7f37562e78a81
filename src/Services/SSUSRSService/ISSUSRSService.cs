/*
 * Checks login credentials against stored users and keeps the signed-in user for later retrieval.
 */
using Entities.SAINTEntities;
using System.Net;

namespace Services.SSUSRSService
{
    public interface ISSUSRSService
    {
        Task<(int type, string msg)> VerificationLogin(NetworkCredential credential);
        void SetCurrentUser(string codUsua);
        SSUSRSEntity GetCurrentUser();
    }
}
