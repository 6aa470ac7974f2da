/*
 * The abstract base for player characters. It declares the state calls every character must
 * implement, resets local position in StartGame, and gives no-op or zero defaults for animation
 * speed and rotation.
 */
using System;
using UnityEngine;

public abstract class ZenCharacter : MonoBehaviour
{
    [HideInInspector]
    public bool isJumping;

    public virtual void StartGame()
    {
        transform.localPosition = Vector3.zero;
    }

    public abstract void Idle();
    public abstract void Move();
    public virtual void IsJumping(int isJump)
    {
        // 1 sets the flag; any other value clears it.
        isJumping = isJump == 1;
    }
    public abstract void Jump(float time, Action onCompleted);
    public abstract void Die(bool isCompleted, float delayTime = 2, System.Action onCompleted = null);

    public virtual void SetAnimationSpeed(float speed)
    {

    }

    public abstract void SetDirector(float rotate);

    public abstract void SetMoveParticleCollisionEnable(bool enable);

    public virtual float GetRotate()
    {
        return 0;
    }
}
