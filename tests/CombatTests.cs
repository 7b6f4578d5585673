/*
 * Drives single-player rounds through the shared host helpers to check combat: rocket fire, blast
 * damage and coin rewards, collision damage by opponent speed, kamikaze deaths, opponent driving
 * and fading, and the airplane power-up. SpawnOne adds opponents one at a time. It narrows the
 * spawner's prefab list, raises the stored opponent cap by one and waits briefly, then puts the
 * full list back. Place then sets an opponent's position relative to the own car and its speed
 * along z, so each test controls both distance and impact speed.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CombatTests : HostTest
{
    /// <summary>
    /// Looked up by name on every access, so it always resolves to the own car of the scene that is
    /// currently loaded.
    /// </summary>
    static GameObject Car => Find("car_own");
    static CarController Controller => Car.GetComponent<CarController>();
    static OpponentSpawner Spawner => Get<OpponentSpawner>("opponentSpawner");

    // Spawns one more opponent made from the named prefab only.
    static OpponentController SpawnOne(string prefab)
    {
        // Keeps the full prefab list so it can be restored after the spawn; otherwise later spawns
        // in the round would only draw from the one named prefab.
        var prefabs = Spawner.opponents;
        Spawner.opponents = prefabs.Where(p => p.name == prefab).ToList();
        // The cap is set one above the current spawn count to leave room for a single new
        // opponent. For example, with 2 spawned the cap becomes 3.
        PlayerPrefs.SetFloat("single_max_opponents", Spawner.Spawned + 1);
        Run("wait 0.04");
        Spawner.opponents = prefabs;
        // Takes the newest root in the alive list; Single throws if that root holds no
        // OpponentController or more than one.
        return Spawner.opponentsAlive.Last().GetComponentsInChildren<OpponentController>().Single();
    }

    static void Place(OpponentController opponent, Vector3 offset, float speed = 0)
    {
        opponent.transform.position = Car.transform.position + offset;
        // Only the z velocity is set. A speed of 0 leaves the opponent at rest, and a positive
        // speed moves it toward +z, toward the car when it starts at a negative z offset.
        opponent.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, speed);
    }

    [Fact]
    public void RocketsFlyFromBothSidesAndTheBlastKillsForCoins()
    {
        StartRound();
        var opponent = SpawnOne("default");
        // An x offset of 5 lines the opponent up with the right-hand rocket, and 20 units back
        // puts it well behind the car.
        Place(opponent, new Vector3(5, 0, -20));
        Run("press Shoot");
        var rockets = GameObject.FindObjectsOfType<rocketController>();
        Assert.Equal(2, rockets.Length);
        Assert.All(rockets, r => Assert.Equal("car_own", r.shooterName));
        // Rounding and sorting the x offsets makes the check independent of the order
        // FindObjectsOfType returns.
        Assert.Equal(new[] { -5f, 5f }, rockets.Select(r => r.transform.position.x - Car.transform.position.x).OrderBy(x => x).Select(x => (float)System.Math.Round(x)));
        Assert.False(Find("rocketIcon"));
        Run("wait 1");
        Assert.False(opponent.isAlive);
        Assert.Equal("5 Coins", Get<TextMeshProUGUI>("coinTxt").text);
        Assert.Single(GameObject.FindObjectsOfType<rocketController>());
        Assert.Equal(100, Controller.health);
    }

    [Fact]
    public void ABlastInASingleRoundDamagesTheShootersOwnCar()
    {
        StartRound();
        // At 4 units back instead of 20, the blast reaches the own car in a single round: health
        // falls from 100 to 84 while the kill still pays 5 coins.
        Place(SpawnOne("default"), new Vector3(5, 0, -4));
        Run("press Shoot", "wait 0.2");
        Assert.Equal(84, Controller.health, 0);
        Assert.Equal(5, Controller.coins);
    }

    [Fact]
    public void OnlyAFastOpponentDamagesTheCar()
    {
        StartRound();
        var opponent = SpawnOne("default");
        // At speed 5 the contact leaves health at 100. After the opponent is moved away, a second
        // approach at speed 20 costs 3 health and plays the hit effect exactly once.
        Place(opponent, new Vector3(0, 0, -4.5f), 5);
        Run("wait 0.04");
        Assert.Equal(100, Controller.health);
        Place(opponent, new Vector3(0, 0, -20));
        Run("wait 0.04");
        Place(opponent, new Vector3(0, 0, -4.5f), 20);
        Run("wait 0.04");
        Assert.Equal(97, Controller.health, 0);
        Assert.Equal(1, opponent.transform.parent.GetComponentsInChildren<ParticleSystem>().Single(p => p.name == "hitEffect").plays);
    }

    [Fact]
    public void AProperHitMakesTheKamikazeExplodeAndDie()
    {
        StartRound();
        var opponent = SpawnOne("kamikaze");
        Place(opponent, new Vector3(0, 0, -4.5f), 20);
        Run("wait 0.1");
        Assert.False(opponent.isAlive);
        Assert.True(opponent.transform.Find("explosion").gameObject.activeSelf);
        Assert.Empty(Spawner.opponentsAlive);
    }

    [Fact]
    public void OpponentsSpawnDriveAndDieAfterStandingStill()
    {
        StartRound(3);
        Assert.Equal(3, Spawner.opponentsAlive.Count);
        Assert.All(Spawner.opponentsAlive, o => Assert.Matches("^opponent_(default|kamikaze)_[123]$", o.name));
        Assert.All(Spawner.opponentsAlive, o => Assert.Null(o.GetComponent<Unity.Netcode.NetworkObject>()));
        Assert.Equal("3/3", Get<TextMeshProUGUI>("opponentTxt").text);
        var root = Spawner.opponentsAlive[0];
        var opponent = root.GetComponentsInChildren<OpponentController>().Single();
        // The target is the last child of the waypoints transform; after one second the opponent
        // must be more than 2 units closer to it.
        var target = opponent.waypoints.Cast<Transform>().Last().position;
        float before = Vector3.Distance(opponent.transform.position, target);
        Run("wait 1");
        Assert.True(Vector3.Distance(opponent.transform.position, target) < before - 2);

        var stopped = Spawner.opponentsAlive[1].GetComponentsInChildren<OpponentController>().Single();
        // Zeroes the private motorForce field by reflection and stops the body so this opponent
        // stands still. After 11 seconds it is dead, out of the alive list, kinematic and fading,
        // and 2 seconds later its body is hidden.
        typeof(OpponentController).GetField("motorForce", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(stopped, 0f);
        stopped.GetComponent<Rigidbody>().velocity = Vector3.zero;
        Run("wait 11");
        Assert.False(stopped.isAlive);
        Assert.DoesNotContain(stopped.transform.parent.gameObject, Spawner.opponentsAlive);
        Assert.True(stopped.GetComponent<Rigidbody>().isKinematic);
        Assert.True(stopped.currentTransparency < 1);
        Run("wait 2");
        Assert.False(stopped.carBody.activeSelf);
    }

    [Fact]
    public void AirplaneLiftsTheCarWithBoostHeldForThirtySecondsOnce()
    {
        StartRound();
        // The airplane lifts the car over 5 units within a second, pins boost fuel at 0.25 and
        // disables its button. After 30.5 seconds in total the fuel rises again, but the button
        // stays disabled.
        Assert.True(Get<Button>("powerupAirplane").interactable);
        float y = Car.transform.position.y;
        Run("click powerupAirplane", "wait 1");
        Assert.True(Car.transform.position.y > y + 5);
        Assert.Equal(0.25f, Controller.boostFuel);
        Assert.False(Get<Button>("powerupAirplane").interactable);
        Run("wait 29.5");
        Assert.True(Controller.boostFuel > 0.25f);
        Assert.False(Get<Button>("powerupAirplane").interactable);
    }
}
