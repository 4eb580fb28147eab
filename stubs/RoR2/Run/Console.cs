// Stand-in for the game's developer console (RoR2.Console): [ConCommand] registration from opted-in assemblies and running lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace RoR2
{
    [Flags]
    public enum ConVarFlags { None = 0, ExecuteOnServer = 1, SenderMustBeServer = 2, Cheat = 4, Archive = 8, Engine = 16 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ConCommandAttribute : HG.Reflection.SearchableAttribute
    {
        public string commandName;
        public ConVarFlags flags;
        public string helpText = "";
    }

    public struct ConCommandArgs
    {
        public List<string> userArgs;
        public NetworkUser sender;
        public string commandName;

        public string this[int i] => userArgs[i];
        public int Count => userArgs?.Count ?? 0;
        public CharacterBody senderBody => sender ? sender.GetCurrentBody() : null;

        public void CheckArgumentCount(int count)
        {
            if (Count < count) throw new ConCommandException($"{commandName} needs {count} argument(s), got {Count}.");
        }
        public string GetArgString(int i) { CheckArgumentCount(i + 1); return userArgs[i]; }
        public int? TryGetArgInt(int i) => i < Count && int.TryParse(userArgs[i], out var v) ? v : (int?)null;
        public int GetArgInt(int i) => TryGetArgInt(i) ?? throw new ConCommandException($"Argument {i} of {commandName} is not an integer.");
        public float? TryGetArgFloat(int i) => i < Count && float.TryParse(userArgs[i], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : (float?)null;
        public float GetArgFloat(int i) => TryGetArgFloat(i) ?? throw new ConCommandException($"Argument {i} of {commandName} is not a number.");
    }

    public class ConCommandException : Exception
    {
        public ConCommandException(string message) : base(message) { }
    }

    /// <summary>
    /// The game's console is a component that also holds ConVars, while this stub is static and
    /// knows commands only, so a ConVar name gets the "not recognized" message.
    /// </summary>
    public static class Console
    {
        public class ConCommand
        {
            public string name;
            public ConVarFlags flags;
            public string helpText;
            public Action<ConCommandArgs> action;
        }

        static readonly Dictionary<string, ConCommand> commands = new Dictionary<string, ConCommand>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        // Registers the [ConCommand] static methods of every loaded assembly marked SearchableAttribute.OptIn.
        public static void RegisterAll()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies()) RegisterAssembly(assembly);
        }

        public static void RegisterAssembly(Assembly assembly)
        {
            if (!scanned.Add(assembly) || !assembly.IsDefined(typeof(HG.Reflection.SearchableAttribute.OptInAttribute), false)) return;
            Type[] types;
            try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var type in types)
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    foreach (ConCommandAttribute attribute in method.GetCustomAttributes(typeof(ConCommandAttribute), false))
                    {
                        var ps = method.GetParameters();
                        if (ps.Length != 1 || ps[0].ParameterType != typeof(ConCommandArgs)) continue;
                        var m = method;
                        commands[attribute.commandName] = new ConCommand
                        {
                            name = attribute.commandName, flags = attribute.flags, helpText = attribute.helpText,
                            action = a => m.Invoke(null, new object[] { a })
                        };
                    }
        }

        public static ConCommand Find(string name) => name != null && commands.TryGetValue(name, out var c) ? c : null;

        // Runs each ';'-separated line `name arg1 "arg 2"` as the given user (default: the first local user).
        public static void Run(string text, NetworkUser sender = null)
        {
            RegisterAll();
            if (sender == null) sender = LocalUserManager.GetFirstLocalUser()?.currentNetworkUser;
            foreach (var line in text.Split(';'))
            {
                var words = Split(line);
                if (words.Count == 0) continue;
                string name = words[0];
                words.RemoveAt(0);
                var command = Find(name);
                if (command == null) { Debug.Log($"\"{name}\" is not a recognized ConCommand or ConVar."); continue; }
                // Flags are stored but never checked here, so Cheat and SenderMustBeServer
                // commands run for any sender; the game's console refuses a Cheat command unless
                // cheats are enabled.
                try { command.action(new ConCommandArgs { userArgs = words, sender = sender, commandName = name }); }
                catch (TargetInvocationException e) when (e.InnerException is ConCommandException) { Debug.Log($"Command \"{name}\" failed: {e.InnerException.Message}"); }
                catch (TargetInvocationException e) { Debug.LogError($"Command \"{name}\" failed: {e.InnerException}"); }
            }
        }

        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted) { if (any) words.Add(word.ToString()); word.Clear(); any = false; }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words;
        }
    }
}
