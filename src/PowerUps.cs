using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// While active, boost fuel is held at 0.25 and the car is pushed upward every frame for 30
/// seconds.
/// </summary>
public class PowerUps : MonoBehaviour
{
    private Button airplane;
    
    private bool airplane_ = false;
    public bool _airplane_ = false;
    
    private void Start()
    {
        if (GameObject.FindWithTag("powerupAirplane"))
        {
            airplane = GameObject.FindWithTag("powerupAirplane").GetComponent<Button>();

            // Register button event listeners
            airplane.onClick.AddListener(Airplane);
        }
    }

    private void Airplane()
    {
        airplane_ = true;
        _airplane_ = false;
        // A second use before expiry does not extend the effect, because the first timer still
        // clears airplane_.
        StartCoroutine(_airplane());
    }

    private IEnumerator _airplane()
    {
        yield return new WaitForSeconds(30);
        airplane_ = false;
    }

    private void Update()
    {
        if (airplane_)
        {
            GetComponent<CarController>().boostFuel = 0.25f;
            // An impulse scaled by deltaTime acts like a steady 5000 upward force at any frame
            // rate, for example about 83 per frame at 60 fps.
            GetComponent<Rigidbody>().AddForce(Vector3.up * 5000 * Time.deltaTime, ForceMode.Impulse);
        }
        
        if (airplane != null)
        {
            airplane.interactable = _airplane_;
        }
    }
}
