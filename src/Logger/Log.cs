/*
 * Forwards text to Unity's info and error logs; Logger<T> prefixes each line with T's short type
 * name in brackets, e.g. "[NRReachability] message".
 */
using System;
using UnityEngine;

namespace Sellerix.Logger
{
    public static class Log
    {
        public static void Info(string message) => Debug.Log(message);
        public static void Error(string message) => Debug.LogError(message);
        public static void Error(Exception exception) => Error(exception.ToString());
    }

    public class Logger<T>
    {
        public void Info(string message) => Log.Info($"[{typeof(T).Name}] {message}");
        public void Error(string message) => Log.Error($"[{typeof(T).Name}] {message}");
    }
}
