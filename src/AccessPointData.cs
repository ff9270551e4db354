/*
 * Serializable snapshot of an access point that copies its index and access type so they can be
 * saved and loaded.
 */
using System.Xml.Serialization;
using UnityEngine;

public class AccessPointData
{
    public int index;
    public AccessType accessType;

    public AccessPointData() { }

    public AccessPointData(AccessPoint a)
    {
        index = a.index;
        accessType = a.accessType;
    }
}
