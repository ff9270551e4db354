/*
 * Wraps a typed Action<T> behind an untyped base, so callers can invoke it with a plain object.
 * Execute casts that object to T and does nothing when onChange is null.
 */
using System;

public class ActionDelegate
{
    public virtual void Execute(object obj)
    {
    }
}

public class ActionDelegateResponder<T> : ActionDelegate
{
    public Action<T> onChange = null;

    public ActionDelegateResponder(Action<T> action)
    {
        onChange = (Action<T>)Delegate.Combine(onChange, action);
    }

    public override void Execute(object obj)
    {
        if (onChange != null)
        {
            onChange((T)obj);
        }
    }
}
