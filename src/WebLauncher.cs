/*
 * Opens the stored address through Application.OpenURL when Launch is called.
 */
using UnityEngine;

public class WebLauncher : MonoBehaviour {
    public string address;
    public void Launch() {
        Application.OpenURL(address);
    }
}
