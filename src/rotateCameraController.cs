/*
 * Orbits the camera around the car: holding LookActivate turns the orbit angles, the scroll action
 * zooms, and the orbit turns with the car's heading. A sphere cast from the car pulls the camera
 * in front of obstacles, and angle and distance are eased toward their targets each frame. The car
 * is found by its "car" tag in Start or in a later frame.
 */
using UnityEngine;

public class rotateCameraController : MonoBehaviour
{
    public Transform car;
    public float distance = 5f;
    public float sensitivity = 2f;
    public float zoomSpeed = 2f;
    public float minDistance = 1f;
    public float maxDistance = 15f;
    
    public LayerMask clipMask;

    [SerializeField]
    private UnityEngine.InputSystem.InputActionAsset controls;
    private float x;
    private float y;
    private Vector3 previousPosition;
    private float hitDistance;
    private RaycastHit hitInfo;
    /// <summary>
    /// smoothX, smoothY and smoothDistance start at zero, so the first frames ease out from the
    /// car's position.
    /// </summary>
    private float smoothDistance;
    private float smoothX;
    private float smoothY;
    private bool carSet = false;

    // Start is called before the first frame update
    void Start()
    {
        Vector3 angles = transform.eulerAngles;
        // x is yaw relative to the car's heading and y is pitch.
        x = angles.y;
        y = angles.x;
        if (GetComponent<Rigidbody>())
        {
            GetComponent<Rigidbody>().freezeRotation = true;
        }
        if (GameObject.FindWithTag("car"))
        {
            car = GameObject.FindWithTag("car").transform;
        }
    }

    void LateUpdate()
    {
        if (car)
        {
            if (controls.FindAction("LookActivate").ReadValue<float>() != 0)
            {
                x += controls.FindAction("LookX").ReadValue<float>() * sensitivity;
                y -= controls.FindAction("LookY").ReadValue<float>() * sensitivity;
                // Pitch is limited to straight down through straight up.
                y = Mathf.Clamp(y, -90, 90);
            }

            distance -= controls.FindAction("LookScroll").ReadValue<float>() * zoomSpeed;
            distance = Mathf.Clamp(distance, minDistance, maxDistance);
            Quaternion rotation = Quaternion.Euler(y, x + (car.eulerAngles.y), 0);
            Vector3 position = rotation * new Vector3(0.0f, 0.0f, -distance) + (car.position);

            // ~clipMask.value inverts the mask, so layers in clipMask are ignored; the 0.1
            // subtracted below keeps the camera off the hit surface.
            if (Physics.SphereCast(car.position, 0.3f, position - car.position, out hitInfo, distance, ~clipMask.value))
            {
                hitDistance = hitInfo.distance - 0.1f;
                // A factor of 10 × deltaTime closes about a sixth of the gap per frame at 60
                // frames per second.
                smoothDistance = Mathf.Lerp(smoothDistance, hitDistance, Time.deltaTime * 10f);
            }
            else
            {
                hitDistance = distance;
                smoothDistance = Mathf.Lerp(smoothDistance, hitDistance, Time.deltaTime * 10f);
            }

            smoothX = Mathf.Lerp(smoothX, x, Time.deltaTime * 10f);
            smoothY = Mathf.Lerp(smoothY, y, Time.deltaTime * 10f);

            // The car's yaw is added after smoothing, so the camera follows car turns at once and
            // eases only player input.
            rotation = Quaternion.Euler(smoothY, smoothX + (car.eulerAngles.y), 0);
            position = rotation * new Vector3(0.0f, 0.0f, -smoothDistance) + (car.position);

            transform.rotation = rotation;
            transform.position = position;

            previousPosition = transform.position;
        }
        // Retries the tag lookup every frame until a car has been found once, covering a car
        // spawned after Start.
        if (!carSet)
        {
            if (GameObject.FindWithTag("car"))
            {
                car = GameObject.FindWithTag("car").transform;
                carSet = true;
            }
        }
    }
}
