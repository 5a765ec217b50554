/*
 * Body posted to create a contact with a last name and mobile number.
 */
namespace AlleVik
{
    //新建联系人请求体
    class NewContactJson
    {
        public string lastname { get; set; }
        public string mobilephone { get; set; }
    }
}
