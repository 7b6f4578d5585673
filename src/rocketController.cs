/*
 * Flies a rocket straight ahead until it touches anything not named shooterName or despawnTime
 * seconds pass. Then it spawns an explosion effect, activates the blast object and destroys
 * itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class rocketController : MonoBehaviour
{
    public float speed = 50.0f;
    
    /// <summary>
    /// Seconds; WaitForSeconds counts scaled time, so the timeout stalls while timeScale is 0.
    /// </summary>
    public int despawnTime = 30;

    public GameObject blast;

    public GameObject explosion;
    
    public string shooterName;
    
    private GameObject blastObj;
    
    void Awake()
    {
        StartCoroutine(DeSpawn());
    }

    private IEnumerator DeSpawn()
    {
        yield return new WaitForSeconds(despawnTime);
        Explode();
    }

    void Update()
    {
        // Move the rocket forward based on its forward direction and speed
        transform.Translate(-Vector3.forward * Time.deltaTime * speed);
    }

    void OnTriggerEnter(Collider other)
    {
        // Perform your desired action when the rocket collides with another object
        if (other.gameObject.name != shooterName)
        {
            Explode();
        }
        
    }
    
    private void Explode()
    {
        if (GameObject.FindWithTag("Effects"))
        {
            Instantiate(explosion, transform.position, transform.rotation, GameObject.FindWithTag("Effects").transform);
        }
        else
        {
            Instantiate(explosion, transform.position, transform.rotation);
        }
        
        // Blast is activated before Destroy, which takes effect at frame end. This leaves the
        // rocket still reachable while the blast initialises.
        blast.SetActive(true);
        Destroy(gameObject);
    }
}
