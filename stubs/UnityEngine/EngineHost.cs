// Stand-in for the engine's player (the engine is not rebuilt): the frame loop, the scene in place of
// the scene files, and the host that reads commands from standard input and shows the screen as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using SimpleJson;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Component> comps = new List<Component>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static int frame;
        static HashSet<Type> filling = new HashSet<Type>();
        static List<Behaviour> waking = new List<Behaviour>();
        static Dictionary<Tuple<Type, string>, MethodInfo> messages = new Dictionary<Tuple<Type, string>, MethodInfo>();
        static readonly string[] shown = { "text", "spriteName", "alpha", "mainTexture", "Press", "clipOffset" };

        // The start: args[0] is the replies file; then one command a line from standard input.
        public static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                GameServer.LoadReplies(File.ReadAllText(args[0]));
            }
            CreateSceneRoot();
            RunUntilIdle();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line[0] == '#') { continue; }
                if (Console.IsInputRedirected) { Console.WriteLine("> " + line); }
                try
                {
                    Execute(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            return 0;
        }

        public static void Reset()
        {
            // Objects are only flagged as destroyed, and no OnDisable or OnDestroy is sent. Unity,
            // when it unloads a scene, sends both to awoken components.
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                foreach (Component c in g.components) { c.destroyed = true; }
            }
            objects.Clear();
            comps.Clear();
            routines.Clear();
            waking.Clear();
            filling.Clear();
            frame = 0;
            GameServer.Reset();
            PlayerPrefs.values.Clear();
            AudioSource.played.Clear();
            Resources.cache.Clear();
            UITweener.current = null;
        }

        // One root object carrying the game's boot component and UISystem.
        public static GameObject CreateSceneRoot()
        {
            GameObject g = new GameObject("Game");
            foreach (string n in new[] { "GameSystem", "UISystem" })
            {
                Type t = typeof(EngineHost).Assembly.GetType(n);
                if (t != null) { g.AddComponent(t); }
            }
            return g;
        }

        // A frame: replies waiting, Start of new components, Update, coroutines.
        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                frame++;
                GameServer.Deliver();
                Component[] all = comps.ToArray();
                foreach (Component c in all)
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && !b.started && Live(b))
                    {
                        b.started = true;
                        Send(b, "Start");
                    }
                }
                foreach (Component c in all)
                {
                    Behaviour b = c as Behaviour;
                    if (b != null && b.started && Live(b)) { Send(b, "Update"); }
                }
                foreach (Coroutine r in routines.ToArray())
                {
                    if (r.done) { continue; }
                    // In this stub, only a destroyed owner stops a coroutine. Unity also stops a
                    // behaviour's coroutines when its game object is deactivated, which
                    // SetActive(false) does not do here.
                    if (!r.owner) { r.done = true; continue; }
                    Coroutine sub = r.wait as Coroutine;
                    if (sub != null ? sub.done : r.wait is WaitForSeconds ? Time.time + 0.0001f >= r.until : frame > r.frame)
                    {
                        Step(r);
                    }
                }
                routines.RemoveAll(r => r.done);
            }
        }

        // At least one frame, then frames until no server reply is waiting.
        public static void RunUntilIdle()
        {
            RunFrames(1);
            Settle();
        }

        // Frames for that much game time, then until no server reply is waiting.
        public static void Wait(float seconds)
        {
            // Unity's number of frames per second varies. Here the count is always
            // RoundToInt(seconds * 30), so 0.5 seconds gives 15 frames and 0.05 gives
            // RoundToInt(1.5) = 2.
            RunFrames(Mathf.RoundToInt(seconds * 30f));
            Settle();
        }

        // The n-th live component of type T in the scene.
        public static T Find<T>(int n = 0) where T : Component
        {
            return (T)Instance(typeof(T), n);
        }

        public static string Execute(string commandLine)
        {
            List<string> a = Split(commandLine);
            if (a.Count == 0) { return ""; }
            if (a[0] == "show") { return Show(a.Count > 1 ? a[1] : null); }
            if (a[0] == "wait")
            {
                Wait(float.Parse(a[1], CultureInfo.InvariantCulture));
                return "";
            }
            if (a[0] == "new")
            {
                Type t = FindType(a[1]);
                Dictionary<string, int> lengths = new Dictionary<string, int>();
                foreach (string s in a.Skip(2))
                {
                    string[] kv = s.Split('=');
                    lengths[kv[0]] = int.Parse(kv[1]);
                }
                Add(new GameObject(t.Name), t, lengths);
            }
            else
            {
                Call(a);
            }
            RunUntilIdle();
            return "";
        }

        // The renderer's stand-in: the active objects, indented, with what their widgets show.
        public static string Show(string target = null)
        {
            StringBuilder sb = new StringBuilder();
            Lines(target == null ? objects.Where(g => g.transform.parent == null && !g.prefab) : new[] { Target(target).gameObject }, 0, false, sb);
            Console.Write(sb);
            return sb.ToString();
        }

        // The rows of a list show in the order they are laid out, top to bottom. An object moved far
        // to the side is off the screen.
        static void Lines(IEnumerable<GameObject> gs, int depth, bool list, StringBuilder sb)
        {
            string last = null;
            int count = 0;
            gs = gs.Where(x => x.activeSelf && Math.Abs(x.transform.localPosition.x) < 2000f);
            foreach (GameObject g in list ? gs.OrderBy(x => -x.transform.localPosition.y).ThenBy(x => x.transform.localPosition.x).ToList() : gs.ToList())
            {
                string line = new string(' ', 2 * depth) + g.name + Widgets(g);
                StringBuilder sub = new StringBuilder();
                bool rows = g.Find(typeof(UIGrid)) != null || g.Find(typeof(UITable)) != null || g.Find(typeof(UIWrapContent)) != null;
                Lines(g.transform.children.Select(t => t.gameObject), depth + 1, rows, sub);
                // A run of like objects without children is one line: "name x3".
                if (sub.Length == 0 && line == last)
                {
                    count++;
                    continue;
                }
                Fold(sb, last, count);
                last = sub.Length == 0 ? line : null;
                count = 1;
                if (sub.Length > 0) { sb.AppendLine(line).Append(sub); }
            }
            Fold(sb, last, count);
        }

        static void Fold(StringBuilder sb, string line, int count)
        {
            if (line != null) { sb.AppendLine(count > 1 ? line + " x" + count : line); }
        }

        static string Widgets(GameObject g)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Component c in g.components)
            {
                foreach (string m in shown)
                {
                    object v = null;
                    try
                    {
                        PropertyInfo p = c.GetType().GetProperty(m);
                        FieldInfo f = c.GetType().GetField(m);
                        v = p != null ? (p.CanRead ? p.GetValue(c) : null) : f != null ? f.GetValue(c) : null;
                    }
                    catch (Exception) { }
                    string s = v as string;
                    if (s != null && s.Length > 0) { sb.Append(m == "text" ? " \"" + s.Replace("\n", "\\n") + "\"" : " sprite:" + s); }
                    else if (v is float && (float)v != 1f) { sb.Append(" alpha:" + ((float)v).ToString("0.##", CultureInfo.InvariantCulture)); }
                    else if (v is bool) { sb.Append((bool)v ? " pressed" : " unpressed"); }
                    else if (v is Object && (Object)v) { sb.Append(" texture:" + ((Object)v).name); }
                    else if (v is Vector2 && ((Vector2)v).y != 0f) { sb.Append(" scrolled:" + ((Vector2)v).y.ToString("0.#", CultureInfo.InvariantCulture)); }
                }
            }
            return sb.ToString();
        }

        // `Type[#N].Member args`: calls a method, or sets (one argument) or prints (none) a property
        // or field, on the N-th live instance.
        static void Call(List<string> a)
        {
            int dot = a[0].LastIndexOf('.');
            if (dot < 0) { throw new ArgumentException("unknown command " + a[0]); }
            string spec = a[0].Substring(0, dot), member = a[0].Substring(dot + 1);
            string[] args = a.Skip(1).ToArray();
            Type t = FindType(spec.Split('#')[0]);
            BindingFlags bf = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            foreach (MethodInfo m in t.GetMethods(bf).Where(x => x.Name == member))
            {
                ParameterInfo[] ps = m.GetParameters();
                if (args.Length > ps.Length || args.Length < ps.Count(p => !p.IsOptional)) { continue; }
                object[] v = new object[ps.Length];
                try
                {
                    for (int i = 0; i < ps.Length; i++) { v[i] = i < args.Length ? Arg(args[i], ps[i].ParameterType) : ps[i].DefaultValue; }
                }
                catch (Exception) { continue; }
                object target = m.IsStatic ? null : Target(spec), r = null;
                Guard(() => r = m.Invoke(target, v));
                if (r != null) { Console.WriteLine(Text(r)); }
                return;
            }
            PropertyInfo pi = t.GetProperty(member, bf);
            FieldInfo fi = pi == null ? t.GetField(member, bf) : null;
            if (pi == null && fi == null) { throw new ArgumentException("no " + a[0] + " taking these arguments"); }
            object o = (pi != null ? (pi.GetMethod ?? pi.SetMethod).IsStatic : fi.IsStatic) ? null : Target(spec);
            if (args.Length == 0)
            {
                Console.WriteLine(a[0] + " = " + Text(pi != null ? pi.GetValue(o) : fi.GetValue(o)));
                return;
            }
            object val = Arg(args[0], pi != null ? pi.PropertyType : fi.FieldType);
            Guard(() =>
            {
                if (pi != null) { pi.SetValue(o, val); } else { fi.SetValue(o, val); }
            });
        }

        static string Text(object v)
        {
            IEnumerable e = v as IEnumerable;
            return v == null ? "null" : e != null && !(v is string) && !(v is JsonObject) && !(v is JsonArray) ? string.Join(", ", e.Cast<object>()) : v.ToString();
        }

        // Numbers, bools, strings, enum names, comma lists for arrays, JSON, and for a game object
        // the clicked object carrying a Tag with that number.
        static object Arg(string s, Type t)
        {
            if (t == typeof(string)) { return s; }
            if (t.IsEnum) { return Enum.Parse(t, s, true); }
            if (t.IsArray)
            {
                string[] p = s.Split(',');
                Array a = Array.CreateInstance(t.GetElementType(), p.Length);
                for (int i = 0; i < p.Length; i++) { a.SetValue(Arg(p[i], t.GetElementType()), i); }
                return a;
            }
            if (t == typeof(JsonObject) || t == typeof(JsonArray))
            {
                object j = SimpleJson.SimpleJson.DeserializeObject(s);
                if (!t.IsInstanceOfType(j)) { throw new FormatException(s); }
                return j;
            }
            if (t == typeof(GameObject))
            {
                GameObject g = new GameObject("clicked") { prefab = true };
                Component tag = g.AddComponent(FindType("Tag"));
                tag.GetType().GetField("intValue").SetValue(tag, int.Parse(s));
                return g;
            }
            return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
        }

        // Words split on blanks; "quoted words" and JSON {..} / [..] stay whole.
        static List<string> Split(string s)
        {
            List<string> r = new List<string>();
            int i = 0;
            while (i < s.Length)
            {
                if (char.IsWhiteSpace(s[i])) { i++; continue; }
                if (s[i] == '"')
                {
                    int e = s.IndexOf('"', i + 1);
                    if (e < 0) { e = s.Length; }
                    r.Add(s.Substring(i + 1, e - i - 1));
                    i = e + 1;
                    continue;
                }
                int start = i, depth = 0;
                bool quoted = false;
                for (; i < s.Length; i++)
                {
                    char c = s[i];
                    if (quoted) { if (c == '\\') { i++; } else if (c == '"') { quoted = false; } }
                    else if (c == '"' && depth > 0) { quoted = true; }
                    else if (c == '{' || c == '[') { depth++; }
                    else if (c == '}' || c == ']') { depth--; }
                    else if (depth == 0 && char.IsWhiteSpace(c)) { break; }
                }
                r.Add(s.Substring(start, i - start));
            }
            return r;
        }

        static Type FindType(string name)
        {
            Type t = typeof(EngineHost).Assembly.GetTypes().FirstOrDefault(x => x.Name == name && !x.IsNested);
            if (t == null) { throw new ArgumentException("no type " + name); }
            return t;
        }

        static Component Target(string spec)
        {
            string[] p = spec.Split('#');
            return Instance(FindType(p[0]), p.Length > 1 ? int.Parse(p[1]) : 0);
        }

        static Component Instance(Type t, int n)
        {
            Component c = comps.Where(x => t.IsInstanceOfType(x) && x.gameObject.InScene).ElementAtOrDefault(n);
            if (c == null) { throw new ArgumentException("no " + t.Name + " #" + n); }
            return c;
        }

        static bool Live(Behaviour b)
        {
            return b.enabled && b.gameObject.activeInHierarchy;
        }

        static void Settle()
        {
            for (int i = 0; GameServer.HasPending && i < 1000; i++) { RunFrames(1); }
        }

        // Game code's exceptions are printed with their stack, as the engine's console would, and
        // the loop goes on.
        internal static void Guard(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) { e = e.InnerException; }
                IEnumerable<string> stack = (e.StackTrace ?? "").Split('\n').TakeWhile(l => !l.Contains("System.Reflection.") && !l.Contains("InvokeStub_") && !l.Contains("EngineHost."));
                Console.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + string.Join("\n", stack).TrimEnd());
            }
        }

        // Messages are found by name, private ones too.
        internal static void Send(Behaviour b, string message)
        {
            MethodInfo m;
            Tuple<Type, string> key = Tuple.Create(b.GetType(), message);
            if (!messages.TryGetValue(key, out m))
            {
                for (Type t = b.GetType(); m == null && t != typeof(Behaviour); t = t.BaseType)
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = m;
            }
            if (m == null) { return; }
            Guard(() =>
            {
                IEnumerator e = m.Invoke(b, null) as IEnumerator;
                // Any message whose method returns an IEnumerator runs as a coroutine here, Awake,
                // OnEnable and Update included. Of these, Unity runs only Start as a coroutine.
                if (e != null && b is MonoBehaviour) { ((MonoBehaviour)b).StartCoroutine(e); }
            });
        }

        internal static void Step(Coroutine c)
        {
            bool more = false;
            Guard(() => more = c.routine.MoveNext());
            if (!more)
            {
                c.done = true;
                return;
            }
            c.wait = c.routine.Current;
            c.frame = frame;
            if (c.wait is WaitForSeconds) { c.until = Time.time + ((WaitForSeconds)c.wait).seconds; }
            if (c.wait is IEnumerator) { c.wait = c.owner.StartCoroutine((IEnumerator)c.wait); }
        }

        internal static Component Create(GameObject g, Type t)
        {
            Component c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = g;
            g.components.Add(c);
            comps.Add(c);
            return c;
        }

        // Awake and OnEnable wait until the whole chain of scene objects is filled.
        internal static Component Add(GameObject g, Type t, Dictionary<string, int> lengths)
        {
            // Unity sends Awake and OnEnable from inside AddComponent when the object is active.
            // Here they wait in the waking list until no type is being filled.
            Component c = Create(g, t);
            if (c is Behaviour) { waking.Add((Behaviour)c); }
            if (filling.Add(t))
            {
                try
                {
                    Fill(c, lengths);
                }
                finally
                {
                    filling.Remove(t);
                }
            }
            if (filling.Count == 0)
            {
                Behaviour[] w = waking.ToArray();
                waking.Clear();
                foreach (Behaviour b in w)
                {
                    if (!b.awoken && b.gameObject.activeInHierarchy) { Wake(b); }
                }
            }
            return c;
        }

        // The scene's part: each public field that a scene fills (a game object, a transform, a
        // component, or an array of those) and that is null gets new child objects named after the
        // field; arrays get 40 unless the host gives a length. A type being filled higher up the same
        // chain is left null. As in the scene, a wrap content sits on the grid or table of the field
        // declared just before it.
        static void Fill(Component c, Dictionary<string, int> lengths)
        {
            Component prev = null;
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
                object v = f.GetValue(c);
                // Unity leaves an unassigned public reference field null; only this stub creates
                // objects for it.
                if (v == null && (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t)) && !t.IsAbstract && !filling.Contains(t))
                {
                    if (f.FieldType.IsArray)
                    {
                        int n;
                        if (lengths == null || !lengths.TryGetValue(f.Name, out n)) { n = 40; }
                        Array a = Array.CreateInstance(t, n);
                        for (int i = 0; i < n; i++) { a.SetValue(Child(c, f.Name, t, null), i); }
                        v = a;
                    }
                    else
                    {
                        v = Child(c, f.Name, t, t == typeof(UIWrapContent) && (prev is UIGrid || prev is UITable) ? prev.gameObject : null);
                    }
                    f.SetValue(c, v);
                }
                prev = v as Component;
            }
        }

        static object Child(Component owner, string name, Type t, GameObject on)
        {
            GameObject g = on;
            if (g == null)
            {
                g = new GameObject(name);
                g.transform.parent = owner.transform;
            }
            return t == typeof(GameObject) ? g : t == typeof(Transform) ? g.transform : (object)Add(g, t, null);
        }

        static void Wake(Behaviour b)
        {
            b.awoken = true;
            Send(b, "Awake");
            if (b.enabled && b.gameObject.activeInHierarchy) { Send(b, "OnEnable"); }
        }

        internal static void Activated(GameObject g, bool on)
        {
            foreach (Component c in g.components.ToArray())
            {
                Behaviour b = c as Behaviour;
                if (b == null) { continue; }
                if (on && !b.awoken) { Wake(b); }
                else if (b.awoken && b.enabled) { Send(b, on ? "OnEnable" : "OnDisable"); }
            }
            foreach (Transform t in g.transform.children.ToArray())
            {
                if (t.gameObject.activeSelf) { Activated(t.gameObject, on); }
            }
        }

        internal static Component FindInParents(Transform t, Type type)
        {
            for (; t != null; t = t.parent)
            {
                Component c = t.gameObject.Find(type);
                if (c != null) { return c; }
            }
            return null;
        }

        internal static void Kill(GameObject g)
        {
            foreach (Transform t in g.transform.children.ToArray()) { Kill(t.gameObject); }
            foreach (Component c in g.components.ToArray())
            {
                if (!(c is Transform)) { Kill(c); }
            }
            g.transform.parent = null;
            g.destroyed = true;
            g.transform.destroyed = true;
            objects.Remove(g);
        }

        internal static void Kill(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null && b.awoken)
            {
                if (b.enabled && c.gameObject.activeInHierarchy) { Send(b, "OnDisable"); }
                Send(b, "OnDestroy");
            }
            c.gameObject.components.Remove(c);
            c.destroyed = true;
            comps.Remove(c);
        }
    }
}
