// Stand-in for the Unity engine: only the members this library calls. Application's platform and
// reachability are settable, and Resources.Assets holds what a Resources folder would.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Object
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class SerializeField : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Keyed by the path below the Resources folder, with no extension.
        /// </summary>
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Assets.TryGetValue(path, out var asset) ? asset as T : null;
    }

    public enum RuntimePlatform
    {
        LinuxPlayer, Android, IPhonePlayer, WebGLPlayer
    }

    public enum NetworkReachability
    {
        NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork
    }

    public static class Application
    {
        public static event Action quitting;

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static void Quit() => quitting?.Invoke();
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine($"Warning: {message}");
        public static void LogError(object message) => Console.WriteLine($"Error: {message}");
    }

    public class AsyncOperation
    {
        internal Task _task;

        public event Action<AsyncOperation> completed
        {
            add => _task.ContinueWith(_ => value(this));
            // Removing a handler does nothing in this stub, unlike Unity, where it detaches the
            // handler from the operation.
            remove { }
        }
    }
}
