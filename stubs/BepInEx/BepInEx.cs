/*
 * Stand-in for the BepInEx 5 mod loader, which no package registry here serves. It holds only
 * the members the plugin calls: the BepInPlugin attribute, the BaseUnityPlugin base class with
 * its Logger, and a ManualLogSource that writes each message as one line to standard output.
 */
using System;
using System.Reflection;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        // Only the name is kept: BaseUnityPlugin names its log source after it.
        public BepInPlugin(string guid, string name, string version)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class BaseUnityPlugin
    {
        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }

        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        public void LogInfo(string message) => Log("Info", message);

        public void LogWarning(string message) => Log("Warning", message);

        public void LogError(string message) => Log("Error", message);

        private void Log(string level, string message)
        {
            Console.WriteLine("[" + level + ": " + _sourceName + "] " + message);
        }
    }
}
