/*
 * Rotates this body about z to face the object named "Dragon head", or the mouse cursor in world
 * space while the Bring component's bind flag is set. Outside carry it eases with SmoothDampAngle
 * using SmoothTime, seeded from GameSettings.BodyRotationSmoothTime at Start and settable by other
 * code. During carry it snaps to the target angle each frame, except after StartCarryEnterTurn,
 * when it eases with CarryEnterSmoothTime until within half a degree. StopCarryEnterTurn cancels
 * that easing.
 */
using UnityEngine;

public class TeloRot : MonoBehaviour
{
    private GameSettings settings;
    private Transform targetTransform;
    private Bring bring;
    private float currentAngle;
    private float angleVelocity;
    private bool isEnteringCarry;

    public float SmoothTime { get; set; }

    private void Start()
    {
        settings = GameSettings.Instance;
        SmoothTime = settings.BodyRotationSmoothTime;
        targetTransform = GameObject.Find("Dragon head").transform;
        bring = GetComponent<Bring>();
        currentAngle = transform.eulerAngles.z;
    }

    public void StartCarryEnterTurn()
    {
        isEnteringCarry = true;
        angleVelocity = 0f;
        // Reseeding from the actual rotation makes the eased turn start where the body really is.
        currentAngle = transform.eulerAngles.z;
    }

    public void StopCarryEnterTurn()
    {
        isEnteringCarry = false;
        angleVelocity = 0f;
    }

    private void Update()
    {
        if (!GameSettings.HasGameplayStarted || settings == null)
        {
            return;
        }

        Vector2 direction = GetLookDirection();
        if (direction.sqrMagnitude <= 0.001f)
        {
            return;
        }

        // The -90 makes the transform's local up axis point along the direction; e.g. direction
        // (1, 0) gives -90 degrees.
        float rawTargetAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;

        if (bring != null && bring.bind)
        {
            if (isEnteringCarry)
            {
                float enterSmooth = Mathf.Max(0.01f, settings.CarryEnterSmoothTime);
                currentAngle = Mathf.SmoothDampAngle(
                    currentAngle,
                    rawTargetAngle,
                    ref angleVelocity,
                    enterSmooth,
                    settings.BodyRotationMaxSpeed);

                // Within 0.5 degrees the turn is finished: it snaps exactly and clears the
                // velocity so the next smoothing starts from rest.
                if (Mathf.Abs(Mathf.DeltaAngle(currentAngle, rawTargetAngle)) <= 0.5f)
                {
                    currentAngle = rawTargetAngle;
                    isEnteringCarry = false;
                    angleVelocity = 0f;
                }
            }
            else
            {
                currentAngle = rawTargetAngle;
                angleVelocity = 0f;
            }

            transform.rotation = Quaternion.Euler(0f, 0f, currentAngle);
            return;
        }

        currentAngle = Mathf.SmoothDampAngle(
            currentAngle,
            rawTargetAngle,
            ref angleVelocity,
            SmoothTime,
            settings.BodyRotationMaxSpeed);

        transform.rotation = Quaternion.Euler(0f, 0f, currentAngle);
    }

    private Vector2 GetLookDirection()
    {
        if (bring != null && bring.bind && Camera.main != null)
        {
            Vector3 mouseWorld = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouseWorld.z = transform.position.z;
            return mouseWorld - transform.position;
        }

        return targetTransform.position - transform.position;
    }
}
