// Stand-in for the Unity engine: objects, components, behaviours and the simulated frame loop.
// Not Unity's code; written from what the scripts call. Engine is the host's handle on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Simulated seconds; one frame is 1/Application.targetFrameRate of a second.
        /// </summary>
        public static double time;
        /// <summary>
        /// Cleared by Application.Quit, which ends the host's frame loop.
        /// </summary>
        public static bool running = true;
        /// <summary>
        /// The loaded scene's objects in creation order, parents before their children.
        /// </summary>
        public static readonly List<GameObject> objects = new List<GameObject>();

        public static void Frame()
        {
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            MonoBehaviour[] behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours)
                Call(behaviour, "Update");
            foreach (MonoBehaviour behaviour in behaviours)
                behaviour.RunTimers();
            time += 1f / Application.targetFrameRate;
        }

        /// <summary>
        /// Runs a script's code; an exception is printed and the frame goes on, as Unity logs it.
        /// </summary>
        public static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine(e is TargetInvocationException ? e.InnerException : e);
            }
        }

        static MonoBehaviour[] Behaviours()
        {
            return objects.ToArray().SelectMany(o => o.GetComponents<MonoBehaviour>()).Where(b => b.isActiveAndEnabled).ToArray();
        }

        internal static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null)
                Safely(() => info.Invoke(behaviour, null));
        }
    }

    public class Object
    {
        public virtual string name { get; set; }
    }

    public class GameObject : Object
    {
        /// <summary>
        /// Stand-in for the transform hierarchy.
        /// </summary>
        public readonly GameObject parent;
        readonly List<Component> components = new List<Component>();

        public GameObject(string name, GameObject parent = null)
        {
            this.name = name;
            this.parent = parent;
            AddComponent<RectTransform>();
            Engine.objects.Add(this);
        }

        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (parent == null || parent.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        /// <summary>
        /// The first active object of that name, as Unity's Find sees only active objects.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        internal bool IsUnder(GameObject root)
        {
            return this == root || (parent != null && parent.IsUnder(root));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return Engine.objects.Where(o => o.activeInHierarchy && o.IsUnder(gameObject))
                .Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        readonly List<Timer> timers = new List<Timer>();
        readonly List<Timer> routines = new List<Timer>();

        /// <summary>
        /// A repeating call by method name, or a coroutine waiting to go on.
        /// </summary>
        class Timer
        {
            public string method;
            public IEnumerator routine;
            public double next;
            public float rate;
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            timers.Add(new Timer { method = methodName, next = Engine.time + time, rate = repeatRate });
        }

        public void CancelInvoke(string methodName)
        {
            timers.RemoveAll(t => t.method == methodName);
        }

        /// <summary>
        /// Runs the body up to its first yield at once; WaitForSeconds or null says when it goes on.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add(new Timer { routine = routine, next = Engine.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0) });
        }

        internal void RunTimers()
        {
            foreach (Timer timer in timers.ToArray())
            {
                if (timer.next > Engine.time + 1e-6 || !timers.Contains(timer))
                    continue;
                timer.next += timer.rate;
                Engine.Call(this, timer.method);
            }
            foreach (Timer due in routines.Where(r => r.next <= Engine.time + 1e-6).ToArray())
            {
                routines.Remove(due);
                Engine.Safely(() => StartCoroutine(due.routine));
            }
        }
    }
}
