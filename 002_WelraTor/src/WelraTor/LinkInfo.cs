/*
 * Holds the access token and refresh token that GetAccessTokenAsync keeps between calls.
 */
namespace WelraTor
{
    class LinkInfo
    {
        public string token { get; set; }

        public string refreshtoken { get; set; }
    }
}
