using System.Collections;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps a label above the object named objectToFollow, turned toward the object tagged
/// tagToLookAt.
/// </summary>
public class NameTag : MonoBehaviour
{
    public float offsetHeight = 0.5f; // Height offset from the bottom of the car
    public string objectToFollow = "car_own"; // Default object to follow
    public string tagToLookAt = "MainCamera"; // Tag of the object to look at
    private GameObject targetObject;
    private Transform objectToLookAt;

    public TextMeshProUGUI usernameText;
    public RawImage avatarImage;

    /// <summary>
    /// Start runs after Instantiate returns, so the objectToFollow name that Tagger sets right
    /// after spawning is already in place here.
    /// </summary>
    void Start()
    {
        // Find the target object based on the objectToFollow string
        targetObject = GameObject.Find(objectToFollow);

        if (targetObject == null)
        {
            Debug.LogWarning("Could not find object with name " + objectToFollow);
        }

        // Find the object to look at based on the tag
        GameObject objectToLookAtGameObject = GameObject.FindGameObjectWithTag(tagToLookAt);

        if (objectToLookAtGameObject != null)
        {
            objectToLookAt = objectToLookAtGameObject.transform;
        }
        else
        {
            Debug.LogWarning("Could not find object with tag " + tagToLookAt);
        }
    }

    /// <summary>
    /// In "single_" scenes the label comes from PlayerPrefs. Elsewhere it waits for setTag.
    /// </summary>
    void Awake()
    {
        if (SceneManager.GetActiveScene().name.StartsWith("single_")) // Check if the scene name starts with "single_"
        {
            usernameText.text = PlayerPrefs.GetString("username");
            StartCoroutine(SetAvatarToUrl(PlayerPrefs.GetString("avatar")));
        }
    }

    void LateUpdate()
    {
        // Update position and rotation of the 2D element
        if (targetObject != null)
        {
            // Get the height offset from the bottom of the car
            float heightOffset = GetHeightOffset(targetObject) + offsetHeight;

            // Set the position of the 2D element
            transform.position = targetObject.transform.position + new Vector3(0, heightOffset, 0);

            // Rotate the 2D element to look at the object with the specified tag
            if (objectToLookAt != null)
            {
                transform.LookAt(objectToLookAt.position);
            }
        }
    }

    float GetHeightOffset(GameObject car)
    {
        // Get the boundaries of the car
        RaycastHit hit;
        // With no hit, the label sits only offsetHeight above the pivot.
        if (Physics.Raycast(car.transform.position, Vector3.down, out hit))
        {
            // Return the distance from the car to the ground
            return hit.distance;
        }

        // Default height offset
        return 0f;
    }

    IEnumerator SetAvatarToUrl(string avatarUrl)
    {
        using UnityWebRequest www = UnityWebRequestTexture.GetTexture(avatarUrl);
        yield return www.SendWebRequest();

        // On failure the error is logged and the current texture is kept.
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
        }
        else
        {
            var avatarTexture = ((DownloadHandlerTexture)www.downloadHandler).texture;
            avatarImage.texture = avatarTexture;
        }
    }

    public void setTag(string username, string avatarUrl)
    {
        usernameText.text = username;
        StartCoroutine(SetAvatarToUrl(avatarUrl));
    }
}
