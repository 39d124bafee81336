/*
 * Abstract ScriptableObject base whose subclasses produce a T when Build is called.
 */
using UnityEngine;

[System.Serializable]
public abstract class Builder<T> : ScriptableObject
{
    public abstract T Build();
}
