/*
 * Drives the scene's background and light colors, stepping them through a palette on musical
 * notes. One instance sets itself as `instance` in Awake. The static methods all reach the scene
 * objects through it, and they share the static palette, note counter and colour index, so Awake
 * must run before Init, GoToNextColor, EmitParticle or either GetColor. Start puts the inspector
 * defaults back. Init installs a level palette and a beat particle. GoToNextColor counts notes
 * and, at each threshold, schedules a particle burst followed by a background swap and a light
 * tween.
 */
using System;
using DG.Tweening;
using DynamicLight2D;
using UnityEngine;
using UnityEngine.U2D;


public class BGColorHelper : MonoBehaviour
{
    /// <summary>
    /// Static and filled from the player's light, both in ResetColor and, on demand, in
    /// GoToNextColor; every light tween in this class checks it first.
    /// </summary>
    public static DynamicLight targetLight;
    [SerializeField]
    public SpriteRenderer targetLightFake;

    [SerializeField]
    private Camera targetCamera;
    [SerializeField]
    private SpriteRenderer targetSprite;
    [SerializeField]
    private Color colorLightDefault;
    [SerializeField]
    private Color colorBackgroundDefault;
    [SerializeField]
    private float notesToChangeColor = 10;
    [SerializeField]
    private float alphaLight = 0.15f;
    [SerializeField]
    private float animateTime = 0.3f;

    [SerializeField]
    private ParticleSystem particleColor;
    /// <summary>
    /// A cached main-module view of particleColor, set in Awake; GoToNextColor writes lifetime and
    /// start colour through it before each burst.
    /// </summary>
    static ParticleSystem.MainModule particleMain;
    [SerializeField]
    private int particleColorEmit = 3;
    public ParticleSystem defaultParticleOnBeat;
    public ParticleSystem currParticleOnBeat;

    static bool stopped;
    /// <summary>
    /// Incremented before use, so the first change after Init shows index 1, since Init has already
    /// shown index 0.
    /// </summary>
    static int nextIndexColor = 0;
    static float noteCount = 0;
    static Color[] lightColors;
    static Color[] bgColors;

    static BGColorHelper instance;

    /// <summary>
    /// The palette is applied only when both arrays are non-empty. Otherwise the previous palette
    /// stays, but the beat particle is still swapped. Background targets jump to bgColors[0], and
    /// the lights tween to lightColors[0] over three times animateTime.
    /// </summary>
    public static void Init(Color[] bgs, Color[] lights, ParticleSystem particleMap)
    {
        if (bgs != null && bgs.Length > 0 && lights != null && lights.Length > 0)
        {
            nextIndexColor = 0;
            bgColors = bgs;
            lightColors = lights;
            if (instance.targetCamera)
            {
                instance.targetCamera.backgroundColor = bgColors[0];
            }
            if (instance.targetSprite)
            {
                instance.targetSprite.color = bgColors[0];
            }
            if (targetLight)
            {
                targetLight.LightMaterial.DOColor(GetColor(0), instance.animateTime * 3);
            }
            if (instance.targetLightFake)
            {
                instance.targetLightFake.DOColor(GetColor(0), instance.animateTime * 3);
            }
        }

        // Only a map-specific particle is stopped; the default one is left running and just has
        // Play called again below.
        if (instance.currParticleOnBeat != null && instance.currParticleOnBeat != instance.defaultParticleOnBeat)
        {
            instance.currParticleOnBeat.Stop();
        }

        // A given map particle becomes the beat particle; null falls back to the default one.
        if (particleMap != null)
        {
            instance.currParticleOnBeat = particleMap;
            instance.currParticleOnBeat.Play();
            return;
        }
        instance.currParticleOnBeat = instance.defaultParticleOnBeat;
        instance.currParticleOnBeat.Play();
    }

    public static void EmitParticle(int emitCount)
    {
        if (instance.currParticleOnBeat != null)
        {
            instance.currParticleOnBeat.Emit(emitCount);
        }
    }

    void Awake()
    {
        instance = this;
        currParticleOnBeat = defaultParticleOnBeat;
        // particleColor must be assigned, or Awake throws here.
        particleMain = particleColor.main;
    }

    private void Start()
    {
        nextIndexColor = 0;
        // ResetColor reads MapRegenaration.instance.player, which may not exist yet at Start; the
        // failure is only logged and the colours stay as they were.
        try
        {
            ResetColor(0);
        }
        catch (Exception e)
        {
            Debug.Log("BGColorHelper Start(): " + e.Message + " " + e.StackTrace);
        }
    }

    /// <summary>
    /// Backgrounds change immediately, while the lights tween to the default light colour over
    /// `time` with alpha forced to alphaLight. The beat particle returns to the default one.
    /// </summary>
    public void ResetColor(float time)
    {
        targetLight = MapRegenaration.instance.player.dynLight;
        if (targetCamera)
        {
            targetCamera.backgroundColor = colorBackgroundDefault;
        }
        if (targetSprite)
        {
            targetSprite.color = colorBackgroundDefault;
        }
        if (targetLight)
        {
            targetLight.LightMaterial.DOColor(new Color(colorLightDefault.r, colorLightDefault.g, colorLightDefault.b, alphaLight), time);
        }
        if (targetLightFake)
        {
            targetLightFake.DOColor(new Color(colorLightDefault.r, colorLightDefault.g, colorLightDefault.b, alphaLight), time);
        }

        if (instance.currParticleOnBeat != null && instance.currParticleOnBeat != instance.defaultParticleOnBeat)
        {
            instance.currParticleOnBeat.Stop();
        }
        instance.currParticleOnBeat = instance.defaultParticleOnBeat;
        instance.currParticleOnBeat.Play();
    }

    /// <summary>
    /// noteCount goes up on every call. With notesToChangeColor 10, a call passes only when
    /// noteCount % 10 == 9, i.e. the 9th call after a change, because a change resets the count to
    /// 0. `force` skips the count test but not the empty-palette test.
    /// </summary>
    public static void GoToNextColor(bool force = false)
    {
        noteCount++;
        if (bgColors != null && bgColors.Length > 0 && lightColors != null && lightColors.Length > 0)
        {
            if (noteCount % instance.notesToChangeColor != instance.notesToChangeColor - 1 && force == false)
            {
                return;
            }
        }
        else
        {
            return;
        }
        // Fetching a missing light ends this call without a change. noteCount is not reset, so the
        // next pass waits until the count reaches 19.
        if (targetLight == null)
        {
            targetLight = MapRegenaration.instance.player.dynLight;
            return;
        }
        if (stopped)
        {
            stopped = false;
            // -1 makes the next change increment to index 0, restarting both palettes from the
            // start.
            nextIndexColor = -1;
            return;
        }
        noteCount = 0;
        nextIndexColor++;
        // The index wraps separately for each palette, so palettes of different lengths drift
        // apart: with 3 backgrounds and 2 lights, index 4 gives background 1 and light 0.
        int indexColor = nextIndexColor % bgColors.Length;

        particleMain.startLifetime = instance.animateTime;
        int indexLight = nextIndexColor % lightColors.Length;
        particleMain.startColor = lightColors[indexLight];
        // The burst fires after 0.01 s. After a further 35% of animateTime the background swaps
        // and the light tweens over animateTime. The indices are captured in locals, so a later
        // change does not alter these pending callbacks.
        DOVirtual.DelayedCall(0.01f, () =>
        {
            instance.particleColor.Emit(instance.particleColorEmit);
            DOVirtual.DelayedCall(instance.animateTime * 0.35f, () =>
            {
                if (instance.targetCamera)
                {
                    instance.targetCamera.backgroundColor = bgColors[indexColor];
                }
                if (instance.targetSprite)
                {
                    instance.targetSprite.color = bgColors[indexColor];
                }
                if (targetLight)
                {
                    targetLight.LightMaterial.DOColor(GetColor(indexLight), instance.animateTime);
                }
                if (instance.targetLightFake)
                {
                    instance.targetLightFake.DOColor(GetColor(indexLight), instance.animateTime);
                }
            });
        });
    }

    /// <summary>
    /// Returns {background, light material colour}. The background is read from the camera, else
    /// from the sprite, else it is transparent black. targetLight must already be set.
    /// </summary>
    public static Color[] GetColor()
    {
        Color[] colors = new Color[2];
        if (instance.targetCamera)
        {
            colors[0] = instance.targetCamera.backgroundColor;
        }
        else if (instance.targetSprite)
        {
            colors[0] = instance.targetSprite.color;
        }
        else
        {
            colors[0] = new Color();
        }
        colors[1] = targetLight.LightMaterial.color;
        return colors;
    }

    /// <summary>
    /// With no palette or an index at or beyond its length, this returns transparent black;
    /// otherwise it returns the palette colour with alpha replaced by alphaLight.
    /// </summary>
    public static Color GetColor(int index = 0)
    {
        if (lightColors == null || lightColors.Length <= index)
            return new Color();
        return new Color(lightColors[index].r, lightColors[index].g, lightColors[index].b, instance.alphaLight);
    }
}
