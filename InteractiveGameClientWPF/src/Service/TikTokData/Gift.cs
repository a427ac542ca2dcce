/*
 * Plain gift record with id, url, name and integer cost fields.
 */
namespace InteractiveGameClientWPF.Service.TikTokData
{
    public class Gift
    {
        public string id;
        public string url;
        public string name;
        public int cost;
    }
}
