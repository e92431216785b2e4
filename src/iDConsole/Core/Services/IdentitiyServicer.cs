/*
 * Holds the signed-in user and the saved security data in shared static fields and reports
 * sign-in, failure and sign-out through three static callbacks. AuthenticateUser loads the saved
 * data and passes it to Login, which awaits ADBAPI.SignIn and sends any error from that call to
 * onLogInFail.
 */
using System;
using System.Threading.Tasks;
using iDConsole.Core.Models;

namespace iDConsole.Core.Services
{
    public static class IdentitiyServicer
    {
        public static User user;
        public static SecurityUserData secureUser;

        public static Action onLoggedIn;
        public static Action<ADBAPI.ADBAPIError> onLogInFail;
        public static Action onLoggedOut;

        // Signs the saved user in; without one the failure shows the sign-in.
        public static async Task AuthenticateUser()
        {
            secureUser = FileIO.LoadUser();
            if (secureUser == null)
            {
                onLogInFail?.Invoke(ADBAPI.ADBAPIError.NoSavedUser);
            }
            else
            {
                await Login(secureUser, null);
            }
        }

        public static async Task Login(SecurityUserData data, Action success)
        {
            await ADBAPI.SignIn(data, signedIn =>
            {
                // The user is stored before either callback runs, so both can read it.
                user = signedIn;
                success?.Invoke();
                onLoggedIn?.Invoke();
            }, error => onLogInFail?.Invoke(error));
        }

        public static Task AttemptLogout()
        {
            // State is cleared before onLoggedOut fires, so its handlers see no user.
            user = null;
            secureUser?.Dispose();
            secureUser = null;
            onLoggedOut?.Invoke();
            return Task.CompletedTask;
        }
    }
}
