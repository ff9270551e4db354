/*
 * Keeps a newest-first log of at most 100 strings on a component, and can echo each entry to the
 * Unity console.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataLog : MonoBehaviour
{
    public bool printAll;
    public List<string> dataLog;

    void Awake()
    {
        dataLog = new List<string>();
    }

    [ContextMenu("Clear")]
    public void Clear()
    {
        dataLog.Clear();
    }

    public void Log(string s)
    {
        Log(s, false);
    }

    public void Log(string s, bool print)
    {
        // New entries go to index 0, so trimming past 100 drops the oldest, e.g. the 101st entry
        // removes whatever sat at index 100.
        dataLog.Insert(0, s);
        if (dataLog.Count > 100)
        {
            dataLog.RemoveRange(100, dataLog.Count - 100);
        }

        if (print || printAll)
        {
            Debug.Log(this + ":" + s);
        }
    }
}
