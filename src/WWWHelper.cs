/*
 * Loads assets for callers' coroutines and reports a LoadStatus cast to int with the result.
 * DoLoadResourceAsync reads from Resources. DoLoadFile gives byte[] or AudioClip. With a fileName,
 * DoLoadFile downloads url into a file under persistentDataPath once and from then on reads that
 * file; without one, it reads url as a local path.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public enum LoadStatus
{
    Error = -1,
    Loading = 0,
    Success = 1
}

/// <summary>
/// Loads game data from Resources, local files or the web. Downloads are kept in a cache file
/// under persistentDataPath, named by the caller, and read from there the next time.
/// </summary>
public static class WWWHelper
{
    public static bool IsConnected => ConnectionHelper.IsConnected;

    public static bool IsCached(string fileName)
    {
        // An empty name is never cached.
        return !string.IsNullOrEmpty(fileName) && File.Exists(CachePath(fileName));
    }

    public static string CachePath(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, fileName);
    }

    public static IEnumerator DoLoadResourceAsync<T>(Action<int, T> onDone, string path) where T : UnityEngine.Object
    {
        ResourceRequest request = Resources.LoadAsync<T>(path);
        yield return request;
        var asset = request.asset as T;
        // Error, with a null asset, also when the asset exists but is not a T.
        onDone((int)(asset != null ? LoadStatus.Success : LoadStatus.Error), asset);
    }

    /// <summary>
    /// T is byte[] or AudioClip. With an empty fileName nothing is cached and url is read as it
    /// is; timeout is in seconds.
    /// </summary>
    public static IEnumerator DoLoadFile<T>(Action<int, T> onDone, string url, string fileName, int timeout = 30) where T : class
    {
        string source = url;
        if (!string.IsNullOrEmpty(fileName))
        {
            string cache = CachePath(fileName);
            // An existing cache file is used as is, with no check that it came from this url.
            if (!File.Exists(cache))
            {
                using (var request = UnityWebRequest.Get(url))
                {
                    request.timeout = timeout;
                    yield return request.SendWebRequest();
                    if (request.isNetworkError || request.isHttpError)
                    {
                        UILog.LogError("[WWWHelper] " + url + ": " + request.error);
                        onDone((int)LoadStatus.Error, null);
                        yield break;
                    }
                    // The file is written only after a successful request, so an error leaves no
                    // cache file and the next call downloads again.
                    File.WriteAllBytes(cache, request.downloadHandler.data);
                }
            }
            source = cache;
        }

        // File reads cannot fetch a web url, so with an empty fileName url must be a local path
        // here.
        if (typeof(T) == typeof(byte[]))
        {
            if (!File.Exists(source))
            {
                UILog.LogError("[WWWHelper] " + source + " NOT FOUND");
                onDone((int)LoadStatus.Error, null);
                yield break;
            }
            onDone((int)LoadStatus.Success, File.ReadAllBytes(source) as T);
            yield break;
        }

        // The extension picks the decoder: .wav in any case gives WAV, and everything else is
        // decoded as MPEG.
        var type = source.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) ? AudioType.WAV : AudioType.MPEG;
        using (var request = UnityWebRequestMultimedia.GetAudioClip("file://" + Path.GetFullPath(source), type))
        {
            yield return request.SendWebRequest();
            AudioClip clip = request.isNetworkError || request.isHttpError ? null : DownloadHandlerAudioClip.GetContent(request);
            if (clip == null)
            {
                // A failed decode without a request error is logged as not an audio file.
                UILog.LogError("[WWWHelper] " + source + ": " + (request.error ?? "not an audio file"));
            }
            onDone((int)(clip != null ? LoadStatus.Success : LoadStatus.Error), clip as T);
        }
    }
}
