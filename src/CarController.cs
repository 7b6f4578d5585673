/*
 * Drives a player car built from four wheel colliders and a rigidbody, and runs its boost, jump,
 * rocket, health, death and heads-up display. Awake looks up the HUD objects by tag, and Start
 * fills health and caches the trail renderers and the rigidbody. Each Update calls GetInput first;
 * it sets the input fields that FixedUpdate turns into wheel torque, steering and rotational
 * impulses, and it also spends and refills the jump, boost and rocket meters. Update then heals,
 * redraws the HUD, handles death and the pause menu, and in scenes whose name starts with "multi_"
 * sends state through NetWeb RPCs. Setting run to false stops both loops.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Unity.Netcode;

/// <summary>
/// Needs a Rigidbody on the same object and an input asset with actions named Throttle, Brake,
/// Horizontal, Vertical, Yaw, Handbrake, Jump, Boost, Shoot, ChatToggle and Pause, which are looked
/// up by name every frame.
/// </summary>
public class CarController : MonoBehaviour
{
    /// <summary>
    /// Public, but Start overwrites it with GetComponent, so a value set in the Inspector is
    /// replaced.
    /// </summary>
    public Rigidbody rb;

    // Object Variables
    [SerializeField] private float maxSteerAngle = 30;

    // Input Variables
    private float horizontalInput;
    private float verticalInput;
    /// <summary>
    /// Recomputed every physics step from horizontalInput, so it holds no state between steps.
    /// </summary>
    private float currentSteerAngle;
    private float currentBreakForce;
    private bool isBreaking;

    // --Ground Variables
    public float driftSpeed = 30; // default 30
    /// <summary>
    /// Drift torque uses driftSpeed times driftTorque, so only their product matters: 30 × 200 ×
    /// 0.016 s gives an impulse of 96 per unit of steering input.
    /// </summary>
    public float driftTorque = 200;
    public float airSpeed = 10;
    public float airTorque = 2000;
    public float groundSpeed = 10;
    public float groundTorque = 200;

    // Boost Variables
    public float boostForce = 200;
    /// <summary>
    /// Ranges from 0 to boostMaxFuel; it scales the boost push, the flame alpha and the boost bar
    /// width.
    /// </summary>
    public float boostFuel = 1;
    public float boostRegenerationRate = 0.1f;
    public float boostUseRate = 0.5f;
    public float boostMaxFuel = 1;

    // Jump Variables
    public float jumpForce = 200;
    /// <summary>
    /// Reset to 0 by a jump and refilled at jumpRegenerationRate per second; with the defaults a
    /// refill from 0 to 1 at 0.1 per second takes 10 seconds.
    /// </summary>
    public float jumpCooldown = 1;
    public float maxJumpCooldown = 1;
    public float jumpRegenerationRate = 0.1f;

    // Speed Variables
    public float speedAmplifier = 1;

    // Rocket Variables
    public float rocketOffset = 5;
    /// <summary>
    /// Follows the same pattern as the jump cooldown: 0 after firing, full again at
    /// maxRocketCooldown.
    /// </summary>
    public float rocketCooldown = 1;
    public float maxRocketCooldown = 1;
    public float rocketRegenerationRate = 0.1f;

    // Health Variables
    public float health = 100;
    public float maxHealth = 100;
    /// <summary>
    /// Health regained per second; at 0.25, healing from 50 to 100 takes 200 seconds.
    /// </summary>
    public float healingFactor = 0.25f;

    // Die variables
    private bool isAlive = true;
    /// <summary>
    /// Used directly as Time.timeScale while dead; with timeSlowRate 0.1 it falls from 1 to 0 over
    /// 10 real seconds.
    /// </summary>
    private float currentDieTime = 1;
    public float timeSlowRate = 0.1f;

    /// <summary>
    /// When false, Update and FixedUpdate return at once, freezing input, physics control and the
    /// HUD.
    /// </summary>
    public bool run = true;

    // Input Variables
    [SerializeField] private UnityEngine.InputSystem.InputActionAsset controls;
    /// <summary>
    /// Throttle minus Brake; HandleMotor negates it before applying it to the front wheels.
    /// </summary>
    private float movement;
    /// <summary>
    /// Only used for the air-control yaw torque in FixedUpdate.
    /// </summary>
    private float yaw;

    // Collider Variables
    [SerializeField] private float breakForce;
    [SerializeField] private float motorForce;
    [SerializeField] private WheelCollider LeftFrontCollider;
    [SerializeField] private WheelCollider LeftRearCollider;
    [SerializeField] private WheelCollider RightFrontCollider;
    [SerializeField] private WheelCollider RightRearCollider;

    // Transform Variables
    [SerializeField] private Transform LeftFrontTransform;
    [SerializeField] private Transform LeftRearTransform;
    [SerializeField] private Transform RightFrontTransform;
    [SerializeField] private Transform RightRearTransform;

    // Trail Variables
    private TrailRenderer leftTrail;
    private TrailRenderer rightTrail;
    public GameObject leftTrailRenderer;
    public GameObject rightTrailRenderer;
    private TrailRenderer frontLeftTrail;
    private TrailRenderer frontRightTrail;
    public GameObject frontLeftTrailRenderer;
    public GameObject frontRightTrailRenderer;

    // Ground Checking Variables
    public bool isGrounded = false;

    // Action Variables
    private bool jump;
    private bool boost;
    public RectTransform boostBar;
    public GameObject jumpIcon;

    // Speed Variables
    public float speed;
    public TextMeshProUGUI speedTxt;

    // Shooting Variables
    public bool shoot;
    public GameObject rocket;
    public Transform rockets;
    public GameObject rocketIcon;

    // Health Variables
    public RectTransform healthBar;
    public TextMeshProUGUI healthTxt;

    // Coin Variables
    public GameObject onGameScreen;
    /// <summary>
    /// Makes sure coins are added to the cloud total only once, although the death block runs every
    /// frame.
    /// </summary>
    private bool hasGaveCoins = false;
    public float coins;
    public TextMeshProUGUI coinTxt;

    // Particle Variables
    public ParticleSystem damageSmoke;
    public ParticleSystem jumpEffect;

    public List<ParticleSystem> boostFire;

    // chat values
    public GameObject chatElement;
    public TMP_InputField chatInput;
    /// <summary>
    /// True only on the frame ChatToggle is first pressed.
    /// </summary>
    bool chat = false;
    /// <summary>
    /// While true, GetInput skips trails, drift, meters, jump, boost, rocket and pause.
    /// </summary>
    public bool chatToggle = false;
    public bool menuToggle = false;
    bool pause = false;

    // Start is called before the first frame update
    void Start()
    {
        // Any health value set in the Inspector is replaced by maxHealth here.
        health = maxHealth;

        // Each trail GameObject must carry a TrailRenderer; trails start switched off and only
        // drifting turns them on.
        leftTrail = leftTrailRenderer.GetComponent<TrailRenderer>();
        rightTrail = rightTrailRenderer.GetComponent<TrailRenderer>();
        leftTrail.emitting = false;
        rightTrail.emitting = false;

        frontLeftTrail = frontLeftTrailRenderer.GetComponent<TrailRenderer>();
        frontRightTrail = frontRightTrailRenderer.GetComponent<TrailRenderer>();
        frontLeftTrail.emitting = false;
        frontRightTrail.emitting = false;

        rb = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Awake runs before Start; each reference is replaced only when an object with that tag
    /// exists, otherwise the Inspector value remains.
    /// </summary>
    void Awake()
    {
        // find tags because for some reason this was not working with GetComponent
        if (GameObject.FindWithTag("boostBar"))
        {
            boostBar = GameObject.FindWithTag("boostBar").GetComponent<RectTransform>();
        }
        if (GameObject.FindWithTag("jumpIcon"))
        {
            jumpIcon = GameObject.FindWithTag("jumpIcon");
        }
        if (GameObject.FindWithTag("speedTxt"))
        {
            speedTxt = GameObject.FindWithTag("speedTxt").GetComponent<TextMeshProUGUI>();
        }
        if (GameObject.FindWithTag("rocketIcon"))
        {
            rocketIcon = GameObject.FindWithTag("rocketIcon");
        }
        if (GameObject.FindWithTag("healthTxt"))
        {
            healthTxt = GameObject.FindWithTag("healthTxt").GetComponent<TextMeshProUGUI>();
        }
        if (GameObject.FindWithTag("healthBar"))
        {
            healthBar = GameObject.FindWithTag("healthBar").GetComponent<RectTransform>();
        }
        if (GameObject.FindWithTag("onGameScreen"))
        {
            onGameScreen = GameObject.FindWithTag("onGameScreen");
        }
        if (GameObject.FindWithTag("coinTxt"))
        {
            coinTxt = GameObject.FindWithTag("coinTxt").GetComponent<TextMeshProUGUI>();
        }
        if (GameObject.FindWithTag("rockets"))
        {
            rockets = GameObject.FindWithTag("rockets").transform;
        }
        if (GameObject.FindWithTag("chatElement"))
        {
            chatElement = GameObject.FindWithTag("chatElement");
        }
        if (GameObject.FindWithTag("chatInput"))
        {
            chatInput = GameObject.FindWithTag("chatInput").GetComponent<TMP_InputField>();
        }
    }

    /// <summary>
    /// Uses the input fields set by the latest Update, so physics reacts to the last frame's input.
    /// </summary>
    private void FixedUpdate()
    {
        if (!run) { return; }
            
        HandleMotor();
        HandleSteering();
        UpdateWheels();

        // Rotate while on the ground
        if (LeftRearCollider.GetGroundHit(out WheelHit leftHit) || RightRearCollider.GetGroundHit(out WheelHit rightHit) || LeftFrontCollider.GetGroundHit(out WheelHit leftHit2) || RightFrontCollider.GetGroundHit(out WheelHit rightHit2))
        {
            // Example: horizontalInput 1, groundSpeed 10, fixedDeltaTime 0.02 and groundTorque 200
            // give a roll impulse of 40.
            Vector3 rollTorqueVector = transform.forward * horizontalInput * groundSpeed * Time.fixedDeltaTime * groundTorque;
            rb.AddTorque(rollTorqueVector, ForceMode.Impulse);

            // On the ground pitch follows +verticalInput, while the air branch uses
            // -verticalInput, so the same stick pitches the opposite way once airborne.
            Vector3 pitchTorqueVector = transform.right * verticalInput * groundSpeed * Time.fixedDeltaTime * groundTorque;
            rb.AddTorque(pitchTorqueVector, ForceMode.Impulse);
        }
        else // Rotate while in the air (for landing)
        {
            // With defaults the air factor is 10 × 0.02 × 2000 = 400, ten times the ground value.
            Vector3 rollTorqueVector = transform.forward * horizontalInput * airSpeed * Time.fixedDeltaTime * airTorque;
            rb.AddTorque(rollTorqueVector, ForceMode.Impulse);

            Vector3 pitchTorqueVector = transform.right * -verticalInput * airSpeed * Time.fixedDeltaTime * airTorque;
            rb.AddTorque(pitchTorqueVector, ForceMode.Impulse);

            // Yaw torque is applied only while no wheel touches the ground.
            Vector3 yawTorqueVector = transform.up * yaw * airSpeed * Time.fixedDeltaTime * airTorque;
            rb.AddTorque(yawTorqueVector, ForceMode.Impulse);
        }
    }

    private void HandleMotor()
    {
        // Only the front wheels are driven; with movement 1 and motorForce 500 each gets −500
        // torque.
        LeftFrontCollider.motorTorque = -movement * motorForce;
        RightFrontCollider.motorTorque = -movement * motorForce;
        // After death isBreaking is always false, so every brake torque becomes 0.
        currentBreakForce = isBreaking ? breakForce : 0f;
        ApplyBreaking();
    }

    private void ApplyBreaking()
    {
        LeftFrontCollider.brakeTorque = currentBreakForce;
        // The handbrake puts a fixed 100000 torque on the rear wheels, independent of breakForce.
        LeftRearCollider.brakeTorque = isBreaking ? 100000 : 0f;
        RightFrontCollider.brakeTorque = currentBreakForce;
        RightRearCollider.brakeTorque = isBreaking ? 100000 : 0f;
    }

    private void HandleSteering()
    {
        // Example: maxSteerAngle 30 and horizontalInput 0.5 steer the front wheels 15 degrees;
        // after death maxSteerAngle is 0, so steering stops.
        currentSteerAngle = maxSteerAngle * horizontalInput;
        LeftFrontCollider.steerAngle = currentSteerAngle;
        RightFrontCollider.steerAngle = currentSteerAngle;
    }

    /// <summary>
    /// Copies each collider's simulated pose onto its visible wheel mesh.
    /// </summary>
    void UpdateWheels()
    {
        UpdateSingleFrontWheel(LeftFrontCollider, LeftFrontTransform);
        UpdateSingleFrontWheel(RightFrontCollider, RightFrontTransform);
        UpdateSingleBackWheel(LeftRearCollider, LeftRearTransform);
        UpdateSingleBackWheel(RightRearCollider, RightRearTransform);
    }

    void UpdateSingleFrontWheel(WheelCollider wheelCollider, Transform wheelTransform)
    {
        Vector3 position;
        Quaternion rotation;

        // Multiplied on the right of the collider rotation, so the 90-degree turn is taken in the
        // wheel's own frame; rear wheels use −90 instead.
        Quaternion flipped = Quaternion.AngleAxis(90, Vector3.up);

        wheelCollider.GetWorldPose(out position, out rotation);

        wheelTransform.rotation = rotation * flipped;
        wheelTransform.position = position;
    }

    void UpdateSingleBackWheel(WheelCollider wheelCollider, Transform wheelTransform)
    {
        Vector3 position;
        Quaternion rotation;

        Quaternion flipped = Quaternion.AngleAxis(-90, Vector3.up);

        wheelCollider.GetWorldPose(out position, out rotation);

        wheelTransform.rotation = rotation * flipped;
        wheelTransform.position = position;
    }

    /// <summary>
    /// The ChatToggle handling sits outside the chatToggle check, so the same key still closes the
    /// chat while all other actions are held off.
    /// </summary>
    void GetInput()
    {
        // Get input values for use later
        movement = controls.FindAction("Throttle").ReadValue<float>() - controls.FindAction("Brake").ReadValue<float>();
        horizontalInput = controls.FindAction("Horizontal").ReadValue<float>();
        verticalInput = controls.FindAction("Vertical").ReadValue<float>();
        yaw = controls.FindAction("Yaw").ReadValue<float>();

        // Each action flag is ANDed with isAlive, so a dead car cannot brake, jump, boost or
        // shoot.
        isBreaking = controls.FindAction("Handbrake").ReadValue<float>() != 0 && isAlive;
        jump = controls.FindAction("Jump").ReadValue<float>() != 0 && isAlive;
        boost = controls.FindAction("Boost").ReadValue<float>() != 0 && isAlive;
        shoot = controls.FindAction("Shoot").ReadValue<float>() != 0 && isAlive;
        // Pressed-this-frame plus held limits the toggle to one frame per press, and chat only
        // works in "multi_" scenes.
        chat = controls.FindAction("ChatToggle").WasPressedThisFrame() && controls.FindAction("ChatToggle").IsPressed() && isAlive && SceneManager.GetActiveScene().name.StartsWith("multi_");
        pause = controls.FindAction("Pause").WasPressedThisFrame() && controls.FindAction("Pause").IsPressed() && isAlive;

        if (!chatToggle)
        {
            // Make trails render properly
            if ((LeftRearCollider.GetGroundHit(out WheelHit leftHit) || RightRearCollider.GetGroundHit(out WheelHit rightHit) || LeftFrontCollider.GetGroundHit(out WheelHit leftHit2) || RightFrontCollider.GetGroundHit(out WheelHit rightHit2)) && isBreaking)
            {
                // This branch runs when the handbrake is held and at least one wheel touches the
                // ground; each grounded wheel switches its own trail on.
                bool hasStartedDrift = false;

                // Drift rear wheels
                if (LeftRearCollider.GetGroundHit(out leftHit))
                {
                    leftTrail.emitting = true;
                    hasStartedDrift = true;
                }
                if (RightRearCollider.GetGroundHit(out rightHit))
                {
                    rightTrail.emitting = true;
                    hasStartedDrift = true;
                }

                // Drift front wheels
                if (LeftFrontCollider.GetGroundHit(out leftHit2))
                {
                    frontLeftTrail.emitting = true;
                    hasStartedDrift = true;
                }
                if (RightFrontCollider.GetGroundHit(out rightHit2))
                {
                    frontRightTrail.emitting = true;
                    hasStartedDrift = true;
                }

                // Call drift
                if (hasStartedDrift)
                {
                    // Runs in Update, so the impulse is scaled by Time.deltaTime rather than the
                    // fixed step.
                    Vector3 driftTorqueVector = transform.up * horizontalInput * driftSpeed * Time.deltaTime * driftTorque;
                    rb.AddTorque(driftTorqueVector, ForceMode.Impulse);
                }

                hasStartedDrift = false;
            }
            else if (!LeftRearCollider.GetGroundHit(out leftHit) || !RightRearCollider.GetGroundHit(out rightHit) || !LeftFrontCollider.GetGroundHit(out leftHit2) || !RightFrontCollider.GetGroundHit(out rightHit2) || !isBreaking)
            {
                // Each trail stops when its wheel leaves the ground or the handbrake is released.
                if (!LeftRearCollider.GetGroundHit(out leftHit) || !isBreaking)
                {
                    leftTrail.emitting = false;
                }
                if (!RightRearCollider.GetGroundHit(out rightHit) || !isBreaking)
                {
                    rightTrail.emitting = false;
                }
                if (!LeftFrontCollider.GetGroundHit(out leftHit2) || !isBreaking)
                {
                    frontLeftTrail.emitting = false;
                }
                if (!RightFrontCollider.GetGroundHit(out rightHit2) || !isBreaking)
                {
                    frontRightTrail.emitting = false;
                }
            }

            // Jump cooldown
            if (jumpCooldown < maxJumpCooldown && jump == false)
            {
                // Refill stops while Jump is held; the frame the value passes the maximum, the
                // next branch snaps it back, e.g. 0.995 + 0.01 = 1.005 becomes 1.
                jumpCooldown += jumpRegenerationRate * Time.deltaTime;
            }
            else if (jumpCooldown != maxJumpCooldown && jump == false)
            {
                jumpCooldown = maxJumpCooldown;
            }

            // Update jump
            if (jump)
            {
                // Jumping needs at least one wheel touching the ground; the raycast-based
                // isGrounded flag is not consulted.
                if (LeftRearCollider.GetGroundHit(out leftHit) || RightRearCollider.GetGroundHit(out rightHit) || LeftFrontCollider.GetGroundHit(out leftHit2) || RightFrontCollider.GetGroundHit(out rightHit2))
                {
                    // The cooldown is clamped to its maximum once full, so an exact compare works.
                    if (jumpCooldown == maxJumpCooldown)
                    {
                        Vector3 jumpVector = transform.up * jumpForce;
                        rb.AddForce(jumpVector, ForceMode.Impulse);
                        // In multiplayer the effect is requested from NetWeb by object name;
                        // otherwise it is spawned locally under the object tagged "Effects".
                        if (SceneManager.GetActiveScene().name.StartsWith("multi_"))
                        {
                            GameObject.FindWithTag("NetWeb").GetComponent<NetWeb>().JumpEffectServerRpc(gameObject.name);
                        }
                        else
                        {
                            Instantiate<ParticleSystem>(jumpEffect, this.transform.position, this.transform.rotation, GameObject.FindWithTag("Effects").transform);
                        }
                        // Because refill needs Jump released, holding the button after a jump
                        // keeps the cooldown at 0.
                        jumpCooldown = 0;
                    }
                }
            }

            // Boost cooldown
            if (boostFuel < boostMaxFuel && boost == false)
            {
                boostFuel += boostRegenerationRate * Time.deltaTime;
            }
            else if (boostFuel != boostMaxFuel && boost == false)
            {
                boostFuel = boostMaxFuel;
            }

            if (boost)
            {
                // The push is along −forward, matching the negated motor torque, and scales with
                // remaining fuel: at fuel 0.5 it is half as strong.
                Vector3 boostVector = -transform.forward * boostForce * Time.deltaTime * boostFuel;
                rb.AddForce(boostVector, ForceMode.Impulse);
                foreach(ParticleSystem p in boostFire)
                {
                    var main = p.main;
                    Color c = main.startColor.color;
                    // Flame alpha shows the fuel fraction, e.g. 0.25 of 1 gives alpha 0.25.
                    c.a = boostFuel / boostMaxFuel;
                    main.startColor = c;
                }
                // This RPC is sent every frame in multiplayer, whether or not boost is held.
                if (SceneManager.GetActiveScene().name.StartsWith("multi_"))
                {
                    GameObject.FindWithTag("NetWeb").GetComponent<NetWeb>().BoostClientRpc(gameObject.name);
                }

                // Use boost fuel
                if (boostFuel > 0)
                {
                    // Fuel can dip just below zero for one frame before the next branch sets it to
                    // exactly 0.
                    boostFuel -= boostUseRate * Time.deltaTime;
                }
                else if (boostFuel != 0)
                {
                    boostFuel = 0;
                }
            }
            else
            {
                // Flames are hidden by setting alpha to 0, not by stopping the particle systems.
                foreach (ParticleSystem p in boostFire)
                {
                    var main = p.main;
                    Color c = main.startColor.color;
                    c.a = 0;
                    main.startColor = c;
                }
                if (SceneManager.GetActiveScene().name.StartsWith("multi_"))
                {
                    GameObject.FindWithTag("NetWeb").GetComponent<NetWeb>().BoostClientRpc(gameObject.name);
                }
            }

            // Shoot cooldown
            if (rocketCooldown < maxRocketCooldown && shoot == false)
            {
                // Same refill pattern as the jump: it pauses while Shoot is held and snaps to the
                // maximum once passed.
                rocketCooldown += rocketRegenerationRate * Time.deltaTime;
            }
            else if (rocketCooldown != maxRocketCooldown && shoot == false)
            {
                rocketCooldown = maxRocketCooldown;
            }

            // Shoot rocket
            if (shoot)
            {
                // Like the jump, firing requires a full cooldown.
                if (rocketCooldown == maxRocketCooldown)
                {
                    // Multiplayer asks NetWeb to fire by object name; single player spawns two
                    // rockets locally.
                    if (SceneManager.GetActiveScene().name.StartsWith("multi_"))
                    {
                        GameObject.FindWithTag("NetWeb").GetComponent<NetWeb>().ShootRocketServerRpc(gameObject.name);
                    }
                    else
                    {
                        // Rockets appear rocketOffset units to each side of the car: with offset
                        // 5, one 5 units along right and one 5 along −right, both with the car's
                        // rotation.
                        Vector3 LeftRocketOffset = GameObject.Find(this.name).transform.position + ((GameObject.Find(this.name).transform.right) * GameObject.Find(this.name).GetComponent<CarController>().rocketOffset);
                        Vector3 RightRocketOffset = GameObject.Find(this.name).transform.position + ((-GameObject.Find(this.name).transform.right) * GameObject.Find(this.name).GetComponent<CarController>().rocketOffset);
                        GameObject leftRocket = Instantiate(GameObject.Find(this.name).GetComponent<CarController>().rocket, LeftRocketOffset, GameObject.Find(this.name).transform.rotation);
                        GameObject rightRocket = Instantiate(GameObject.Find(this.name).GetComponent<CarController>().rocket, RightRocketOffset, GameObject.Find(this.name).transform.rotation);

                        // The shooter's name is stored on each rocket's rocketController.
                        leftRocket.GetComponent<rocketController>().shooterName = this.name;
                        rightRocket.GetComponent<rocketController>().shooterName = this.name;
                    }
                    rocketCooldown = 0;
                }
            }

            // Pause
            if (pause)
            {
                // Only flips the flag; Update shows or hides the pause menu from it.
                menuToggle = !menuToggle;
            }
        }

        if (chat)
        {
            chatToggle = !chatToggle;

            // Focuses the input field on both opening and closing toggles.
            chatInput.ActivateInputField();
        }
        
    }

    // Update is called once per frame
    void Update()
    {
        // Input is read first so the code below sees this frame's values.
        if (!run) { return; }
        GetInput();

        // Check if the vehicle is grounded using raycasting
        RaycastHit hit;
        // Within this class, isGrounded only chooses the angular drag at the end of Update.
        float raycastDistance = 0.5f; // Adjust the value based on your vehicle's dimensions

        {
            Vector3 rayDirection = Vector3.down;
            if (Physics.Raycast(transform.position, rayDirection, out hit, raycastDistance))
            {
                isGrounded = true;
            }
            else
            {
                isGrounded = false;
            }
        }

        // Players always heal
        if (health < maxHealth)
        {
            // Health grows by healingFactor per second and is snapped to maxHealth once it reaches
            // it.
            health += healingFactor * Time.deltaTime;
        }
        else
        {
            health = maxHealth;
        }

        // Speed multiplies by amplifier
        speed = rb.velocity.magnitude * speedAmplifier;
        // Speed is velocity magnitude times speedAmplifier; 10 units per second with amplifier 1
        // shows "10 km/h".
        speedTxt.SetText(Mathf.RoundToInt(speed).ToString() + " km/h");

        // Update UI elements
        boostBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 150 * boostFuel);
        // At 50 of 100 health the bar is about 168.47 units wide.
        healthBar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 336.93f * (health / maxHealth));

        // UI display health
        healthTxt.SetText((Mathf.RoundToInt(health)).ToString());

        // Die; once dead the car stays dead while time runs down, even as it heals
        if (Mathf.RoundToInt(health) <= 0 || !isAlive)
        {
            // Stop moving
            isAlive = false;
            // Health below 0.5 rounds to 0 and counts as death, e.g. 0.4 triggers it.
            breakForce = 0;
            motorForce = 0;
            maxSteerAngle = 0;

            // Die timer
            currentDieTime -= timeSlowRate * Time.unscaledDeltaTime;
            // Uses unscaled time, so the slowdown keeps progressing even as timeScale nears 0.
            if (currentDieTime > 0)
            {
                Time.timeScale = currentDieTime;
            }
            else
            {
                Time.timeScale = 0;
            }

            // Disable gameplay screen elements
            onGameScreen.SetActive(false);

            // Enable death menu
            GameObject.FindWithTag("OnScreen").transform.Find("menus").gameObject.SetActive(true);
            GameObject.FindWithTag("OnScreen").transform.Find("menus").transform.Find("gameOver").gameObject.SetActive(true);

            // Give player coins
            if (!hasGaveCoins)
            {
                // Adds the rounded coin count to the cloud value "coins".
                CloudDatabaseHandler.PlayerCloud.SetInt("coins", CloudDatabaseHandler.PlayerCloud.GetInt("coins") + Mathf.RoundToInt(coins));
                hasGaveCoins = true;
            }
        }

        // Die to going away
        if (transform.position.y < -5)
        {
            // The amount is negative below y = −5, draining health by |y| per second: at y = −20,
            // 20 health per second.
            TimeHealDamage((transform.position.y) * Time.deltaTime);
        }

        // Pause menu
        if (menuToggle && isAlive)
        {
            // The pause menu is driven only while alive; after death the menus stay as the death
            // block left them.
            GameObject.FindWithTag("OnScreen").transform.Find("menus").gameObject.SetActive(true);
            GameObject.FindWithTag("OnScreen").transform.Find("menus").transform.Find("pauseMenu").gameObject.SetActive(true);
        } else if (!menuToggle && isAlive)
        {
            GameObject.FindWithTag("OnScreen").transform.Find("menus").transform.Find("pauseMenu").gameObject.SetActive(false);
            GameObject.FindWithTag("OnScreen").transform.Find("menus").gameObject.SetActive(false);
        }

        // Coin display
        coinTxt.SetText(Mathf.RoundToInt(coins).ToString() + " Coins");

        // Rocket Icon
        if (rocketCooldown == maxRocketCooldown)
        {
            // The icon appears only when the cooldown is exactly full, which the snap-to-max
            // refill guarantees.
            rocketIcon.SetActive(true);
        }
        else
        {
            rocketIcon.SetActive(false);
        }

        // Jump Icon
        if (jumpCooldown == maxJumpCooldown)
        {
            // Same exact-full rule as the rocket icon.
            jumpIcon.SetActive(true);
        }
        else
        {
            jumpIcon.SetActive(false);
        }

        var smokeMain = damageSmoke.main;
        Color smokeColour = smokeMain.startColor.color;
        // Smoke alpha is the missing health fraction: full health gives 0, 25 of 100 gives 0.75.
        smokeColour.a = 1 - (health / maxHealth);
        smokeMain.startColor = smokeColour;

        // Update multiplayer world
        if (SceneManager.GetActiveScene().name.StartsWith("multi_"))
        {
            // Both RPCs are sent every frame in multiplayer scenes.
            GameObject.FindWithTag("NetWeb").GetComponent<NetWeb>().DamageSmokeClientRpc(gameObject.name);
            GameObject.FindWithTag("NetWeb").GetComponent<NetWeb>().TireMarkClientRpc(gameObject.name);
        }

        // Chat
        chatElement.SetActive(chatToggle);

        // set drag properly
        if (isGrounded)
        {
            // Lower angular drag on the ground, higher in the air, so air rotation settles faster.
            rb.angularDrag = 7.5f;
        }
        else
        {
            rb.angularDrag = 20;
        }

    }

    /// <summary>
    /// Negative amounts are logged and ignored; health is clamped at 0.
    /// </summary>
    public void Damage(float amount)
    {
        if (amount < 0)
        {
            Debug.Log("Damage negative number. Error");
            return;
        }
        health -= amount;
        if (health < 0)
        {
            health = 0;
        }
    }

    /// <summary>
    /// Negative amounts are logged and ignored; health is clamped at maxHealth.
    /// </summary>
    public void Heal(float amount)
    {
        if (amount < 0)
        {
            Debug.Log("Healing negative number. Error");
            return;
        }
        health += amount;
        if (health > maxHealth)
        {
            health = maxHealth;
        }
    }

    // Always running healing or damage
    public void TimeHealDamage(float amount)
    {
        // Accepts either sign, so one call can heal or damage; the result is clamped to
        // 0..maxHealth.
        health += amount;
        if (health > maxHealth)
        {
            health = maxHealth;
        }
        else if (health < 0)
        {
            health = 0;
        }
    }
}
