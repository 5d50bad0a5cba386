/*
 * Turns and flips the head toward the cursor on each LateUpdate. While Bring's bind is set, the
 * head is forced to face right and its angle follows the line from the cursor to the body with no
 * smoothing. Otherwise the code picks a facing side, clamps the angle to HeadMaxTurnAngle measured
 * from that side, and smooths both the rotation and the x-scale flip. ResetFlipForBind clears the
 * smoothing state and faces the head right immediately.
 */
using UnityEngine;

public class SmoothTurnAndFlipNoBack : MonoBehaviour
{
    private GameSettings settings;
    private float currentAngle;
    private float angleVelocity;
    private float scaleVelocity;

    private Bring bring;
    private Transform bodyTransform;

    private bool faceRight = true;
    private float currentScaleX = 1f;

    private void Start()
    {
        settings = GameSettings.Instance;
        currentAngle = transform.eulerAngles.z;
        currentScaleX = transform.localScale.x;
        // The starting facing side comes from the sign of the initial x scale.
        faceRight = currentScaleX >= 0f;
        bring = FindAnyObjectByType<Bring>();

        if (bring != null)
        {
            bodyTransform = bring.transform;
        }
    }

    private void LateUpdate()
    {
        // Determine direction based on mode
        Vector2 direction = GetLookDirection();

        // A near-zero direction leaves the head's current pose unchanged, which also avoids taking
        // Atan2 of zero.
        if (direction.sqrMagnitude < 0.001f)
            return;

        float targetAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        // During carry mode, do not flip
        if (bring != null && bring.bind)
        {
            currentAngle = targetAngle;
            angleVelocity = 0f;
            scaleVelocity = 0f;

            SetFaceRightScale();
            transform.rotation = Quaternion.Euler(0f, 0f, currentAngle);
            return;
        }

        // When the head faces left, the angle is measured from 180°. For example, a target of 170°
        // gives DeltaAngle(180, 170) = -10.
        float signedAngle = faceRight
            ? targetAngle
            : Mathf.DeltaAngle(180f, targetAngle);

        // Past the limit, the facing side flips and the angle is recomputed against the new side
        // before clamping. A limit under 90° flips only past straight up or down, where the other
        // side is nearer; else a cursor between the two sides' limits would flip it every frame.
        if (Mathf.Abs(signedAngle) > Mathf.Max(settings.HeadMaxTurnAngle, 90f))
        {
            faceRight = !faceRight;

            signedAngle = faceRight
                ? targetAngle
                : Mathf.DeltaAngle(180f, targetAngle);
        }

        // Example: with a limit of 60°, a signed angle of 75° is held at 60°.
        signedAngle = Mathf.Clamp(
            signedAngle,
            -settings.HeadMaxTurnAngle,
            settings.HeadMaxTurnAngle
        );

        // Smooth rotation
        currentAngle = Mathf.SmoothDampAngle(
            currentAngle,
            signedAngle,
            ref angleVelocity,
            settings.HeadTurnSmoothTime
        );

        transform.rotation = Quaternion.Euler(0f, 0f, currentAngle);

        float wantedScaleX = faceRight ? 1f : -1f;

        // Smooth flip
        currentScaleX = Mathf.SmoothDamp(
            currentScaleX,
            wantedScaleX,
            ref scaleVelocity,
            settings.HeadFlipSmoothTime
        );

        Vector3 scale = transform.localScale;
        scale.x = currentScaleX;
        transform.localScale = scale;
    }

    public void ResetFlipForBind()
    {
        angleVelocity = 0f;
        scaleVelocity = 0f;
        SetFaceRightScale();
    }

    private void SetFaceRightScale()
    {
        faceRight = true;

        Vector3 scale = transform.localScale;
        scale.x = 1f;
        currentScaleX = scale.x;
        transform.localScale = scale;
    }

    private Vector2 GetLookDirection()
    {
        if (bring != null && bring.bind && bodyTransform != null)
        {
            if (Camera.main == null)
                return transform.position - bodyTransform.position;

            Vector3 mouse = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            mouse.z = bodyTransform.position.z;
            // While the head is carried, the direction points from the cursor toward the body,
            // away from the cursor. Without a camera, it uses the direction from the body to the
            // head.
            return bodyTransform.position - mouse;
        }

        if (Camera.main == null)
            return transform.right;

        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePos.z = transform.position.z;
        return mousePos - transform.position;
    }
}
