/*
 * Holds one GameStateService, created through its parameterless constructor on first access to
 * Instance.
 */
using System;

using brivavel.Service;

namespace brivavel.Helper {
    public class GameStateServiceFactory {
        private static readonly Lazy<GameStateService> instance = new Lazy<GameStateService>();
        public static GameStateService Instance => instance.Value;
    }
}
