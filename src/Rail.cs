/*
 * Declares a MultiPath subclass for rails that adds no members.
 */
using UnityEngine;



public class Rail : MultiPath
{
}
