/*
 * Fires events and deals damage when something enters this trigger. Any entry runs
 * onAnyHitMethods, and a collider tagged "car" also runs onCarHitMethods. If this object's own
 * Rigidbody is then faster than MinSpeed, the CarController found on the tagged car takes
 * DamageFactor and onProperHitMethods run.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class DamageElement : MonoBehaviour
{
    public Rigidbody rb;

    GameObject car;
    CarController cc;

    bool carSet = false;

    [SerializeField] private float DamageFactor = 3f;
    [SerializeField] private float MinSpeed = 13.8f;

    [SerializeField] private List<UnityEngine.Events.UnityEvent> onProperHitMethods;
    [SerializeField] private List<UnityEngine.Events.UnityEvent> onCarHitMethods;
    [SerializeField] private List<UnityEngine.Events.UnityEvent> onAnyHitMethods;

    void Awake()
    {
        car = GameObject.FindGameObjectWithTag("car");

        if (car)
        {
            cc = car.GetComponent<CarController>();
        }
    }

    void Update()
    {
        // Searching again each frame until a car appears covers cars created after Awake.
        if (!carSet)
        {
            car = GameObject.FindWithTag("car");

            if (car)
            {
                cc = car.GetComponent<CarController>();
                carSet = true;
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (car && cc)
        {
            foreach (var methodToCall in onAnyHitMethods)
            {
                methodToCall.Invoke();
            }

            if (other.gameObject.tag == "car")
            {
                foreach (var methodToCall in onCarHitMethods)
                {
                    methodToCall.Invoke();
                }

                // For example, at speed 15 against the default 13.8 the car takes 3 damage, while
                // at 10 only the first two event lists run.
                if (rb.velocity.magnitude > MinSpeed)
                {
                    cc.Damage(DamageFactor);

                    foreach (var methodToCall in onProperHitMethods)
                    {
                        methodToCall.Invoke();
                    }
                }
            }
        }
    }
}
