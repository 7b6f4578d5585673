/*
 * Drives an AI opponent car toward a waypoint path and handles its death. Start collects the child
 * transforms under waypoints into nodes and starts an idle countdown. FixedUpdate applies motor
 * torque, steers toward the last node and copies wheel-collider poses onto the wheel meshes.
 * Update checks grounding and restarts the countdown while the car moves on the ground. Once
 * isAlive is false, set by the countdown or by components such as KamikazeTriggerCustom, Update
 * removes this opponent from the spawner's opponentsAlive list and runs Die. Die freezes the body
 * and starts a fade that hides carBody and, in "multi_" scenes, despawns the parent NetworkObject.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class OpponentController : MonoBehaviour
{
    // wheel colliders
    private float currentSteerAngle, currentBreakForce;
    private bool isBreaking;

    // Settings
    [SerializeField] private float dieWaitTime = 60f, transparencyLossWhenDie = 0.1f;
    [SerializeField] private float breakForce, motorForce, maxSteerAngle = 30f;

    // wheel colliders
    [SerializeField] private WheelCollider LeftFrontCollider, LeftRearCollider, RightFrontCollider, RightRearCollider;

    // wheels
    [SerializeField] private Transform LeftFrontTransform, LeftRearTransform, RightFrontTransform, RightRearTransform;

    // trails
    private TrailRenderer leftTrail, rightTrail;
    public GameObject leftTrailRenderer, rightTrailRenderer;
    private TrailRenderer frontLeftTrail, frontRightTrail;
    public GameObject frontLeftTrailRenderer, frontRightTrailRenderer;

    // AI
    public bool isAlive = true, isGrounded;
    [SerializeField] private List<Transform> nodes;
    [SerializeField] private int currentNode;
    public Transform waypoints;
    public GameObject waypointParent;
    private GameObject car_;
    [SerializeField] private Transform[] pathTransforms;

    // die
    private bool deathHandled;
    [SerializeField] private GameObject disableThis;
    private Rigidbody rb;
    public float currentTransparency = 1f;
    private bool loseTransparency;
    [SerializeField] private List<BoxCollider> whenDieDisableTheseBoxColliders;
    private Coroutine dieCoroutine;
    public GameObject carBody;
    public float killCoins = 5f;
    [SerializeField] private List<UnityEngine.Events.UnityEvent> onDieMethods;

    private void Start()
    {
        car_ = GameObject.FindWithTag("car");

        leftTrail = leftTrailRenderer.GetComponent<TrailRenderer>();
        rightTrail = rightTrailRenderer.GetComponent<TrailRenderer>();

        leftTrail.emitting = false;
        rightTrail.emitting = false;

        frontLeftTrail = frontLeftTrailRenderer.GetComponent<TrailRenderer>();
        frontRightTrail = frontRightTrailRenderer.GetComponent<TrailRenderer>();

        frontLeftTrail.emitting = false;
        frontRightTrail.emitting = false;

        pathTransforms = waypoints.GetComponentsInChildren<Transform>();
        nodes = new List<Transform>();

        rb = GetComponent<Rigidbody>();

        for (int i = 0; i < pathTransforms.Length; i++)
        {
            // GetComponentsInChildren includes the waypoints root itself, so it is skipped here.
            // The rest are kept in hierarchy order, and the last one becomes the steering target.
            if (pathTransforms[i] != waypoints.transform)
            {
                nodes.Add(pathTransforms[i]);
            }
        }

        dieCoroutine = StartCoroutine(DieCountDown());
    }

    private void FixedUpdate()
    {
        CheckWayPointDistance(); // target point

        // With no object tagged "car" or "oCar", the opponent stops driving, steering and updating
        // its wheel meshes.
        if (GameObject.FindWithTag("car") == null && GameObject.FindWithTag("oCar") == null)
        {
            return;
        }

        HandleMotor();
        HandleSteering();
        UpdateWheels();
    }

    private void HandleMotor()
    {
        LeftFrontCollider.motorTorque = -motorForce;
        RightFrontCollider.motorTorque = -motorForce;

        currentBreakForce = isBreaking ? breakForce : 0;
    }

    private void ApplyBreaking()
    {
        LeftFrontCollider.brakeTorque = currentBreakForce;
        LeftRearCollider.brakeTorque = isBreaking ? 100000 : 0;
        RightFrontCollider.brakeTorque = currentBreakForce;
        RightRearCollider.brakeTorque = isBreaking ? 100000 : 0;
    }

    private void HandleSteering()
    {
        Vector3 relativeVector = transform.InverseTransformPoint(nodes[nodes.Count - 1].position);
        relativeVector = relativeVector / relativeVector.magnitude;
        // steer = normalised local x times -maxSteerAngle. With the default 30, a target dead
        // ahead gives 0, one 45° to the right (x ≈ 0.707) gives about -21.2, and one fully to the
        // right gives -30.
        float steer = (relativeVector.x / relativeVector.magnitude) * -maxSteerAngle;
        LeftFrontCollider.steerAngle = steer;
        RightFrontCollider.steerAngle = steer;
    }

    private void UpdateWheels()
    {
        UpdateSingleFrontWheel(LeftFrontCollider, LeftFrontTransform);
        UpdateSingleFrontWheel(RightFrontCollider, RightFrontTransform);

        UpdateSingleBackWheel(LeftRearCollider, LeftRearTransform);
        UpdateSingleBackWheel(RightRearCollider, RightRearTransform);
    }

    private void UpdateSingleFrontWheel(WheelCollider wheelCollider, Transform wheelTransform)
    {
        // Front wheel meshes get the collider pose turned 90° about up and rear ones -90°, which
        // is why the two axles use separate methods.
        Quaternion rotationOffset = Quaternion.AngleAxis(90f, Vector3.up);
        wheelCollider.GetWorldPose(out var position, out var rotation);
        wheelTransform.rotation = rotation * rotationOffset;
        wheelTransform.position = position;
    }

    private void UpdateSingleBackWheel(WheelCollider wheelCollider, Transform wheelTransform)
    {
        Quaternion rotationOffset = Quaternion.AngleAxis(-90f, Vector3.up);
        wheelCollider.GetWorldPose(out var position, out var rotation);
        wheelTransform.rotation = rotation * rotationOffset;
        wheelTransform.position = position;
    }

    private void Update() // AI
    {
        RaycastHit hit;
        float distance = 0.5f;
        Vector3 dir = Vector3.down;

        // Grounded means something lies within 0.5 units straight below the car's pivot. It gates
        // both the countdown reset below and the death check in DieCountDown.
        if (Physics.Raycast(transform.position, dir, out hit, distance))
        {
            isGrounded = true;
        }
        else
        {
            isGrounded = false;
        }

        currentNode = nodes.Count - 1;

        // deathHandled makes the death run once. While this opponent is not found in opponentsAlive,
        // the block repeats every frame.
        if (!isAlive && !deathHandled && GameObject.FindGameObjectWithTag("opponentSpawner").GetComponent<OpponentSpawner>().opponentsAlive.Count != 0)
        {
            int index = GameObject.FindGameObjectWithTag("opponentSpawner").GetComponent<OpponentSpawner>().opponentsAlive.FindIndex(obj => obj == disableThis);

            if (index >= 0)
            {
                GameObject.FindGameObjectWithTag("opponentSpawner").GetComponent<OpponentSpawner>().opponentsAlive.RemoveAt(index);
                Die();
                deathHandled = true;

                if (SceneManager.GetActiveScene().name.StartsWith("multi_"))
                {
                    // In multiplayer scenes, lowering Spawned lets OpponentSpawner create a
                    // replacement, since it spawns while Spawned < Max.
                    GameObject.FindGameObjectWithTag("opponentSpawner").GetComponent<OpponentSpawner>().Spawned -= 1;
                }
            }
        }

        // The countdown restarts from zero in every frame where the speed rounds to at least 1 and
        // the car is grounded. It therefore finishes only after dieWaitTime seconds in which the
        // car was near-still or airborne.
        if (Mathf.RoundToInt(rb.velocity.magnitude) != 0 && isGrounded)
        {
            StopCoroutine(dieCoroutine);
            dieCoroutine = StartCoroutine(DieCountDown());
        }

        if (loseTransparency)
        {
            // Lerp by k·deltaTime shrinks the alpha by about that fraction per second. With the
            // default 0.1 it falls roughly as e^(-0.1·t), passing 0.01 after about 46 seconds.
            currentTransparency = Mathf.Lerp(currentTransparency, 0f, transparencyLossWhenDie * Time.deltaTime);

            Renderer[] renderers = carBody.GetComponentsInChildren<Renderer>();
            foreach (Renderer bodyRenderer in renderers)
            {
                // Colour alpha, blend, depth-write, keyword and render-queue settings are
                // rewritten on every material in every frame of the fade, so the new alpha is
                // drawn alpha-blended.
                Material[] materials = bodyRenderer.materials;
                foreach (Material material in materials)
                {
                    Color color = material.color;
                    color.a = currentTransparency;
                    material.color = color;
                    material.SetInt("_SrcBlend", 5);
                    material.SetInt("_DstBlend", 10);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.EnableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = 3000;
                }
            }

            if (currentTransparency < 0.01f)
            {
                // Below 0.01 the alpha is snapped to 0 and the body hidden, since the Lerp only
                // approaches zero.
                currentTransparency = 0f;
                carBody.SetActive(false);

                // destroy
                if (SceneManager.GetActiveScene().name.StartsWith("multi_"))
                {
                    Transform parentTransform = transform.parent;

                    if (parentTransform != null)
                    {
                        GameObject parentGameObject = parentTransform.gameObject;

                        if (parentGameObject != null)
                        {
                            Unity.Netcode.NetworkObject networkObject = parentGameObject.GetComponent<Unity.Netcode.NetworkObject>();

                            if (networkObject != null)
                            {
                                networkObject.Despawn();
                            }
                        }
                    }
                }
            }
        }

    }

    private void CheckWayPointDistance()
    {
        if (nodes.Count == 0)
        {
            currentNode = nodes.Count - 1;
        }
    }

    private void Die()
    {
        // Making the body kinematic stops physics from moving it while it fades. The listed box
        // colliders, skipping null entries, are then disabled and onDieMethods fired.
        rb.isKinematic = true;
        loseTransparency = true;

        foreach (var boxCollider in whenDieDisableTheseBoxColliders)
        {
            if (boxCollider != null)
            {
                boxCollider.enabled = false;
            }
        }

        foreach (var methodToCall in onDieMethods)
        {
            methodToCall.Invoke();
        }
    }

    private System.Collections.IEnumerator DieCountDown()
    {
        // After dieWaitTime (60 s by default), the opponent dies if its speed rounds to 0 or it is
        // not grounded. For example, a car stuck at 0.3 units/s for the whole wait is killed.
        yield return new WaitForSeconds(dieWaitTime);
        if (Mathf.RoundToInt(rb.velocity.magnitude) == 0 || !isGrounded)
        {
            isAlive = false;
        }
    }
}
