/*
 * Response shape holding a subscription management URL or an error message.
 */
namespace InteractiveGameClientWPF.Service.Subscription.Data
{
    public class NetDataSubManagementURL
    {
        public string url;
        public string error;
    }
}
