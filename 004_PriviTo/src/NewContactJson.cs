/*
 * Carries a contact's lastname and mobilephone as two settable strings.
 */
using Newtonsoft.Json.Linq;

namespace PriviTo
{
    internal class NewContactJson
    {
        public string lastname { get; set; }
        public string mobilephone { get; set; }

    }
}
