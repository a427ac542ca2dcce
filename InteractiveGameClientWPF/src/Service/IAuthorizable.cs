/*
 * Async authorisation flow keyed by a guid string: request auth, optionally with a clipboard
 * popup, read the user's platform id, or cancel.
 */
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service
{
    public interface IAuthorizable
    {
        Task<bool> RequestAuth(string guid, bool showClipboardPopup);
        Task<string> GetUserPlatformId(string guid);
        Task<bool> CancelAuth(string guid);
    }
}
