// Stand-in for Unity's player loop, which runs a loaded scene frame by frame: Start once before a
// behaviour's first frame, coroutines and tweens stepped on the frame clock, LateUpdate, then the
// frame's destroys. Methods are called by name, private ones too, as Unity does.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        class Routine { public MonoBehaviour owner; public IEnumerator body; public float resumeAt; }
        class Tween { public Transform target; public Vector3 from, to; public float duration, elapsed; }

        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Tween> tweens = new List<Tween>();
        internal static readonly List<GameObject> destroys = new List<GameObject>();

        // True while a coroutine or a tween still waits.
        public static bool Busy => routines.Count > 0 || tweens.Count > 0;

        public static void Frame()
        {
            List<MonoBehaviour> fresh;
            while ((fresh = Behaviours().Where(b => !b.started).ToList()).Count > 0)
                foreach (MonoBehaviour behaviour in fresh)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            foreach (Routine routine in routines.ToList())
                if (!routine.owner) routines.Remove(routine);
                else if (Time.time >= routine.resumeAt) Step(routine);
            foreach (Tween tween in tweens.ToList())
            {
                tween.elapsed += Time.deltaTime;
                float k = Mathf.Clamp(tween.elapsed / tween.duration, 0, 1);
                if (tween.target) tween.target.position = tween.from + (tween.to - tween.from) * k;
                if (k >= 1 || !tween.target) tweens.Remove(tween);
            }
            foreach (MonoBehaviour behaviour in Behaviours()) Call(behaviour, "LateUpdate");
            foreach (GameObject obj in destroys.ToList()) obj.Remove();
            destroys.Clear();
            Input.EndFrame();
            Time.time += Time.deltaTime;
        }

        // Sent to every behaviour when the program ends.
        public static void Quit()
        {
            foreach (MonoBehaviour behaviour in Behaviours()) Call(behaviour, "OnApplicationQuit");
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body)
        {
            Routine routine = new Routine { owner = owner, body = body };
            routines.Add(routine);
            Step(routine);
        }

        internal static void StartTween(Transform target, Vector3 to, float duration)
            => tweens.Add(new Tween { target = target, from = target.position, to = to, duration = duration });

        // Calls the method if the behaviour has it, with the argument when it takes one.
        internal static void Call(MonoBehaviour behaviour, string method, object argument = null)
        {
            MethodInfo found = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (found == null) return;
            object[] arguments = found.GetParameters().Length == 0 ? null : new[] { argument };
            found.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, arguments, null);
        }

        // A yielded null resumes next frame, a WaitForSeconds once its time has passed.
        static void Step(Routine routine)
        {
            if (!routine.body.MoveNext()) routines.Remove(routine);
            else routine.resumeAt = Time.time + (routine.body.Current is WaitForSeconds wait ? wait.seconds : Time.deltaTime);
        }

        static List<MonoBehaviour> Behaviours()
            => GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
    }
}
