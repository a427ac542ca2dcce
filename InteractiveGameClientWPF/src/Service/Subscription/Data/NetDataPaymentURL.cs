/*
 * Response shape holding a payment URL or an error message.
 */
namespace InteractiveGameClientWPF.Service.Subscription.Data
{
    public class NetDataPaymentURL
    {
        public string url;
        public string error;
    }
}
