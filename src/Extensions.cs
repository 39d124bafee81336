using System;
using System.Collections.Generic;
using UnityEngine;

public static class Extensions
{
    /// <summary>
    /// Maps a lock name to the coroutine currently holding it. Entries stay after their routine
    /// finishes, so a stale handle may be stopped again later.
    /// </summary>
    public static Dictionary<string, Coroutine> processes = new Dictionary<string, Coroutine>();
    /// <summary>
    /// Maps a lock name to the behaviour that started its coroutine, the only one that can stop it.
    /// </summary>
    static Dictionary<string, MonoBehaviour> processOwners = new Dictionary<string, MonoBehaviour>();
    /// <summary>
    /// Starting a routine under a lock name first stops whatever routine last claimed that name, so
    /// only one runs per name across every caller.
    /// </summary>
    public static Coroutine ExclusiveProcess<T>
    (this MonoBehaviour script, float duration, float delay, Action<float, T[]> step, AnimationCurve curve, string lockName, params T[] args)
    {
        if (processes.ContainsKey(lockName))
        {
            // A stored entry can be null, so stopping is skipped then, but the key is still
            // removed. A destroyed owner has already stopped its coroutines.
            if (processes[lockName] != null && processOwners[lockName] != null)
            {
                processOwners[lockName].StopCoroutine(processes[lockName]);
            }

            // Removing first keeps the later Add from throwing on a duplicate key.
            processes.Remove(lockName);
        }

        Coroutine coro = script.Process(duration, delay, step, curve, args);

        processes.Add(lockName, coro);
        processOwners[lockName] = script;

        return coro;
    }
    public static Coroutine Process<T>(this MonoBehaviour script, float duration, float delay, Action<float, T[]> step, AnimationCurve curve = null, params T[] args)
    {
        return script.StartCoroutine(Toolkit.DefaultCoroutine(duration, delay, new StandardCoroutineStep<T>((float t, T[] o) => { step(t, o); }), null, curve, args));
    }
    public static Coroutine Schedule<T>(this MonoBehaviour script, Action<T> action, float delay, T args)
    {
        return script.StartCoroutine(Toolkit.ScheduleCoroutine(action, delay, args));
    }
    public static Coroutine Schedule<T>(this MonoBehaviour script, Action<T[]> action, float delay, params T[] args)
    {
        return script.StartCoroutine(Toolkit.ScheduleCoroutine<T[]>(action, delay, args));
    }
    public static Coroutine Schedule(this MonoBehaviour script, Action action, float delay)
    {
        return script.StartCoroutine(Toolkit.ScheduleCoroutine(action, delay));
    }
}
