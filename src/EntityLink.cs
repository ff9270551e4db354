/*
 * Holds at most one child for a parent and reports attach and detach through an optional callback,
 * passing true on attach and false on detach.
 */
using UnityEngine;

public class EntityLink<T, U> where T : WorldEntity where U : WorldEntity
{
    public T parent { get; private set; }
    public U child { get; private set; }
    public OnChildModified onChildModified;

    public EntityLink(T parent)
    {
        this.parent = parent;
    }

    public bool IsLinked()
    {
        return null != child;
    }

    public void AddChild(U childToAdd)
    {
        // Adding the same child again does nothing; a different child replaces the old one, which
        // is detached with notification first, so the callback sees false for the old child before
        // true for the new one.
        if (null != child)
        {
            if (childToAdd == child)
            {
                // don't both removing, same child added
                return;
            }
            RemoveChild(child, true);
        }
        child = childToAdd;
        if (null != onChildModified)
        {
            onChildModified.Invoke(childToAdd, true);
        }
    }
    public void RemoveChild(U childToRemove, bool notifyChild)
    {
        // Only the current child is cleared; any other entity is ignored without a callback.
        if (childToRemove == child)
        {
            child = default(U);
            if (notifyChild && null != onChildModified)
            {
                onChildModified.Invoke(childToRemove, false);
            }
        }
    }

    public void Clear(bool notifyChild)
    {
        U oldChild = child;
        child = default(U);

        // Clearing an empty link never calls back.
        if (notifyChild && null != oldChild && null != onChildModified)
        {
            onChildModified.Invoke(oldChild, false);
        }
    }

    public delegate void OnChildModified(U modifiedChild, bool nextState);
}
