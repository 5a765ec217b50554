/*
 * Carries client_id, operate, contact_number, call_log and use_path as plain string properties.
 */
namespace WelraTor
{
    class RequestParameter
    {
        public string client_id { get; set; }

        public string operate { get; set; }

        public string contact_number { get; set; }

        public string call_log { get; set; }

        public string use_path { get; set; }
    }
}
