using UnityEngine;

public class BlinkingMesh : MonoBehaviour
{
    public MeshRenderer meshRenderer;
    private Material attachedMaterial;
    float timer;

    /// <summary>
    /// Reading .material gives this renderer its own material instance, so colour changes do not
    /// reach shared materials.
    /// </summary>
    void Awake()
    {
        attachedMaterial = meshRenderer.material;
    }

    public void Show()
    {
        timer = 0;
        gameObject.SetActive(true);
    }

    private void Update()
    {

        // Fades in over 0.2s on menu time, e.g. 0.1s gives 0.5 opacity. Past 0.8s it uses (1 - t)
        // * 5, e.g. 0.9s gives 0.5, then the object hides after 1s.
        timer += TimeManager.deltaMenuTime;
        float opacity = 1;
        if (timer < 0.2f)
        {
            opacity = timer * 5;
        }
        else if (timer > 0.8f)
        {
            opacity = (1 - timer) * 5;
        }


        attachedMaterial.color = new Color(0, 1, 0, opacity);
        if (timer > 1f)
        {
            gameObject.SetActive(false);
        }
    }
}
