// Stand-in for PEAK's Zorro libraries and its settings and language types, not the game: an optional value,
// reflection help, the settings the mod flips (each change printed as a [game] line), the in-game console
// (a command line is printed as run) and the language in use.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Zorro.Settings;

namespace Zorro.Core
{
    public struct Optionable<T>
    {
        private readonly T value;

        private Optionable(T value)
        {
            this.value = value;
            IsSome = true;
        }

        public static Optionable<T> None => default(Optionable<T>);
        public static Optionable<T> Some(T value) => new Optionable<T>(value);
        public bool IsSome { get; }
        public bool IsNone => !IsSome;
        public T Value => IsSome ? value : throw new InvalidOperationException("Optionable has no value");
    }

    public static class ReflectionUtility
    {
        /// <summary>Sets a property through its setter, public or not.</summary>
        public static void SetInternalProperty(object target, string name, object value) =>
            target.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}

namespace Zorro.Core.CLI
{
    public static class ConsoleHandler
    {
        public static void ProcessCommand(string command) => Debug.Log($"[game] console: {command}");
    }
}

namespace Zorro.Settings
{
    public enum OffOnMode { OFF, ON }

    public abstract class Setting
    {
        protected void Changed(object value) => Debug.Log($"[game] setting {GetType().Name} {value}");
    }

    public class FloatSetting : Setting
    {
        private float value = 1f;
        public float Value { get => value; protected set { this.value = value; Changed(value); } }
    }

    public class OffOnSetting : Setting
    {
        private OffOnMode value = OffOnMode.OFF;
        public OffOnMode Value { get => value; protected set { this.value = value; Changed(value); } }
    }

    public sealed class SettingsHandler
    {
        private readonly Dictionary<Type, Setting> settings = new Dictionary<Type, Setting>();

        public T GetSetting<T>() where T : Setting, new()
        {
            if (!settings.TryGetValue(typeof(T), out var s)) settings[typeof(T)] = s = new T();
            return (T)s;
        }
    }
}

public sealed class MouseSensitivitySetting : FloatSetting { }

public sealed class ControllerSensitivitySetting : FloatSetting { }

public sealed class InvertXSetting : OffOnSetting { }

public sealed class InvertYSetting : OffOnSetting { }

/// <summary>Kept across scenes from the first one on; holds the player's settings.</summary>
public sealed class GameHandler : MonoBehaviour
{
    public static GameHandler Instance { get; private set; }
    public SettingsHandler SettingsHandler { get; } = new SettingsHandler();

    private void Awake() => Instance = this;
}

public static class LocalizedText
{
    public enum Language { English, German, SpanishSpain, SpanishLatam, Russian, Ukrainian, Japanese, Korean }

    public static Language CURRENT_LANGUAGE = Language.English;
}
