// Sign-in stand-in for the Azure AD authentication library (ADAL 2.x): only the members that
// 001_AlleVik calls. No network: every sign-in succeeds with a fresh token that expires one hour
// ahead.
using System;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public class AuthenticationContext
    {
        public AuthenticationContext(string authority, bool validateAuthority)
        {
            Authority = authority;
        }

        public string Authority { get; private set; }

        public AuthenticationResult AcquireToken(string resource, string clientId, Uri redirectUri)
        {
            if (string.IsNullOrEmpty(resource) || string.IsNullOrEmpty(clientId))
            {
                throw new AdalException("resource and clientId are required");
            }
            return new AuthenticationResult(clientId + "." + Guid.NewGuid().ToString("N"), DateTimeOffset.UtcNow.AddHours(1));
        }
    }

    public class AuthenticationResult
    {
        public AuthenticationResult(string accessToken, DateTimeOffset expiresOn)
        {
            AccessToken = accessToken;
            ExpiresOn = expiresOn;
        }

        public string AccessToken { get; private set; }

        public DateTimeOffset ExpiresOn { get; private set; }
    }

    public class AdalException : Exception
    {
        public AdalException(string message) : base(message)
        {
        }
    }
}
