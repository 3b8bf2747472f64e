// Stand-in for the Unity engine's UnityEngine.Debug (Unity is a host program, not rebuilt here):
// TraceModule's Unity console listener calls Debug.Log; this writes the message to the console.
namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            System.Console.WriteLine(message);
        }
    }
}
