/*
 * Gives each instance of a self-typed subclass a sequential id and registers it in a static
 * dictionary so it can be looked up by id later.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Swing.ELRIVIO
{
    /// <summary>
    /// Provide automatic id generation
    /// </summary>
    public class UniqueObject<T> where T : UniqueObject<T>
    {
        protected static int nextId = 0;
        protected static Dictionary<int, T> globalFinder = new Dictionary<int, T>();
        public int id;
        public UniqueObject()
        {
            // Static fields are separate for each closed T, so each subclass counts from 0 on its
            // own.
            id = nextId++;
            globalFinder.Add(id, this as T);
        }
        public static T FindById(int id)
        {
            T result;
            if(globalFinder.TryGetValue(id, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }
        public static U FindById<U>(int id) where U : UniqueObject<T>
        {
            T reference;
            if (globalFinder.TryGetValue(id, out reference))
            {
                // The as cast yields null when the stored object is not a U, so a wrong type looks
                // the same as a missing id.
                return reference as U;
            }
            else
            {
                return null;
            }
        }
    }
}
