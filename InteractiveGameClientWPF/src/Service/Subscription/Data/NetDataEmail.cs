/*
 * Response shape holding an email value or an error message.
 */
namespace InteractiveGameClientWPF.Service.Subscription.Data
{
    public class NetDataEmail
    {
        public string email;
        public string error;
    }
}
