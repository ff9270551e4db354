/*
 * Mirrors a NavData node onto a scene object: once LinkData pairs them both ways, Update copies
 * the node's y position into layer every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class NavDebug : MonoBehaviour
{

    [SerializeField]
    private NavData linkedData;

    public bool isPartial;

    public int layer;
    public MeshRenderer meshRenderer;

    public List<string> assessments;

    void Awake() {
        assessments = new List<string>();
    }

    // Update is called once per frame
    void Update()
    {
        if (null != linkedData) {
            layer =  linkedData.position.y;
        }
    }


    public void LinkData(NavData data) {
        linkedData = data;
        if (null != data) {
            // The back-link lets the node reach this debug object.
            data.debugNode = this;
        }
    }

}
