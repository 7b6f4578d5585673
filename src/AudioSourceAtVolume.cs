/*
 * Sets the attached audio source's volume from the player's cloud-stored master or music setting,
 * chosen by isMaster, and falls back to 100 when that key does not exist; reload can be called
 * again to reapply a changed setting.
 */
using UnityEngine;

public class AudioSourceAtVolume : MonoBehaviour
{
    public AudioSource audioSource;
    public bool isMaster = true;
    public float divider = 1.0f;

    void Awake()
    {
        reload();
    }

    public void reload()
    {
        int defaultVolume = 100;
        int actualVolume = 100;
        bool exists = false;
        if (isMaster)
        {
            actualVolume = CloudDatabaseHandler.PlayerCloud.GetInt("master_volume");
            exists = CloudDatabaseHandler.PlayerCloud.Exists("master_volume");
        }
        else
        {
            actualVolume = CloudDatabaseHandler.PlayerCloud.GetInt("music_volume");
            exists = CloudDatabaseHandler.PlayerCloud.Exists("music_volume");
        }
        if (exists) 
        {
            
            defaultVolume = actualVolume;
        }
        
        // Stored values are percentages, so a setting of 80 with divider 2 gives 80 / 2 / 100 =
        // 0.4.
        audioSource.volume = defaultVolume / divider / 100.0f;
    }
}
