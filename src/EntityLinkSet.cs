/*
 * Holds a list of distinct children for a parent, with an optional callback on each addition and
 * removal and an optional validator that can veto additions made through TryAddChild.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityLinkSet<T, U> where T : WorldEntity where U : WorldEntity
{
    public T parent;
    // Allows multiple links of the same type (to multiple things).
    public List<U> childEntities;
    public OnChildModified onChildModified;
    public ChildValidators childValidators;

    public EntityLinkSet(T parent)
    {
        this.parent = parent;
        this.childEntities = new List<U>(1);
    }

    public void TryAddChild(U linkToTry)
    {
        // The validator takes no arguments, so it can't judge the candidate itself; with several
        // delegates combined only the last one's result decides.
        if (null != childValidators && false == childValidators.Invoke())
        {
            return;
        }
        AddChild(linkToTry);
    }

    public void AddChild(U linkToAdd)
    {
        // Duplicates are ignored and raise no callback.
        if (!childEntities.Contains(linkToAdd))
        {
            childEntities.Add(linkToAdd);
            if (null != onChildModified)
            {
                onChildModified.Invoke(linkToAdd, true);
            }
        }
    }

    public void RemoveChild(U linkToRemove, bool notifyChild)
    {
        if (childEntities.Contains(linkToRemove))
        {
            childEntities.Remove(linkToRemove);
            if (notifyChild && null != onChildModified)
            {
                onChildModified.Invoke(linkToRemove, false);
            }
        }
    }

    public void Clear(bool notify)
    {
        // Every child gets a false callback whenever a callback is set, before the list is
        // emptied.
        foreach (U modified in childEntities)
        {
            if (null != onChildModified)
            {
                onChildModified.Invoke(modified, false);
            }
        }
        childEntities.Clear();
    }

    public delegate bool ChildValidators();
    public delegate void OnChildModified(U modifiedChild, bool nextState);
}
