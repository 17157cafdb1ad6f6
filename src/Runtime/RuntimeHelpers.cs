/*
 * True when the app runs as a WebGL player build.
 */
using UnityEngine;

namespace Sellerix.Runtime
{
    public static class RuntimeHelpers
    {
        public static bool IsWebGL => Application.platform == RuntimePlatform.WebGLPlayer;
    }
}
