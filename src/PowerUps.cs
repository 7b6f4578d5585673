/*
 * Gives the car a 30-second airplane power-up from a button tagged "powerupAirplane". A click sets
 * airplaneActive, clears _airplane_ and starts the timer. While the power-up is active, Update
 * pushes the car upward and holds boostFuel at 0.25. The button is interactable only while
 * _airplane_ is true; this class only ever sets it to false.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public class PowerUps : MonoBehaviour
{
    private Button airplane;
    
    private bool airplaneActive = false;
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
        airplaneActive = true;
        _airplane_ = false;
        StartCoroutine(AirplaneTimer());
    }

    private IEnumerator AirplaneTimer()
    {
        yield return new WaitForSeconds(30);
        airplaneActive = false;
    }

    private void Update()
    {
        if (airplaneActive)
        {
            GetComponent<CarController>().boostFuel = 0.25f;
            // The impulse scales with the frame time: at 60 fps each frame adds about 83.3 units.
            GetComponent<Rigidbody>().AddForce(Vector3.up * 5000 * Time.deltaTime, ForceMode.Impulse);
        }
        
        if (airplane != null)
        {
            airplane.interactable = _airplane_;
        }
    }
}
