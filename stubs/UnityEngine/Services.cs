// Stand-in for the engine's services: time, log, resources, sound, particles, player prefs, assets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // The engine clock: fixed frames of 1/30 s, so runs repeat exactly.
    public static class Time
    {
        public static float time { get { return EngineHost.frame / 30f; } }
        public static float deltaTime { get { return 1f / 30f; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message ?? "Null");
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // There is no art: a prefab is a blank object named after the path's last part, a clip or a
    // texture a blank asset of that name. The same path gives the same asset.
    public static class Resources
    {
        internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static Object Load(string path)
        {
            return Load<GameObject>(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            Object o;
            string key = typeof(T).Name + ":" + path;
            if (!cache.TryGetValue(key, out o))
            {
                string n = path.Substring(path.LastIndexOf('/') + 1);
                if (typeof(Component).IsAssignableFrom(typeof(T)))
                {
                    GameObject g = Load<GameObject>(path);
                    o = g.Find(typeof(T)) ?? g.AddComponent(typeof(T));
                }
                else if (typeof(T) == typeof(GameObject)) { o = new GameObject(n) { prefab = true }; }
                else { o = (Object)Activator.CreateInstance(typeof(T)); o.name = n; }
                cache[key] = o;
            }
            return (T)o;
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class AudioClip : Object { }

    // Plays nothing: each clip played is recorded and printed.
    public class AudioSource : Behaviour
    {
        public static List<string> played = new List<string>();
        public AudioClip clip;

        public void PlayOneShot(AudioClip c)
        {
            if (c == null) { return; }
            played.Add(c.name);
            Console.WriteLine("sound " + c.name);
        }

        public void Play()
        {
            PlayOneShot(clip);
        }
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }

        public void Stop() { isPlaying = false; }
    }

    // Kept in memory for the run.
    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> values = new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return values.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value) { values[key] = value; }

        public static bool HasKey(string key) { return values.ContainsKey(key); }
    }
}
