using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using GTA;

namespace ScriptHookHost
{
    /// <summary>
    /// The script hook's part: loads the assemblies of a scripts folder, creates each Script
    /// subclass with its BaseDirectory set before its constructor runs, raises Tick at each
    /// script's interval, and KeyDown/KeyUp for the keys it is given.
    /// </summary>
    public class ScriptHost
    {
        private readonly Dictionary<Script, long> nextTick = new Dictionary<Script, long>();
        private readonly Stopwatch clock = Stopwatch.StartNew();

        public List<Script> Scripts { get; } = new List<Script>();

        public ScriptHost(string scriptsDirectory)
        {
            scriptsDirectory = Path.GetFullPath(scriptsDirectory);
            var loadedNames = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            foreach (var file in Directory.GetFiles(scriptsDirectory, "*.dll"))
            {
                // Libraries the host already holds (the script hook itself) are not loaded twice.
                if (loadedNames.Contains(Path.GetFileNameWithoutExtension(file)))
                    continue;
                Assembly assembly;
                try { assembly = Assembly.LoadFrom(file); }
                catch (BadImageFormatException) { continue; }
                foreach (var type in ScriptTypes(assembly))
                {
                    var script = (Script)FormatterServices.GetUninitializedObject(type);
                    script.BaseDirectory = scriptsDirectory;
                    try
                    {
                        type.GetConstructor(Type.EmptyTypes).Invoke(script, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Console.Error.WriteLine($"{type.FullName} failed to start: {e.InnerException}");
                        continue;
                    }
                    Scripts.Add(script);
                    nextTick[script] = 0;
                }
            }
        }

        private static IEnumerable<Type> ScriptTypes(Assembly assembly)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null);
        }

        /// <summary>One game frame: ticks every script whose interval has passed.</summary>
        public void Frame()
        {
            long now = clock.ElapsedMilliseconds;
            foreach (var script in Scripts)
            {
                if (now < nextTick[script])
                    continue;
                nextTick[script] = now + script.Interval;
                script.RaiseTick();
            }
        }

        public void KeyDown(Keys key)
        {
            foreach (var script in Scripts)
                script.RaiseKeyDown(key);
        }

        public void KeyUp(Keys key)
        {
            foreach (var script in Scripts)
                script.RaiseKeyUp(key);
        }

        public void Abort()
        {
            foreach (var script in Scripts)
                script.Abort();
        }
    }
}
