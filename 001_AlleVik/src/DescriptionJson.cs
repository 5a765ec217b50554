/*
 * Body for the description PUT, serialized as {"value": text}.
 */
namespace AlleVik
{
    //联系人描述更新请求体
    class DescriptionJson
    {
        public string value { get; set; }
    }
}
