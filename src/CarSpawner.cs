/*
 * Places the locally controlled car at a random spot on the ground before play starts, in
 * networked scenes for the owner and in any scene named "single_…". Each frame until it succeeds,
 * Update hides the on-screen display, shows the info panel's "spawning" child and pauses time. It
 * then tries one random X/Z point, and on success restores the UI and time and stops for good.
 */
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CarSpawner : NetworkBehaviour
{
    public Vector2 xRange = new Vector2(-10000, 10000); // Range for the X-axis
    public Vector2 zRange = new Vector2(-10000, 10000); // Range for the Z-axis

    public string groundLayerName = "ground"; // The name of the ground layer

    /// <summary>
    /// Set only after a successful placement; once true, Update does nothing.
    /// </summary>
    private bool carMoved = false;
    private GameObject osd;
    private GameObject infoPanel;

    void Update()
    {
        if (IsOwner || SceneManager.GetActiveScene().name.StartsWith("single_")) // Check if the scene name starts with "single_"
        {
            if (!carMoved)
            {
                // FindWithTag skips inactive objects, so once osd is hidden the lookup fails and
                // the cached field keeps the reference for later frames.
                if (GameObject.FindWithTag("osd"))
                {
                    osd = GameObject.FindWithTag("osd");
                }
            
                if (osd != null)
                {
                    osd.SetActive(false);
                }
                
                if (GameObject.FindWithTag("infoPanel"))
                {
                    infoPanel = GameObject.FindWithTag("infoPanel");
                }
            
                if (infoPanel != null)
                {
                    infoPanel.SetActive(true);
                    infoPanel.transform.Find("spawning").gameObject.SetActive(true);
                }

                // Time stays paused across failed attempts; Update still runs at timeScale 0, so
                // retries continue every frame.
                Time.timeScale = 0;
                if (transform)
                {
                    float randomX = Random.Range(xRange.x, xRange.y);
                    float randomZ = Random.Range(zRange.x, zRange.y);
                    
                    // Create the random position vector
                    Vector3 randomPosition = new Vector3(randomX, 0f, randomZ);
                    
                    // Raycast from above the random position downwards to find the ground layer
                    RaycastHit hit;
                    // The ray starts at y 100, so ground higher than that is missed. Because no
                    // maximum distance is passed, the 200 only sets the direction and the ray is
                    // unlimited.
                    if (Physics.Raycast(randomPosition + Vector3.up * 100f, Vector3.down * 200f, out hit))
                    {
                        // Only the first surface hit is checked. If it is not ground, nothing
                        // changes and the next frame tries a new random point.
                        if (LayerMask.LayerToName(hit.collider.gameObject.layer) == groundLayerName)
                        {
                            // For example, a hit at y 12.3 places the car at y 12.4, just above
                            // the surface.
                            randomPosition.y = hit.point.y + 0.1f;

                            // Move the car to the random position
                            transform.position = randomPosition;

                            if (osd != null)
                            {
                                osd.SetActive(true);
                            }

                            if (infoPanel != null)
                            {
                                infoPanel.transform.Find("spawning").gameObject.SetActive(false);
                                infoPanel.SetActive(false);
                            }

                            Time.timeScale = 1;
                        
                            carMoved = true;
                        }
                    }
                }
            }
        }
    }
}
