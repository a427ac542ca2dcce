/*
 * Reports on each call whether a world is loaded and playable, and calls back once when that state
 * turns from ready to not ready.
 */
using System;
using brivavel.Helper;

namespace brivavel.Service {
    public class GameStateService {
        private const int CHECK_EVENT_ERRORS_LIMIT = 50;
        private const int CHECK_READY_FOR_EVENT_PERIOD = 2;

        private float checkReadyForEventTimer;
        /// <summary>
        /// Количество неудачных попыток / ошибок (чтобы залогировать только первые [XX] ошибок и не засорять лог)
        /// </summary>
        private int checkEventErrorsLimit = CHECK_EVENT_ERRORS_LIMIT;
        private bool lastIsReady;

        public bool IsReadyForCheckEvent(float dt, Action onEventIsNotReady) {
            if(checkReadyForEventTimer >= 0) {
                checkReadyForEventTimer -= dt;
            }
            else {
                checkReadyForEventTimer = CHECK_READY_FOR_EVENT_PERIOD;
            }
            try {
                // Ready means out of the menu scene with the world received. For example, results
                // true, true, false, false invoke onEventIsNotReady once, on the third call.
                bool result = !Raft_Network.InMenuScene && Raft_Network.WorldHasBeenRecieved;
                if(lastIsReady && !result) {
                    try {
                        onEventIsNotReady?.Invoke();
                    }
                    catch(Exception ex) {
                        LoggerFactory.Logger.Log($"onEventIsNotReady error: {ex}");
                    }
                }
                lastIsReady = result;
                return result;
            }
            catch(Exception ex) {
                // If the network checks throw, lastIsReady is left unchanged and false is
                // returned; only the first 50 such errors are logged per instance.
                if(checkEventErrorsLimit > 0) {
                    LoggerFactory.Logger.Log($"checkEventErrorsLimit error: {ex}");
                    checkEventErrorsLimit--;
                }
            }
            return false;
        }
    }
}
