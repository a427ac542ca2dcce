/*
 * Defines SessionState (started = 0, stopped, paused) and a session contract that starts a session
 * for a GameNames value, stops or pauses it, and exposes the current and latest game, the state
 * and IsSessionStarted.
 */
using HelperIO;
using System.Threading.Tasks;

namespace InteractiveGameClientWPF.Service
{
    public enum SessionState
    {
        started,
        stopped,
        paused,
    }

    public interface IGameSession
    {
        Task<SessionOperationState> StartSession(GameNames game);
        Task<bool> StopSession();
        Task<bool> PauseSession();

        GameNames CurrentSessionGame { get; }
        GameNames LatestSessionGame { get; }
        SessionState CurrentSessionState { get; }
        
        bool IsSessionStarted { get; }
    }
}
