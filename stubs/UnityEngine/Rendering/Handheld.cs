// Stand-in for UnityEngine.Handheld (Unity engine): this machine has no vibration motor.
namespace UnityEngine
{
    public static class Handheld
    {
        public static void Vibrate() { }
    }
}
