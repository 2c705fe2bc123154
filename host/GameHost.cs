// The host: it does what Unity does to start the game - calls the [RuntimeInitializeOnLoadMethod]
// methods, loads the first scene - and runs frames on simulated time, with the user's hands
// (click, key, touch) and eyes (screen).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace EvnonexHost
{
    public static class GameHost
    {
        public const string kFIRST_SCENE = "home";

        static bool started;

        /// Boots the game as Unity would: BeforeSceneLoad methods, the first scene, AfterSceneLoad methods.
        public static void Start(string dataPath)
        {
            if (started) { return; }
            started = true;
            Application.persistentDataPath = System.IO.Path.GetFullPath(dataPath);
            Engine.InstallSynchronizationContext();
            Scenes.Register();
            Engine.ActiveSceneName = kFIRST_SCENE;
            RunInitializers(RuntimeInitializeLoadType.BeforeSceneLoad);
            // Objects made before the first scene loads belong to it, so it loads without clearing them.
            Engine.LoadSceneNow(kFIRST_SCENE, true);
            RunInitializers(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunInitializers(RuntimeInitializeLoadType when)
        {
            Assembly game = Assembly.Load("Evnonex");
            foreach (Type type in game.GetTypes())
            {
                foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    if (a != null && a.loadType == when) { Invoke(m); }
                }
            }
        }

        static void Invoke(MethodInfo m)
        {
            try { m.Invoke(null, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        public static void Frames(int n)
        {
            // The game's awaits resume on the frame loop's context, on whichever thread runs it.
            Engine.InstallSynchronizationContext();
            for (int i = 0; i < n && !Engine.QuitRequested; i++) { Engine.RunFrame(); }
        }

        public static void Wait(float seconds) { Frames((int)Math.Ceiling(seconds / Engine.FixedDeltaTime - 1e-4)); }

        /// Taps the active object of that name; false when there is none.
        public static bool Click(string name)
        {
            GameObject go = Engine.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.name == name);
            if (go == null) { return false; }
            ClickDispatcher.Click(go);
            Frames(1);
            return true;
        }

        public static void Key(KeyCode key)
        {
            Input.PressKey(key);
            Frames(2);
        }

        public static void Touch(TouchPhase phase, float x, float y)
        {
            Input.SetTouch(phase, new Vector2(x, y));
            Frames(1);
        }

        public static IEnumerable<string> Screen() { return ScreenText.Lines(Engine.RootGameObjects()); }

        /// Runs one command line; false when the host should stop.
        public static bool Execute(string line)
        {
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) { return true; }
            switch (w[0])
            {
                case "frames": Frames(int.Parse(w[1])); break;
                case "wait": Wait(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); break;
                case "click":
                    string name = string.Join(" ", w.Skip(1));
                    if (!Click(name)) { Console.WriteLine("no active object named " + name); }
                    break;
                case "key": Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1])); break;
                case "touch":
                    var phase = w[1] == "down" ? TouchPhase.Began : w[1] == "move" ? TouchPhase.Moved : TouchPhase.Ended;
                    Touch(phase, float.Parse(w[2], System.Globalization.CultureInfo.InvariantCulture), float.Parse(w[3], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "screen":
                    foreach (string s in Screen()) { Console.WriteLine(s); }
                    break;
                case "quit": return false;
                default: Console.WriteLine("unknown command: " + w[0]); break;
            }
            return !Engine.QuitRequested;
        }

        public static void Stop()
        {
            Engine.Quit();
        }
    }
}
