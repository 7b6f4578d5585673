/*
 * Keeps the number of spawned opponents up to Max by placing at most one per frame at a random
 * point dropped onto the ground. It runs in single-player scenes and on the server, where each new
 * opponent is also network-spawned. opponentsAlive is the list that OpponentController removes
 * dead opponents from, and the text shows Max and its count. On the server, the first frame that
 * still has room to spawn also reads Max and the x/z spawn ranges from config files, writing
 * default values first when the files are missing.
 */
using Unity.Netcode;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using TMPro;

public class OpponentSpawner : NetworkBehaviour
{
    public float Max = 100f;
    public List<GameObject> opponents;
    public float Spawned = 0;
    public List<GameObject> opponentsAlive;
    public TextMeshProUGUI opponentTxt;
    public Vector2 xRange = new Vector2(-10000f, 10000f), zRange = new Vector2(-10000f, 10000f);

    private static readonly string resourcesPath = "";

    private bool hasCreatedFile = false;

    void Update()
    {
        if (SceneManager.GetActiveScene().name.StartsWith("single_"))
        {
            // Single-player scenes take Max from PlayerPrefs every frame. Unity returns 0 for a
            // missing key, in which case nothing spawns.
            Max = PlayerPrefs.GetFloat("single_max_opponents");
        }

        if (SceneManager.GetActiveScene().name.StartsWith("single_") || IsServer)
        {
            opponentTxt.SetText(Max + "/" + opponentsAlive.Count, true);

            if (Spawned < Max)
            {
                float x = Random.Range(xRange.x, xRange.y);
                float z = Random.Range(zRange.x, zRange.y);

                Vector3 spawnPosition = new Vector3(x, 0f, z);

                RaycastHit hit;
                // The ray starts 100 units above the chosen point and looks straight down. A miss
                // spawns nothing, and a new point is tried next frame. A hit places the opponent
                // 0.1 above the surface.
                if (Physics.Raycast(spawnPosition + Vector3.up * 100f, Vector3.down * 200f, out hit))
                {
                    spawnPosition.y = hit.point.y + 0.1f;

                    Spawned += 1;

                    GameObject opponentPrefab = opponents[Random.Range(0, opponents.Count)];
                    GameObject opponent = Object.Instantiate(opponentPrefab, spawnPosition, Quaternion.identity, transform);
                    // The name uses the count after incrementing, so the third spawn of a prefab
                    // named P is "opponent_P_3".
                    opponent.name = "opponent_" + opponentPrefab.name + "_" + Spawned;
                    opponentsAlive.Add(opponent);

                    if (IsServer)
                    {
                        NetworkObject component = opponent.GetComponent<NetworkObject>();
                        component.Spawn();
                    }

                    Debug.Log("Spawned opponent " + Spawned + "/" + Max);
                }
            }
            else return;

            // This block is reached only in frames that did not return, that is while Spawned <
            // Max. The first server spawn therefore still uses the ranges set before this block,
            // until the config values replace them.
            if (IsServer && !hasCreatedFile)
            {
                string configFolderPath = resourcesPath + "config";
                if (!System.IO.Directory.Exists(configFolderPath))
                {
                    System.IO.Directory.CreateDirectory(configFolderPath);
                }

                string opponentsConfigFilePath = resourcesPath + "config/opponents.conf";
                if (!System.IO.File.Exists(opponentsConfigFilePath))
                {
                    System.IO.File.WriteAllText(opponentsConfigFilePath, "100");
                }
                if (float.TryParse(System.IO.File.ReadAllText(opponentsConfigFilePath), out var result))
                {
                    Max = result;
                }
                else
                {
                    Debug.Log("Could not get max opponent amount! Using default.");
                }

                hasCreatedFile = true;

                // float.Parse throws on text that is not a number. The helper substitutes the
                // default only for missing, empty or whitespace-only files.
                xRange = new Vector2(float.Parse(LoadTxtFileFromConfigSlashOpponentDirectory("x1", "-1000")), float.Parse(LoadTxtFileFromConfigSlashOpponentDirectory("x2", "1000")));
                zRange = new Vector2(float.Parse(LoadTxtFileFromConfigSlashOpponentDirectory("z1", "-1000")), float.Parse(LoadTxtFileFromConfigSlashOpponentDirectory("z2", "1000")));

            }
        }
    }


    private string LoadTxtFileFromConfigSlashOpponentDirectory(string fileNameToLoadFrom, string defaultValue)
    {
        string configFolderPath = resourcesPath + "config";
        if (!System.IO.Directory.Exists(configFolderPath))
        {
            System.IO.Directory.CreateDirectory(configFolderPath);
        }

        string opponentConfigFolderPath = resourcesPath + "config/opponent";
        if (!System.IO.Directory.Exists(opponentConfigFolderPath))
        {
            System.IO.Directory.CreateDirectory(opponentConfigFolderPath);
        }

        string opponentsConfigFilePath = resourcesPath + "config/opponent/" + fileNameToLoadFrom + ".conf";
        if (!System.IO.File.Exists(opponentsConfigFilePath))
        {
            System.IO.File.WriteAllText(opponentsConfigFilePath, defaultValue);
        }

        string txtFileContent = System.IO.File.ReadAllText(opponentsConfigFilePath);

        return string.IsNullOrWhiteSpace(txtFileContent) ? defaultValue : txtFileContent;
    }
}
