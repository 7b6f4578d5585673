using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Darkens the screen edges as the car loses health.
/// </summary>
public class CarDamageVingette : MonoBehaviour
{
    PostProcessVolume volume;
    Vignette vg;
    public CarController cc;

    // Start is called before the first frame update
    void Start()
    {
        volume = GameObject.FindWithTag("MainCamera").GetComponent<PostProcessVolume>();

        volume.profile.TryGetSettings(out vg);
    }

    // Update is called once per frame
    void Update()
    {
        // Intensity is 0.75 * (1 - health/maxHealth); e.g. half health gives 0.375, zero health
        // 0.75.
        vg.intensity.value = ((cc.health / cc.maxHealth) - 1) * -1 * 0.75f;
    }
}
