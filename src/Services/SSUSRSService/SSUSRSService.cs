/*
 * Checks credentials against the stored user record and holds the signed-in user in a static
 * field. Every instance therefore shares that one user. VerificationLogin only checks the
 * credentials and does not record anyone. The current user changes only through SetCurrentUser,
 * which must run before GetCurrentUser returns a user.
 */
using Entities.SAINTEntities;
using Repository.SSUSRSRepository;
using System.Net;

namespace Services.SSUSRSService
{
    public class SSUSRSService : ISSUSRSService
    {
        /// <summary>
        /// Static, so the user set through one service instance is visible through every other
        /// instance.
        /// </summary>
        private static SSUSRSEntity? _currentUser;

        private readonly ISSUSRSRepository _ssusrsRepository;

        public SSUSRSService(ISSUSRSRepository ssusrsRepository)
        {
            _ssusrsRepository = ssusrsRepository;
        }

        /// <summary>
        /// 0: acceso correcto, 1: usuario no existe, 2: contraseña incorrecta, 3: error
        /// </summary>
        public async Task<(int type, string msg)> VerificationLogin(NetworkCredential credential)
        {
            try
            {
                SSUSRSEntity? user = await _ssusrsRepository.GetByCodUsuaAsync(credential.UserName);

                if (user == null)
                {
                    return (1, "El usuario no existe");
                }

                // A null stored password is treated as empty, so an empty supplied password
                // matches it. The comparison is exact and case-sensitive.
                if ((user.Password ?? string.Empty) != credential.Password)
                {
                    return (2, "Contraseña incorrecta");
                }

                return (0, string.Empty);
            }
            catch (Exception ex)
            {
                // Any exception from the lookup becomes code 3, with the exception text as the
                // message.
                return (3, ex.Message);
            }
        }

        public void SetCurrentUser(string codUsua)
        {
            _currentUser = _ssusrsRepository.GetByCodUsua(codUsua);
        }

        public SSUSRSEntity GetCurrentUser()
        {
            // The null-forgiving operator hides the case where SetCurrentUser was never called, in
            // which case this returns null.
            return _currentUser!;
        }
    }
}
