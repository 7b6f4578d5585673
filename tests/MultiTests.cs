/*
 * Covers multiplayer rounds. Join signs in, picks a map, then clicks multiplayer start and join.
 * The tests then check the own car and its server-given name, the name tag, chat and its log,
 * rockets and synced effects, and blasts. They also cover the server's config files, the opponent
 * spawn and despawn cycle, and leaving for the menu. The own car is found by its car tag, because
 * the server renames it after it joins. Several tests read private fields by reflection, call the
 * rename RPC directly or set network variables by hand, so these paths run with only one player.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class MultiTests : HostTest
{
    /// <summary>
    /// Found by tag rather than name because the server renames the car after it joins.
    /// </summary>
    static GameObject Car => GameObject.FindWithTag("car");
    static OpponentSpawner Spawner => Get<OpponentSpawner>("opponentSpawner");

    void Join(string map = "0")
    {
        SignIn();
        // The map index goes in as text through the set command; "0" selects the first map.
        Run($"set multiMap {map}", "click multiStart", "click join", "wait 0.1");
    }

    [Fact]
    public void MultiplayerStartLoadsTheMapAndJoinSpawnsTheOwnCar()
    {
        Join("1");
        Assert.Equal("multi_Canyon", Host.ActiveScene);
        Assert.True(Car.GetComponent<CarController>().enabled);
        Assert.True(Car.GetComponent<CarSpawner>().IsOwner);
        Assert.Equal(0.45f, Car.transform.position.y, 2);
    }

    [Fact]
    public void OwnCarKeepsItsNetworkingAndOpponentsDropTheirListedObjects()
    {
        Join();
        Assert.True(Car.GetComponent<NetworkWorker>().enabled);
        Assert.Equal("car", Car.tag);
        Assert.NotEmpty(Spawner.opponentsAlive);
        // Opponents lose their LeftRearTrail child yet stay spawned network objects.
        Assert.All(Spawner.opponentsAlive, o => Assert.Null(o.transform.Find("car").Find("LeftRearTrail")));
        Assert.All(Spawner.opponentsAlive, o => Assert.True(o.GetComponent<NetworkObject>().IsSpawned));
    }

    [Fact]
    public void TheServerNamesTheJoinedCarAndListsIt()
    {
        Join();
        // A server-given name is car_, then 100 lowercase letters or digits, then _ and the
        // username.
        Assert.Matches("^car_[a-z0-9]{100}_player$", Car.name);
        // Reads the private clientIDs list to confirm that the server recorded exactly the joined
        // car.
        var clients = (List<GameObject>)typeof(CarNameChanger).GetField("clientIDs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .GetValue(Get<CarNameChanger>("ClientIdentifier"));
        Assert.Equal(new[] { Car }, clients);
        Car.name = "renamed";
        // Calling the RPC directly with an object id, a reference array and a JSON array of names
        // renames that car to the listed name.
        Get<CarNameChanger>("ClientIdentifier").SendNamesClientRpc(Car.GetComponent<NetworkObject>().NetworkObjectId,
            new NetworkObjectReference[] { Car }, "[\"car_x_player\"]");
        Assert.Equal("car_x_player", Car.name);

        // Another player's car, spawned before the own one, is still tagged "car" in its first frame.
        Run("press Pause", "click pauseRestart");
        // The extra car is made from the player prefab before join is clicked, so two objects
        // carry the car tag. The own car is picked as the one that is not it.
        var other = Object.Instantiate(NetworkManager.Singleton.NetworkConfig.PlayerPrefab, Vector3.zero, Quaternion.identity);
        Get<UnityEngine.UI.Button>("join").onClick.Invoke();
        var own = GameObject.FindGameObjectsWithTag("car").Single(c => c != other);
        Get<CarNameChanger>("ClientIdentifier").SendNamesClientRpc(own.GetComponent<NetworkObject>().NetworkObjectId,
            new NetworkObjectReference[] { own }, "[\"car_y_player\"]");
        Assert.Equal("car_y_player", own.name);
    }

    [Fact]
    public void NameTagFollowsTheCarWithUsernameAndAvatar()
    {
        Join();
        Run("hold Throttle 1 0.5");
        // Tagger holds one tag per car, named tag_ plus the middle part of the car's name. After
        // driving, the tag's x still matches the car to 2 decimals.
        var tag = Find("Tagger").transform.Cast<Transform>().Single();
        Assert.Equal("tag_" + Car.name.Split('_')[1], tag.name);
        Assert.Equal("player", tag.Find("tagUsername").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal(1, tag.Find("tagAvatar").GetComponent<UnityEngine.UI.RawImage>().texture.width);
        Assert.Equal(Car.transform.position.x, tag.position.x, 2);
    }

    [Fact]
    public void ChatEntriesStackAndTheServerLogsEveryMessage()
    {
        Join();
        Assert.False(Find("chatElement"));
        Run("press ChatToggle");
        Assert.True(Find("chatElement"));
        Run("type chatInput hello there", "click send", "type chatInput second", "click send");
        // The third message is 55 x characters, a newline and "end". It adds no third chat entry,
        // but it is still logged, with the newline written as backslash n.
        Get<TMP_InputField>("chatInput").text = new string('x', 55) + "\nend";
        Run("click send");
        var entries = Find("chatContent").transform.Cast<Transform>().ToList();
        Assert.Equal(2, entries.Count);
        Assert.Equal("hello there", entries[0].Find("chatMessage").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("player", entries[1].Find("chatUsername").GetComponent<TextMeshProUGUI>().text);
        // Entries stack downward, each 99.6625 units below the previous one.
        Assert.Equal(99.6625f, entries[0].localPosition.y - entries[1].localPosition.y, 2);
        // chat.log is read relative to the working folder, which the base class sets to the test's
        // temporary folder.
        var log = File.ReadAllLines("chat.log");
        Assert.Equal(3, log.Length);
        Assert.Equal("Chat : 'player': '" + new string('x', 55) + "\\nend'", log[2]);
    }

    [Fact]
    public void RocketsJumpAndEffectsGoThroughNetWebAndVarSyncer()
    {
        Join();
        var cc = Car.GetComponent<CarController>();
        var syncer = Car.GetComponent<VarSyncer>();
        Run("hold Throttle 1 0.5", "press Shoot");
        var rockets = GameObject.FindObjectsOfType<rocketController>();
        Assert.Equal(2, rockets.Length);
        // Each rocket starts with the car's velocity at the moment of firing.
        Assert.All(rockets, r => Assert.Equal(cc.rb.velocity, r.GetComponent<Rigidbody>().velocity));
        Run("press Jump");
        Assert.Single(GameObject.FindObjectsOfType<ParticleSystem>(), p => p.name == "JumpEffect(Clone)");
        Run("hold Boost 1 0.5");
        // While boosting, the fire alpha tracks the synced boostAlpha. Setting the network
        // variables directly shows fire and smoke alphas follow them after a short wait. A true
        // LeftRearTrail turns on only the left trail.
        Assert.Equal(syncer.boostAlpha.Value, cc.boostFire[0].main.startColor.color.a, 2);
        syncer.boostAlpha.Value = 0.7f;
        syncer.damageSmokeAlpha.Value = 0.3f;
        Run("wait 0.02");
        Assert.Equal(0.7f, cc.boostFire[1].main.startColor.color.a);
        Assert.Equal(0.3f, cc.damageSmoke.main.startColor.color.a);
        syncer.LeftRearTrail.Value = true;
        Run("wait 0.02");
        Assert.True(cc.leftTrailRenderer.GetComponent<TrailRenderer>().emitting);
        Assert.False(cc.rightTrailRenderer.GetComponent<TrailRenderer>().emitting);
    }

    [Fact]
    public void ABlastInAMultiRoundSparesTheShootersOwnCar()
    {
        Join();
        // Resetting rotation puts the (5, 0, -4) offset where the single-player blast test had it.
        // There the car dropped to 84 health; here it stays at 100 while the kill still pays 5
        // coins.
        Car.transform.rotation = Quaternion.identity;
        var opponent = Spawner.opponentsAlive[0].GetComponentsInChildren<OpponentController>().Single();
        opponent.transform.position = Car.transform.position + new Vector3(5, 0, -4);
        Run("press Shoot", "wait 0.2");
        Assert.False(opponent.isAlive);
        Assert.Equal(100, Car.GetComponent<CarController>().health);
        Assert.Equal(5, Car.GetComponent<CarController>().coins);
    }

    [Fact]
    public void ServerReadsItsConfigSpawnsNetworkedOpponentsAndDespawnsFadedOnes()
    {
        SignIn();
        Run("click multiStart", "click join", "wait 0.1");
        // The first server start writes default config files: 100 opponents, and a spawn area from
        // -1000 to 1000 on both x and z. After these are rewritten to 2 opponents and ±50 and the
        // round restarts, the spawner uses the new values.
        Assert.Equal("100", File.ReadAllText("config/opponents.conf"));
        Assert.Equal(new[] { "-1000", "1000", "-1000", "1000" }, new[] { "x1", "x2", "z1", "z2" }.Select(f => File.ReadAllText($"config/opponent/{f}.conf")));
        File.WriteAllText("config/opponents.conf", "2");
        foreach (var (f, v) in new[] { ("x1", "-50"), ("x2", "50"), ("z1", "-50"), ("z2", "50") }) File.WriteAllText($"config/opponent/{f}.conf", v);
        Run("press Pause", "click pauseRestart", "click join", "wait 0.2");
        Assert.Equal(2, Spawner.Max);
        Assert.Equal(2, Spawner.opponentsAlive.Count);
        Assert.InRange(Spawner.opponentsAlive[1].transform.position.x, -50, 50);
        var dead = Spawner.opponentsAlive[0];
        // Marking an alive opponent dead removes its root within 2 seconds, and the alive count is
        // back to 2.
        dead.GetComponentsInChildren<OpponentController>().Single().isAlive = false;
        Run("wait 2");
        Assert.False(dead);
        Assert.Equal(2, Spawner.opponentsAlive.Count);

        // A dead opponent that is not in the alive list leaves the count alone.
        var stray = Spawner.opponentsAlive[0];
        Spawner.opponentsAlive.RemoveAt(0);
        stray.GetComponentsInChildren<OpponentController>().Single().isAlive = false;
        Run("wait 0.2");
        // The stray's death leaves Spawned at 2 and the list with only the remaining entry.
        Assert.Equal(2, Spawner.Spawned);
        Assert.Single(Spawner.opponentsAlive);
    }

    [Fact]
    public void LeavingForTheMenuDestroysTheNetworkManager()
    {
        Join();
        Run("press Pause", "click pauseMainMenu");
        Assert.Equal("Menu", Host.ActiveScene);
        // Both the named object and the singleton are gone. A new multiplayer start and join still
        // produce a server-named car.
        Assert.Null(Find("NetworkManager"));
        Assert.True(NetworkManager.Singleton == null);
        Run("wait 0.2", "click multiStart", "click join", "wait 0.1");
        Assert.Matches("^car_", Car.name);
    }
}
