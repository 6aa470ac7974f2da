/*
 * Serializable prefabs and colors for one map theme; Load pulls every sprite under the Resources
 * folder named by path and frees them ten seconds later, with isLoaded marking that window.
 */
using UnityEngine;
using System;
using DG.Tweening;

[Serializable]
public class MapPrefab
{
    public string name;
    public string path;
    public MapChild childPrefab;

    public MapCorner cornerPrefab;
    public MapJumpBorder jumpPrefab;

    public TrashChild[] trashObjPrefabs;

    public Color[] bgColors;
    public Color[] lightColors;

    public CircleEfx normalEfxPrefab, perfectEfxPrefab;
    public ParticleSystem particle;
    [HideInInspector]
    public bool isLoaded;
    public void Load()
    {
        Resources.Load<Sprite>(path + "/" + path.ToLower() + "_action_normal");
        var sprs = Resources.LoadAll<Sprite>(path);
        Debug.Log(sprs.Length);
        isLoaded = true;
        // The final true ignores time scale, so unloading happens after ten real seconds even
        // while paused.
        DOVirtual.DelayedCall(10f, delegate {
            foreach (var item in sprs)
            {
                Resources.UnloadAsset(item);
            }
            Resources.UnloadUnusedAssets();
            isLoaded = false;
            }, true);
    }
}
