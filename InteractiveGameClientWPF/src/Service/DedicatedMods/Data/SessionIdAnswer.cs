/*
 * Fields that DedicatedModsManager fills from the JSON answer to a session request.
 */
namespace InteractiveGameClientWPF.Service.DedicatedMods.Data
{
    class SessionIdAnswer
    {
        public string status;
        public string session_id;
        public string write_token;
    }
}
