/*
 * Caches the ItemAgent on the same GameObject when the component awakens.
 */
using UnityEngine;

public class BehaviorDebug : MonoBehaviour
{
    public ItemAgent agent;

    void Awake()
    {
        agent = GetComponent<ItemAgent>();
    }
}
