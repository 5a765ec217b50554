/*
 * The shape of the authorization reply: a code string plus the LinkInfo token pair in data.
 */
namespace WelraTor
{
    class ResponseInfo
    {
        public string code { get; set; }

        public LinkInfo data { get; set; }
    }
}
