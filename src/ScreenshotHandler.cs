using System.IO;
using UnityEngine;

/// <summary>
/// Renders the main camera at the asked size and saves the image as a PNG file beside the
/// player's data.
/// </summary>
public static class ScreenshotHandler
{
    public static void TakeScreenshot_Static(int width, int height)
    {
        Camera camera = Camera.main;
        RenderTexture renderTexture = new RenderTexture(width, height, 24);
        camera.targetTexture = renderTexture;
        camera.Render();

        RenderTexture.active = renderTexture;
        Texture2D image = new Texture2D(width, height);
        image.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        camera.targetTexture = null;
        RenderTexture.active = null;

        string path = Path.Combine(Application.persistentDataPath, "Screenshot_" + System.DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".png");
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllBytes(path, image.EncodeToPNG());
        Debug.Log("Screenshot saved to " + path);
    }
}
