/*
 * Structure subclass that declares no members of its own.
 */
using UnityEngine;


public class OneWayModifier : Structure {
}
