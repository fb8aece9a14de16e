/*
 * Free-flying camera driven by ControlFreak2 axes: look input turns it with damping, and the
 * movement axes fly it along its own forward and right directions. Awake swaps JoystickPrefab for
 * a hidden instance. OnEnable shows it and OnDisable hides it, so the on-screen joystick follows
 * the camera's enabled state. Update handles rotation and is skipped while the game is set and
 * paused. LateUpdate applies movement, and collisions push the camera away from the contact.
 */
using UnityEngine;
using ControlFreak2;

public class FlyCamera : MonoBehaviour {

    public Transform JoystickPrefab;

    public float FlySpeed = 10;
    public float FlyDamping = 2;
    public float PushForce = 2;

    public float Damping = 0.05f;
    public float SensitivityVertical = 5f;
    public float SensitivityHorizontal = 5f;
    public Vector2 LimitVertical = new Vector2(-75f, 45f);
    public Vector2 LimitHorizontal = new Vector2(-360, 360);

    private Vector2 rotation;
    private Vector2 mouseDelta;
    private Vector2 smoothDelta;

    private Vector2 deltaVelocity;
    private Vector3 velocity;
    private bool canControl = true;

    public static FlyCamera Instance;

    protected void Awake()
    {
        Instance = this;
        // From here on the field holds the scene instance, not the asset. OnEnable runs after
        // Awake, so the instance exists when it is shown.
        JoystickPrefab = Instantiate<Transform>(JoystickPrefab);
        JoystickPrefab.gameObject.SetActive(false);
    }

    protected void OnEnable()
    {
        velocity = Vector3.zero;
        smoothDelta = Vector2.zero;
        deltaVelocity = Vector2.zero;

        // Reseeded from the current orientation so re-enabling doesn't snap the view back to an
        // old angle. The pitch is taken as -180..180, so looking up (e.g. 330) stays within the limits.
        rotation.x = Mathf.DeltaAngle(0, transform.localEulerAngles.x);
        rotation.y = transform.localEulerAngles.y;

        JoystickPrefab.gameObject.SetActive(true);
    }

    protected void OnDisable()
    {
        if (JoystickPrefab != null)
        {
            JoystickPrefab.gameObject.SetActive(false);
        }
    }

    protected void Start() {
        rotation.x = Mathf.DeltaAngle(0, transform.localEulerAngles.x);
        rotation.y = transform.localEulerAngles.y;
    }

    public void DisableControls()
    {
        JoystickPrefab.gameObject.SetActive(false);
    }

    protected void Update() {
        if(Manager.Instance.GameSet && Manager.Instance.Paused)
        {
            return;
        }

        GetInput();
        SmoothDamp();
        Apply();
    }

    void FixedUpdate()
    {
 
    }

    void LateUpdate()
    {
        Movement();
    }

    void Movement()
    {
        // Reads the axes directly, so movement is not gated by canControl or by the pause check in
        // Update.
        Vector3 forward = transform.forward * CF2Input.GetAxis("Vertical") * FlySpeed;
        Vector3 strafe = transform.right * CF2Input.GetAxis("Horizontal") * FlySpeed;

        velocity = forward + strafe;

        transform.position += velocity * Time.smoothDeltaTime;
    }

    void GetInput() {
        mouseDelta = Vector2.zero;

        if (!canControl)
        {
            return;
        }

        mouseDelta = new Vector2(CF2Input.GetAxis("Mouse X"), CF2Input.GetAxis("Mouse Y"));
        mouseDelta.x *= SensitivityHorizontal;
        // Negated because a positive Euler x tilts the view down.
        mouseDelta.y *= -SensitivityVertical;
    }

    void SmoothDamp() {
        // Swapped because rotation.x is pitch, driven by Mouse Y, and rotation.y is yaw, driven by
        // Mouse X.
        smoothDelta = Vector2.SmoothDamp(smoothDelta, new Vector2(mouseDelta.y, mouseDelta.x), ref deltaVelocity, Damping, Mathf.Infinity, Time.deltaTime);
        rotation += smoothDelta;
        // Wraps by one turn before clamping. With the default LimitVertical, a pitch of -80
        // becomes -75.
        rotation.x += rotation.x < -360 ? 360 : rotation.x > 360 ? -360 : 0;
        rotation.y += rotation.y < -360 ? 360 : rotation.y > 360 ? -360 : 0;
        rotation.x = Mathf.Clamp(rotation.x, LimitVertical.x, LimitVertical.y);
        rotation.y = Mathf.Clamp(rotation.y, LimitHorizontal.x, LimitHorizontal.y);
    }

    void Apply() {
        transform.localEulerAngles = rotation;
    }

    /// <summary>
    /// Gates only look input. While it is false, mouseDelta stays zero and the smoothed rotation
    /// comes to rest.
    /// </summary>
    public void CanControl(bool value)
    {
        canControl = value;
    }

    protected void OnCollisionStay(Collision c)
    {
        // Pushes from the first contact point toward the camera; a contact 1 unit below gives an
        // upward push of PushForce.
        Vector3 point = c.contacts[0].point - transform.position;
        point = -point.normalized;
        velocity = point * PushForce;
        // Movement sets velocity anew each frame, so the push moves the camera here.
        transform.position += velocity * Time.deltaTime;
    }
}
