/*
 * Exercises single-player rounds from spawn to game over. This covers spawning with time stopped,
 * driving controls, jump and boost, the pause menu, camera orbit and pull-in, and screenshots. It
 * also covers the name tag and marker, waypoint gizmos, removal of network parts, health effects
 * and the death payout. Most tests start a round through the base class, which moves the own car
 * to the middle. They then press or hold named inputs for a number of seconds and compare car, UI
 * and effect state. Alpha reads a particle system's start-colour alpha and is used for boost fire
 * and damage smoke.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

public class RoundTests : HostTest
{
    static GameObject Car => Find("car_own");
    static CarController Controller => Car.GetComponent<CarController>();
    static float Alpha(ParticleSystem p) => p.main.startColor.color.a;

    [Fact]
    public void CarSpawnsOnTheGroundAfterLookingWithTimeStopped()
    {
        SignIn();
        Run("set opponents 0", "click singleStart");
        var spawner = Car.GetComponent<CarSpawner>();
        // With xRange 500 to 600, the car has not spawned after 0.1 seconds: the spawning panel is
        // up, the OSD is hidden and time is stopped. Narrowing the range to -90..90 lets the car
        // land at y 0.45 inside that range, and time resumes at 1.
        spawner.xRange = new Vector2(500, 600);
        Run("wait 0.1");
        Assert.True(Find("spawning"));
        Assert.False(Find("osd"));
        Assert.Equal(0, Time.timeScale);
        spawner.xRange = new Vector2(-90, 90);
        Run("wait 0.1");
        Assert.False(Find("infoPanel"));
        Assert.True(Find("osd"));
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(0.45f, Car.transform.position.y, 2);
        Assert.InRange(Car.transform.position.x, -90, 90);
    }

    [Fact]
    public void ThrottleSteeringHandbrakeAndBrakeDriveTheCar()
    {
        StartRound();
        Vector3 start = Car.transform.position;
        // A hold command takes input and value pairs, then seconds. One second of full throttle
        // must move the car over 2 units and show a non-zero speed.
        Run("hold Throttle 1 1");
        Assert.True(Vector3.Distance(start, Car.transform.position) > 2);
        Assert.NotEqual("0 km/h", Get<TextMeshProUGUI>("speedTxt").text);
        float heading = Car.transform.eulerAngles.y;
        Run("hold Horizontal 1 0.2");
        Assert.NotEqual(heading, Car.transform.eulerAngles.y);
        Run("hold Throttle 1 1");
        float speed = Controller.speed;
        Run("hold Brake 1 0.5");
        Assert.True(Controller.speed < speed);
        // Handbrake turns on the left skid trail while held, and the trail stops emitting 0.1
        // seconds after release.
        Run("hold Handbrake 1 0.1");
        Assert.True(Controller.leftTrailRenderer.GetComponent<TrailRenderer>().emitting);
        Run("wait 0.1");
        Assert.False(Controller.leftTrailRenderer.GetComponent<TrailRenderer>().emitting);
    }

    [Fact]
    public void JumpLiftsOnceCooledDownAndBoostDrainsAndRefills()
    {
        StartRound();
        // Jump gives upward velocity and one effect under Effects, and hides the jump icon. A
        // second press one second later still leaves a single effect.
        Run("press Jump");
        Assert.True(Controller.rb.velocity.y > 0);
        Assert.Single(Find("Effects").transform.Cast<Transform>());
        Assert.False(Find("jumpIcon"));
        Run("wait 1", "press Jump");
        Assert.Single(Find("Effects").transform.Cast<Transform>());

        Vector3 start = Car.transform.position;
        Run("hold Boost 1 1");
        Assert.True(Vector3.Distance(start, Car.transform.position) > 1);
        // One second of boost from full fuel leaves about 0.5 fuel, a bar 75 wide at half fuel,
        // and fire alpha near fuel + 0.01. One idle second puts the alpha at 0 and refills fuel to
        // about 0.6.
        Assert.Equal(0.5f, Controller.boostFuel, 1);
        Assert.Equal(75f, Find("boostBar").GetComponent<RectTransform>().sizeDelta.x, 0);
        Assert.Equal(Controller.boostFuel + 0.01f, Alpha(Controller.boostFire[0]), 1);
        Run("wait 1");
        Assert.Equal(0, Alpha(Controller.boostFire[0]));
        Assert.Equal(0.6f, Controller.boostFuel, 1);
    }

    [Fact]
    public void PauseResumeRestartAndMainMenu()
    {
        StartRound();
        Run("press Pause");
        Assert.True(Find("pauseMenu"));
        Run("press Pause");
        Assert.False(Find("pauseMenu"));
        Run("press Pause", "click resume");
        Run("wait 0.1");
        Assert.False(Find("pauseMenu"));
        // Restart reloads single_Forest with menuToggle false, and the main-menu button returns to
        // the Menu scene.
        Run("press Pause", "click pauseRestart");
        Assert.Equal("single_Forest", Host.ActiveScene);
        Assert.False(Controller.menuToggle);
        Run("press Pause", "click pauseMainMenu");
        Assert.Equal("Menu", Host.ActiveScene);
    }

    [Fact]
    public void CameraFollowsTurnsZoomsAndPullsIn()
    {
        StartRound();
        var orbit = Get<rotateCameraController>("camera");
        Run("wait 1");
        Transform camera = orbit.transform;
        // The camera settles 5 units from the car. LookX alone does not turn it; it turns only
        // while LookActivate is held. Scrolling clamps distance to 15 outward and 1 inward.
        Assert.Equal(5f, Vector3.Distance(camera.position, Car.transform.position), 1);
        float yaw = camera.eulerAngles.y;
        Run("hold LookX 1 0.5");
        Assert.Equal(yaw, camera.eulerAngles.y, 1);
        Run("hold LookActivate 1 LookX 1 1");
        Assert.NotEqual(yaw, camera.eulerAngles.y, 1);
        Run("hold LookScroll -1 2");
        Assert.Equal(15f, orbit.distance);
        Run("hold LookScroll 1 2");
        Assert.Equal(1f, orbit.distance);
        Run("hold LookScroll -1 1.5", "wait 1");
        // A 10 by 10 wall halfway between the car and the camera must pull the camera to within
        // half the orbit distance plus 0.5.
        var wall = new GameObject("wall").AddComponent<BoxCollider>();
        wall.size = new Vector3(10, 10, 0.5f);
        wall.transform.position = (Car.transform.position + camera.position) / 2;
        Run("wait 1");
        Assert.True(Vector3.Distance(camera.position, Car.transform.position) < orbit.distance / 2 + 0.5f);
    }

    [Fact]
    public void SpaceSavesA1024By768Png()
    {
        StartRound();
        Run("key Space");
        var file = Directory.GetFiles(Host.DataPath, "*.png").Single();
        var png = File.ReadAllBytes(file);
        // Width and height are read as big-endian 32-bit integers at byte offsets 16 and 20, where
        // the PNG IHDR chunk stores them.
        Assert.Equal(1024, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.AsSpan().Slice(16)));
        Assert.Equal(768, System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(png.AsSpan().Slice(20)));
        Assert.Contains(file, Log.ToString());
    }

    [Fact]
    public void NameTagShowsTheUserAboveTheCarFacingTheCamera()
    {
        StartRound();
        Run("hold Throttle 1 1");
        var tag = Find("nameTag");
        Assert.Equal("player", Get<TextMeshProUGUI>("tagUsername").text);
        Assert.Equal(1, Get<UnityEngine.UI.RawImage>("tagAvatar").texture.width);
        Assert.Equal(Car.transform.position.x, tag.transform.position.x, 2);
        // The tag floats 0.95 above the car. A dot product of 1 between its forward vector and the
        // direction to the camera means it faces the camera.
        Assert.Equal(Car.transform.position.y + 0.95f, tag.transform.position.y, 2);
        Vector3 toCamera = (Find("camera").transform.position - tag.transform.position).normalized;
        Assert.Equal(1f, Vector3.Dot(tag.transform.forward, toCamera), 2);
    }

    [Fact]
    public void MarkerStandsOnTheNearestCar()
    {
        StartRound();
        Run("hold Throttle 1 0.5");
        // The start marker is moved onto the own car, the nearest car once driving begins.
        Assert.Equal(Car.transform.position, Find("startPoint").transform.position);
    }

    [Fact]
    public void GizmosDrawTheClosedWaypointLoop()
    {
        StartRound();
        Run("gizmos");
        // Gizmo drawing prints one [gizmo] line entry per segment. Four segments close the loop,
        // and the first runs from (-40, 0, 40) to (-40, 0, -40).
        var lines = Log.ToString().Split('\n').Where(l => l.StartsWith("[gizmo] line")).ToList();
        Assert.Equal(4, lines.Count);
        Assert.StartsWith("[gizmo] line (-40.00, 0.00, 40.00) -> (-40.00, 0.00, -40.00)", lines[0]);
    }

    [Fact]
    public void NetworkWorkerRemovesItsComponentsAndItselfInSinglePlayer()
    {
        StartRound();
        // In single player the car keeps CarSpawner but loses NetworkObject, CarNameChanger,
        // VarSyncer and NetworkWorker itself.
        Assert.Null(Car.GetComponent<NetworkWorker>());
        Assert.Null(Car.GetComponent<Unity.Netcode.NetworkObject>());
        Assert.Null(Car.GetComponent<CarNameChanger>());
        Assert.Null(Car.GetComponent<VarSyncer>());
        Assert.NotNull(Car.GetComponent<CarSpawner>());
    }

    [Fact]
    public void HealthHealsAndDrivesTheBarVignetteAndSmoke()
    {
        StartRound();
        // At 50 health, one second heals 0.25, giving 50.25. The bar is 336.93 × 0.5025 ≈ 169.3
        // wide, the vignette is 0.75 × 0.4975 ≈ 0.373, and smoke alpha is 0.4975. The text shows
        // the whole number 50.
        Controller.health = 50;
        Run("wait 1");
        Assert.Equal(50.25f, Controller.health, 2);
        Assert.Equal("50", Get<TextMeshProUGUI>("healthTxt").text);
        Assert.Equal(336.93f * Controller.health / 100, Find("healthBar").GetComponent<RectTransform>().sizeDelta.x, 1);
        var vignette = Find("camera").GetComponent<PostProcessVolume>().profile.settings.OfType<Vignette>().Single();
        Assert.Equal(0.75f * (1 - Controller.health / 100), vignette.intensity.value, 2);
        Assert.Equal(1 - Controller.health / 100, Alpha(Controller.damageSmoke), 2);
        // Dropping the car to y -20 costs health within 0.2 seconds.
        Car.transform.position = new Vector3(0, -20, 0);
        Run("wait 0.2");
        Assert.True(Controller.health < 50);
    }

    [Fact]
    public void DeathShowsGameOverSlowsTimeAndPaysCoinsOnce()
    {
        StartRound();
        // Cloud coins 10 plus round coins 7 become 17 once time has slowed to a stop after death.
        // A jump then leaves vertical velocity at 0.
        CloudDatabaseHandler.PlayerCloud.SetInt("coins", 10);
        Controller.coins = 7;
        Controller.health = 0;
        Run("wait 1");
        Assert.True(Find("gameOver"));
        Assert.False(Find("onGameScreen"));
        Assert.True(Time.timeScale < 1 && Time.timeScale > 0);
        Run("wait 10");
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(17, CloudDatabaseHandler.PlayerCloud.GetInt("coins"));
        Run("press Jump");
        Assert.Equal(0, Controller.rb.velocity.y);
    }
}
