/*
 * Carries a single Description string with a public getter and setter.
 */
using Newtonsoft.Json.Linq;

namespace PriviTo
{
    internal class DescriptionJson
    {
        public string Description { get; set; }

    }
}
