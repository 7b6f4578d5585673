using UnityEngine;

/// <summary>
/// Empty handlers exist so inspector events can target them; only onProperHit acts.
/// </summary>
public class DefaultTriggerCustom : MonoBehaviour
{
    [SerializeField] private ParticleSystem hitEffect; // hit particle effect (show blood or sparks in unity)

    public void onDie() { }

    public void onProperHit()
    {
        hitEffect.Play();
    }

    public void onCarHit() { }

    public void onAnyHit() { }
}
