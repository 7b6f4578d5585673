/*
 * Authenticates the player against a web portal and then shows the start screen. Start posts any
 * saved token, and the login button posts the typed credentials. A valid reply to either saves the
 * username to PlayerPrefs, loads the avatar via SetAvatar, enables the music and start objects,
 * calls PlayerCloud.Create and hides the auth panel. SetAvatar reads the username back from
 * PlayerPrefs, so it must be saved first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using System.Collections;

public class Login : MonoBehaviour
{
    public TMP_InputField usernameField;
    public TMP_InputField passwordField;
    public TextMeshProUGUI resultText;
    public GameObject auth;
    public GameObject start;
    public TextMeshProUGUI usernameText;
    public RawImage avatarImage;
    public GameObject music;

    void Start()
    {
        StartCoroutine(CheckCurrentToken());
    }

    public void LoginButton()
    {
        StartCoroutine(LoginRequest());
    }

    /// <summary>
    /// The reply is plain text: anything starting with finish(valid) is parsed for a token(...)
    /// field, exactly finish(invalid) reports bad credentials, and anything else is shown as a
    /// generic error.
    /// </summary>
    IEnumerator LoginRequest()
    {
        string username = usernameField.text;
        string password = passwordField.text;

        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("password", password);

        using UnityWebRequest request = UnityWebRequest.Post("https://game-portal.example/auth/util/requesttoken.php", form);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(request.error);
            yield break;
        }

        string response = request.downloadHandler.text;

        if (response.Trim().StartsWith("finish(valid)"))
        {
            string finishText = response.Trim();

            string startTag = "token(";
            string endTag = ")";

            // For "finish(valid) token(abc123)", startIndex lands just past token(, and searching
            // for ) from there skips the one closing finish(valid), giving abc123.
            int startIndex = finishText.IndexOf(startTag) + startTag.Length;
            int endIndex = finishText.IndexOf(endTag, startIndex);

            string token = finishText.Substring(startIndex, endIndex - startIndex);

            // The saved token lets CheckCurrentToken restore the session next time, and the
            // username must be stored before SetAvatar reads it.
            PlayerPrefs.SetString("token", token);
            PlayerPrefs.SetString("username", username);
            PlayerPrefs.Save();
            
            music.SetActive(true);
            start.SetActive(true);

            usernameText.text = username;
            // Waiting here makes the avatar fetch finish, successfully or not, before
            // PlayerCloud.Create runs and the auth panel is hidden.
            yield return StartCoroutine(SetAvatar());

            Debug.Log(CloudDatabaseHandler.PlayerCloud.Create());

            auth.SetActive(false);
        }
        else if (response.Trim() == "finish(invalid)")
        {
            resultText.text = "Invalid credentials.";
        }
        else
        {
            resultText.text = "Error logging in!";
        }
    }

    /// <summary>
    /// The portal answers with an image URL as plain text, queried by the raw username; that URL is
    /// cached under avatar and then downloaded as a texture.
    /// </summary>
    IEnumerator SetAvatar() {
        string username = PlayerPrefs.GetString("username");

        string uri = "https://game-portal.example/auth/util/getavatar.php?" + username;

        using UnityWebRequest www = UnityWebRequest.Get(uri);

        yield return www.SendWebRequest();

        // Either failure is only logged and the image keeps its previous texture; the coroutine
        // still ends normally, so the caller carries on.
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(www.error);
        }
        else
        {
            string imageUrl = www.downloadHandler.text;

            PlayerPrefs.SetString("avatar", imageUrl);
            PlayerPrefs.Save();

            using UnityWebRequest imageRequest = UnityWebRequestTexture.GetTexture(imageUrl);

            yield return imageRequest.SendWebRequest();

            if (imageRequest.result != UnityWebRequest.Result.Success)
            {
                Debug.Log(imageRequest.error);
            }
            else
            {
                Texture2D texture = ((DownloadHandlerTexture)imageRequest.downloadHandler).texture;

                avatarImage.texture = texture;
            }
        }
    }

    /// <summary>
    /// An absent token is sent as an empty string; only a valid reply changes the UI, so otherwise
    /// the auth panel stays up.
    /// </summary>
    IEnumerator CheckCurrentToken()
    {
        WWWForm form = new WWWForm();
        form.AddField("token", PlayerPrefs.GetString("token"));

        using UnityWebRequest request = UnityWebRequest.Post("https://game-portal.example/auth/util/checktoken.php", form);
        yield return request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(request.error);
            yield break;
        }

        string response = request.downloadHandler.text;

        if (response.Trim().StartsWith("finish(valid)"))
        {
            string finishText = response.Trim();

            // Same parsing as the login reply, but it extracts the username(...) field instead.
            string startTag = "username(";
            string endTag = ")";

            int startIndex = finishText.IndexOf(startTag) + startTag.Length;
            int endIndex = finishText.IndexOf(endTag, startIndex);

            string username = finishText.Substring(startIndex, endIndex - startIndex);

            PlayerPrefs.SetString("username", username);
            PlayerPrefs.Save();

            start.SetActive(true);

            usernameText.text = username;

            yield return StartCoroutine(SetAvatar());
            
            music.SetActive(true);

            Debug.Log(CloudDatabaseHandler.PlayerCloud.Create());

            auth.SetActive(false);
        }
    }
}
