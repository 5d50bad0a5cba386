/*
 * Toggles this object between a bound carry state and a free state when the bind key is pressed,
 * once gameplay has started. Binding switches off the distance joint, stops spin, makes body
 * turning sharper, puts the head into carry mode, resets its flip and hides the neck sprites.
 * Unbinding turns the joint back on as a maximum-length tether, clears all motion, restores
 * smoother turning, leaves carry mode, and shows the neck again at this object's position. The
 * cooldown is started by unbinding and only blocks the next bind.
 */
using UnityEngine;

public class Bring : MonoBehaviour
{
    public bool bind = false;
    DistanceJoint2D distanceJoint;
    TeloRot bodyRotation;
    Rigidbody2D rb;
    HeadMovement headMovement;
    SmoothTurnAndFlipNoBack headRotator;
    GameObject neck;

    private GameSettings settings;
    /// <summary>
    /// Bind is refused before this Time.time; starting at 0 allows the first bind at once. Example:
    /// unbinding at 10 s with a BindCooldown of 2 sets it to 12 s.
    /// </summary>
    private float nextBindTime = 0f;

    void Start()
    {
        settings = GameSettings.Instance;
        bodyRotation = GetComponent<TeloRot>();
        distanceJoint = GetComponent<DistanceJoint2D>();
        rb = GetComponent<Rigidbody2D>();
        headMovement = FindAnyObjectByType<HeadMovement>();
        headRotator = FindAnyObjectByType<SmoothTurnAndFlipNoBack>();
        neck = GameObject.Find("NEck");
    }

    void Update()
    {
        // Start fills settings, so a missing GameSettings instance leaves the key ignored for the
        // whole session.
        if (!GameSettings.HasGameplayStarted || settings == null)
            return;

        if (Input.GetKeyDown(settings.BindKey))
        {
            // Если ещё не закреплены и прошёл кулдаун, закрепляемся
            if (!bind && Time.time >= nextBindTime)
            {
                Bind();
            }
            // Если уже закреплены, открепляемся
            else if (bind)
            {
                unBind();
            }
        }
    }

    public void Bind()
    {
        // Repeats Update's check so a direct call from elsewhere still respects the bound state
        // and the cooldown.
        if (bind || Time.time < nextBindTime)
            return; // Уже закреплены или ещё на кулдауне

        bind = true;
        GameAudioController.PlaySound(GameSoundId.Bind);

        // Блокируем растяжение
        if (distanceJoint != null)
        {
            // The joint stays off while bound; unBind enables it and overwrites both values set
            // here.
            distanceJoint.enabled = false;
            distanceJoint.distance = settings.BindMinDistance;
            distanceJoint.maxDistanceOnly = false;
        }

        // Снижаем вращательную инерцию
        if (rb != null)
        {
            rb.angularVelocity = 0f;
        }

        if (bodyRotation != null)
        {
            bodyRotation.SmoothTime = settings.BodyRotationBoundSmoothTime; // меньше - резче разворот
            bodyRotation.StartCarryEnterTurn();
        }

        if (headMovement != null)
        {
            headMovement.EnterCarryMode();
        }

        if (headRotator != null)
        {
            headRotator.ResetFlipForBind();
        }

        if (neck != null)
        {
            // GetComponentsInChildren also returns the neck object's own renderer, so the whole
            // neck is hidden.
            foreach (var spriteRenderer in neck.GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.enabled = false;
            }
        }
    }

    public void unBind()
    {
        // No guard here: calling it while already free still plays the sound and restarts the
        // cooldown.
        bind = false;
        GameAudioController.PlaySound(GameSoundId.Unbind);
        nextBindTime = Time.time + settings.BindCooldown;

        if (distanceJoint != null)
        {
            distanceJoint.enabled = true;
            // With maxDistanceOnly the joint limits only how far apart the bodies get, not how
            // close.
            distanceJoint.maxDistanceOnly = true;
            distanceJoint.distance = settings.BindMaxDistance;
        }

        // Восстанавливаем вращение и убираем накопившийся угловой импульс
        if (rb != null)
        {
            // Zeroing both velocities keeps momentum built up while bound from flinging the body
            // on release.
            rb.velocity = Vector2.zero;
            rb.angularVelocity = 0f;
        }

        if (bodyRotation != null)
        {
            bodyRotation.StopCarryEnterTurn();
            bodyRotation.SmoothTime = settings.BodyRotationUnboundSmoothTime; // возвращаем более плавный поворот
        }

        if (headMovement != null)
        {
            headMovement.ExitCarryMode();
        }

        if (neck != null)
        {
            foreach (var t in neck.GetComponentsInChildren<Transform>())
            {
                // Every neck transform, the root included, is moved onto this object so the neck
                // reappears here rather than where it was hidden.
                t.position = transform.position;
            }

            foreach (var spriteRenderer in neck.GetComponentsInChildren<SpriteRenderer>())
            {
                spriteRenderer.enabled = true;
            }
        }
    }
}
