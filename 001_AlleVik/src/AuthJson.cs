/*
 * Holds the access token and the resource URL and app id it belongs to. AlleVik shares one static
 * instance, and ClearAuthInfo empties all three fields.
 */
namespace AlleVik
{
    //身份验证信息
    class AuthJson
    {
        public string accessToken { get; set; }
        public string resource { get; set; }
        public string appId { get; set; }

        public AuthJson()
        {
            accessToken = "";
            resource = "";
            appId = "";
        }

        public void SetAuthInfo(string _resource, string _appId)
        {
            resource = _resource;
            appId = _appId;
        }

        public void ClearAuthInfo()
        {
            accessToken = "";
            resource = "";
            appId = "";
        }
    }
}
