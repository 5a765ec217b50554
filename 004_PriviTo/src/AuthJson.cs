namespace PriviTo
{
    /// <summary>
    /// Sign-in state, deserialized from the OAuth token response.
    /// </summary>
    class AuthJson
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string instance_url { get; set; }

        public AuthJson()
        {
            access_token = "";
            refresh_token = "";
            instance_url = "";
        }

        public void ClearAuth()
        {
            access_token = "";
            refresh_token = "";
            instance_url = "";
        }
    }

    /// <summary>
    /// The refresh_token grant's response.
    /// </summary>
    class RefreshTokenJson
    {
        public string access_token { get; set; }
        public string instance_url { get; set; }
    }
}
