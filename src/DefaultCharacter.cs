/*
 * A concrete ZenCharacter that maps state calls to animator triggers and particle bursts, and
 * eases the body's local rotation toward the angle set by SetDirector. Update runs that ease when
 * not jumping, spins the effect child while a run is active, and turns the shadow toward the
 * player's light. Jump and Die use DOScale tweens to 1 as timers, with their callbacks chained on
 * completion. Die stores its failure callback, and DeadParticleEmit runs it once.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class DefaultCharacter : ZenCharacter
{
    public Transform playerMain;
    public Transform playerEfx;
    public Transform playerShadow;
    public Animator animator;

    public FaceDirection faceDirection = FaceDirection.DOWN;
    /// <summary>
    /// Degree offsets subtracted from the aim angle in LookAt2D, so the chosen side of the sprite
    /// points at the target.
    /// </summary>
    public enum FaceDirection
    {
        UP = 270,
        DOWN = 90,
        LEFT = 180,
        RIGHT = 0,
    }

    [Space(10)]
    public ParticleSystem moveParticle;
    public int moveParticleEmit = 3;
    [Space(10)]
    public ParticleSystem jumpParticle;
    public int jumpParticleEmit = 32;
    [Space(10)]
    public ParticleSystem deadParticle;
    public int deadParticleEmit = 64;
    [Space(10)]
    public float totalTimeRotate = 0.1f;

    float elapsedTimeRotate = 0;
    float newRotate;
    float currRotate;

    System.Action actionOnDie;

    public void Update()
    {
        if (!isJumping)
        {
            // Lerps from currRotate to newRotate over totalTimeRotate, then holds exactly at
            // newRotate.
            if (elapsedTimeRotate < totalTimeRotate)
            {
                elapsedTimeRotate += Time.deltaTime;
                float rotate = Mathf.Lerp(currRotate, newRotate, elapsedTimeRotate / totalTimeRotate);
                playerMain.SetRotation2D(rotate, Space.Self);
            }
            else
            {
                playerMain.SetRotation2D(newRotate, Space.Self);
            }
        }

        if (MapRegenaration.instance != null && MapRegenaration.instance.player != null)
        {
            if (MapRegenaration.instance.player.isStart && !MapRegenaration.instance.player.isPause && !MapRegenaration.instance.player.isCompleted)
                playerEfx.SetRotation2D(playerEfx.GetRotation2D(Space.World) - 5 * animator.speed, Space.World);
            if (playerShadow)
                LookAt2D(playerShadow, MapRegenaration.instance.player.dynLightTransform, 10, faceDirection);
        }
    }

    public override void StartGame()
    {
        base.StartGame();
        transform.localPosition = Vector3.zero;
        isJumping = false;

        newRotate = 0;
        elapsedTimeRotate = 0;

        Idle();
    }

    public override void Idle()
    {
        transform.SetLocalY(0);
        animator.SetTrigger("Idle");

        if (moveParticle)
        {
            moveParticle.Stop();
        }
    }

    public override void Move()
    {
        animator.SetTrigger("Move");

        if (moveParticle)
        {
            moveParticle.Emit(moveParticleEmit);
            moveParticle.Play();
        }
    }

    public override void Jump(float time, Action onCompleted)
    {
        if (moveParticle)
        {
            moveParticle.Stop();
        }
        isJumping = true;

        // Cancels any earlier jump or die timer on this transform. The jump is two half-time
        // phases, with the jump burst at the midpoint.
        transform.DOKill();
        transform.DOScale(1, time * 0.5f).OnComplete(() =>
        {
            jumpParticle.Emit(jumpParticleEmit);
            transform.DOScale(1, time * 0.5f).OnComplete(() =>
            {
                // Running resumes after landing unless the game is paused. isJumping is cleared
                // before onCompleted, so the callback sees the character as landed.
                if (!MapRegenaration.instance.player.isPause)
                    Move();

                isJumping = false;
                onCompleted();
            });
        });

        animator.SetTrigger("Jump");
    }

    public override void Die(bool isCompleted, float delayTime = 2, Action onCompleted = null)
    {
        // After delayTime, a failed run triggers Die and keeps the callback for DeadParticleEmit;
        // the callback is stored only for a failed run.
        transform.DOScale(1, delayTime).OnComplete(() =>
        {
            if (!isCompleted)
            {
                animator.SetTrigger("Die");
                actionOnDie = onCompleted;
            }
        });

        // On success the prize sound plays, the character idles, and it snaps to the end tile's
        // position if one exists.
        if (isCompleted)
        {
            UIManager.SoundEfx("sfx_prize_reveal");
            animator.SetTrigger("Idle");
            MapChild mapEnd = MapRegenaration.instance.GetEnd();
            if (mapEnd != null)
            {
                transform.position = mapEnd.transform.position;
            }
        }
        if (moveParticle)
        {
            moveParticle.Stop();
        }
    }

    public void DeadParticleEmit()
    {
        if (deadParticle)
        {
            deadParticle.Emit(deadParticleEmit);
        }

        if (actionOnDie != null)
        {
            actionOnDie();
            // Cleared after running, so the callback fires at most once per Die.
            actionOnDie = null;
        }

        UIManager.SoundEfx("sfx_bombexplode");
    }

    public override void SetDirector(float rotate)
    {
        // Snaps to the previous target first, so the new ease starts from that target even if the
        // last ease had not finished.
        playerMain.SetRotation2D(newRotate, Space.Self);

        currRotate = playerMain.GetRotation2D(Space.Self);
        newRotate = rotate;

        elapsedTimeRotate = 0;
    }

    public override void SetMoveParticleCollisionEnable(bool enable)
    {
        if (moveParticle)
        {
            var col = moveParticle.collision;
            col.enabled = enable;
        }
    }

    public override void SetAnimationSpeed(float speed)
    {
        animator.speed = speed;
    }

    void LookAt2D(Transform face, Transform target, float speed, FaceDirection direction)
    {
        Vector3 vectorToTarget = target.position - face.position;
        // Atan2 gives the vector's angle in degrees, minus the facing offset: a target straight
        // above (90) with DOWN (90) gives rotation 0. Slerp with deltaTime × speed eases toward
        // that angle rather than snapping.
        Quaternion q = Quaternion.AngleAxis(Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg - (int)direction, Vector3.forward);
        face.rotation = Quaternion.Slerp(face.rotation, q, Time.deltaTime * speed);
    }

    private void OnDestroy()
    {
        transform.DOKill();
    }

    /// <summary>
    /// Returns the target angle, not the angle currently shown.
    /// </summary>
    public override float GetRotate()
    {
        return newRotate;
    }
}
