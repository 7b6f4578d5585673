/*
 * Applies an explosion's effects once, when the object wakes. It plays the sound and finds every
 * collider within blastRadius. It then pushes rigidbodies, marks opponents dead, damages cars, and
 * credits coins to the shooter named by the parent's rocketController.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class blastCreator : MonoBehaviour
{
    public float blastRadius = 10;
    public float blastForce = 1000000;
    public float dealtDamage = 16;
    public float carKillCoins = 35;

    CarController cc;

    private GameObject car;
    
    public AudioClip explosion;
    
    int volume = 100;

    private string shooterName;

    void Awake()
    {
        // master_volume is an int from 0 to 100. It is divided by 100 for the clip, so the default
        // 100 plays at full volume.
        volume = PlayerPrefs.GetInt("master_volume", volume);
        Debug.Log("Sound at " + volume);
        AudioSource.PlayClipAtPoint(explosion, transform.position,volume / 100f);
        Collider[] colliders = Physics.OverlapSphere(transform.position, blastRadius);

        shooterName = transform.parent.gameObject.GetComponent<rocketController>().shooterName;

        // cc is the coin recipient. It defaults to the car tagged "car" and is replaced by the
        // shooter's car whenever shooterName is set.
        car = GameObject.FindWithTag("car");

        cc = car.GetComponent<CarController>();

        foreach (Collider col in colliders)
        {
            Rigidbody rb = col.GetComponent<Rigidbody>();
            OpponentController op = col.GetComponent<OpponentController>();
            CarController carC = col.GetComponent<CarController>();
            if (rb != null)
            {
                rb.AddExplosionForce(blastForce, transform.position, blastRadius);
            }

            if (shooterName != null)
            {
                cc = GameObject.Find(shooterName).GetComponent<CarController>();
            }
            
            if (op != null)
            {
                op.isAlive = false;
                // Each opponent in range adds its own killCoins to cc.
                cc.coins += op.killCoins;
            }
            
            if (carC != null)
            {
                if (SceneManager.GetActiveScene().name.StartsWith("single_"))
                {
                    carC.Damage(dealtDamage);
                }
                else if (SceneManager.GetActiveScene().name.StartsWith("multi_") && carC != cc)
                {
                    carC.Damage(dealtDamage);
                }

                if (carC != cc)
                {
                    // Paid per collider whose object has a CarController other than cc. Two such
                    // cars in range give 2 × 35 = 70 coins.
                    cc.coins += carKillCoins;
                }
            }
        }
    }
}
