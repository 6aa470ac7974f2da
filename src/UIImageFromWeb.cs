/*
 * Downloads an image from a URL and sets it as the sprite of the Image on the same object. This
 * happens at Start when loadAtStart is set, or whenever Download is called. The download runs as a
 * coroutine on this component.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class UIImageFromWeb : MonoBehaviour
{
    private Image image;

    [SerializeField]
    private bool loadAtStart = true;

    public string url;

    // Use this for initialization
    private void Start()
    {
        if (this.loadAtStart)
            this.Download(this.url);
    }

    public void Download(string url)
    {
        StartCoroutine(LoadFromWeb(url));
    }

    public IEnumerator LoadFromWeb(string url)
    {
        // A null or empty url ends the coroutine without sending a request.
        if (!string.IsNullOrEmpty(url))
        {
            UnityWebRequest request = new UnityWebRequest(url);
            // true requests a readable texture.
            DownloadHandlerTexture download = new DownloadHandlerTexture(true);
            request.downloadHandler = download;
            yield return request.SendWebRequest();
            if (!request.isNetworkError && !request.isHttpError)
            {
                Texture2D texture = download.texture;
                // The sprite covers the whole texture, with its pivot at the bottom-left corner
                // and one pixel per world unit.
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero, 1f);

                // The Image is looked up here, on the first successful download.
                if (image == null)
                    image = GetComponent<Image>();
                image.sprite = sprite;
            }
            // Reached on success and on error alike. On error, the current sprite is left
            // unchanged.
            request.Dispose();
        }
    }
}
