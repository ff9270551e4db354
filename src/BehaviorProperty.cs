/*
 * Serializable key/value string pair written as the XML attributes k and v; the parameterless
 * constructor lets XmlSerializer create instances.
 */
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class BehaviorProperty
{
    [XmlAttribute("k")]
    public string key;
    [XmlAttribute("v")]
    public string value;

    public BehaviorProperty() { }

    public BehaviorProperty(string key, string value)
    {
        this.key = key;
        this.value = value;
    }
}
