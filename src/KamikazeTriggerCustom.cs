/*
 * A proper hit kills its opponent by clearing OpponentController.isAlive and reveals the explosion
 * object, so one damaging collision ends it.
 */
using UnityEngine;

public class KamikazeTriggerCustom : MonoBehaviour
{
    [SerializeField] private OpponentController oc;
    [SerializeField] private GameObject explosion;

    public void onDie() { }

    public void onProperHit()
    {
        oc.isAlive = false;
        explosion.SetActive(true);
    }

    public void onCarHit() { }

    public void onAnyHit() { }
}
