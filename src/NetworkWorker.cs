using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.Netcode;

/// <summary>
/// Configures a car on its first Update according to the scene type.
/// </summary>
public class NetworkWorker : NetworkBehaviour
{
    private void Update()
    {
        // In a scene whose name starts with "multi_", a copy not owned by this client loses
        // control, collision, spawning, colouring, power-up and vignette behaviour. It is retagged
        // and stops updating. An owned copy keeps checking every frame.
        if (SceneManager.GetActiveScene().name.StartsWith("multi_")) //if multiplayer
        {
            if (IsOwner == false)
            {
                cr.run = false;
                bc.isTrigger = true;
                cs.enabled = false;
                CS.enabled = false;
                pu.enabled = false;
                cdv.enabled = false;
                this.gameObject.tag = tagIfNotOwner;
                this.enabled = false; //disable this script
            }
        }
        else
        {
            // Outside multiplayer scenes, the listed components are destroyed, skipping null
            // entries, and then this component removes itself.
            foreach (Component c in onSingleplayerDestroy) if (c != null) Destroy(c);
            Destroy(this); //remove this script, its pretty pointless
        }
    }
    [SerializeField]
    private string tagIfNotOwner = "oCar";
    [SerializeField]
    private CarController cr;
    [SerializeField]
    private BoxCollider bc;
    [SerializeField]
    private CarSpawner cs;
    [SerializeField]
    private ColourSetter CS;
    [SerializeField]
    private PowerUps pu;
    [SerializeField]
    private CarDamageVingette cdv;
    [SerializeField]
    private List<Component> onSingleplayerDestroy;
}
