using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Each frame it scans all objects and their children, and gives each matching car in a "multi_"
/// scene one name tag.
/// </summary>
public class Tagger : MonoBehaviour
{
    public GameObject nameTagPrefab;
    public string[] tagsToWatch;
    
    private List<GameObject> spawnedCars = new List<GameObject>();

    void Update()
    {
        // Iterate through all game objects in the scene
        foreach (GameObject obj in FindObjectsOfType<GameObject>())
        {
            // Check if the object has a tag from the array
            CheckForMatchingTags(obj);
        }
    }

    private void CheckForMatchingTags(GameObject obj)
    {
        bool hasMatchingTag = false;

        foreach (string tag in tagsToWatch)
        {
            if (obj.CompareTag(tag))
            {
                hasMatchingTag = true;
                break;
            }
        }

        // A name still holding "(Clone)" has not been renamed yet, so tagging waits for the
        // "car_..._..." name.
        if (hasMatchingTag && !spawnedCars.Contains(obj) && !obj.name.Contains("(Clone)")) // Check if the name doesn't contain "(Clone)"
        {
            if (SceneManager.GetActiveScene().name.StartsWith("multi_")) // Check if the scene name starts with "multi_"
            {
                spawnedCars.Add(obj);

                // Create a new name tag game object and place it inside this object's hierarchy
                GameObject newNameTag = Instantiate(nameTagPrefab, obj.transform.position, Quaternion.identity, transform);

                // Set the GameObject to follow to the found object
                newNameTag.GetComponent<NameTag>().objectToFollow = obj.name;
                
                // The name needs at least one '_', or index 1 throws.
                var objectName = obj.name.Split('_');
                
                var uniqueTagName = "tag_" + objectName[1];

                newNameTag.name = uniqueTagName;

                StartCoroutine(setNameTag(newNameTag, obj));
            }
        }

        // Recursively check child objects
        foreach (Transform child in obj.transform)
        {
            CheckForMatchingTags(child.gameObject);
        }
    }
    
    private IEnumerator setNameTag(GameObject newNameTag, GameObject obj)
    {
        // Splitting into at most 3 parts keeps any underscores inside the username. The name needs
        // two '_', or index 2 throws.
        var objectName = obj.name.Split(new[] { '_' }, 3);
    
        var username = objectName[2];
        
        string url = "https://avatars.example/auth/util/getavatar.php?" + System.Uri.EscapeDataString(username);
        
        using UnityWebRequest www = UnityWebRequest.Get(url);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
        }
        else
        {
            // The response body is used as the avatar URL.
            var avatarUrl = www.downloadHandler.text;
            
            newNameTag.GetComponent<NameTag>().setTag(username, avatarUrl);
        }
    }
}
