/*
 * Plays a two-client match set up by Match: placement of cameras, headquarters and generators,
 * buying with keys and HUD buttons, selection and orders by simulated mouse drags, fights,
 * generator capture and income, defeat and leaving, camera scrolling, limits, and capture point
 * sums. Input is fed by writing keys, scroll and mouse position into a client's World.input and
 * then stepping frames. World points are turned into screen points inside that client. Team_1
 * belongs to a and Team_2 to b.
 */
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatchTests : Worlds {
    /// <summary>
    /// Both read the current world's static instances, so they are used only inside On.
    /// </summary>
    static PlayerControler Controller => PlayerControler.localInstance;
    static int Gems => PlayerGameStats.localInstance.gemsAmout;
    static UnitControl[] Units(World client, string tag) => On(client, () => Object.FindObjectsOfType<UnitControl>().Where(u => u.CompareTag(tag)).ToArray());
    static T[] All<T>(World client) where T : Object => On(client, () => Object.FindObjectsOfType<T>());

    [Fact]
    public void SetupPlacesCameraHeadquartersAndGenerators() {
        Match();
        On(b, () => {
            var camera = Get<Camera>(Controller, "myCamera");
            Assert.True(camera.gameObject.activeSelf);
            Assert.Equal(-30f, camera.transform.position.y);
            Assert.Equal(400, Gems);
            Assert.All(Get<System.Collections.Generic.List<Image>>(HudManager.instance, "Buttons"), i => Assert.Equal(Game.colors[1], i.color));
        });
        foreach (var client in new[] { a, b }) {
            // b's headquarters sits at (8, -30) with its generator 8 units to the right, both in
            // team 2's colour 1, and its health settles at 300.
            var hq = All<Headqueaters>(client).Single(h => h.CompareTag("Team_2"));
            Assert.Equal(new Vector3(8, -30), hq.transform.position);
            Assert.Equal(Game.colors[1], Get<SpriteRenderer>(hq.GetComponent<Building>(), "image").color);
            Assert.True(Until(() => On(client, () => Get<int?>(hq.GetComponent<Damageable>(), "maxHealth")) == 300));
            var generator = All<Generator>(client).Single(g => g.CompareTag("Team_2"));
            Assert.Equal(new Vector3(16, -30), generator.transform.position);
            Assert.Equal(3, All<CaptureGenerator>(client).Length);
        }
    }

    [Fact]
    public void KeysAndButtonsBuyUnitsAndGenerators() {
        Match();
        // Q and the HUD's SpawnUnit(1) each buy a team 1 unit, taking a's gems from 400 to 250 and
        // the count to 2 of 150.
        Press(a, KeyCode.Q);
        On(a, () => HudManager.instance.SpawnUnit(1));
        Assert.True(Until(() => Units(b, "Team_1").Length == 2));
        Assert.Equal(250, On(a, () => Gems));
        Assert.True(Until(() => On(a, () => HudManager.instance.unitAmout.text == "2/150" && HudManager.instance.gemsAmout.text == "250")));
        Assert.Equal(Game.colors[0], Get<SpriteRenderer>(Units(b, "Team_1")[0], "spriteObject").color);
        // G buys a generator for 100, as do the nine bought for 900 in the limits test; the 150
        // left does not cover R, so noGemsAnim plays.
        Press(a, KeyCode.G);
        Press(a, KeyCode.R);
        On(a, () => {
            Assert.Equal(150, Gems);
            Assert.True(HudManager.instance.noGemsAnim.isPlaying);
        });
        // b then counts three generators, one per team from setup plus the bought one, and a's
        // gems rise by 10 within the wait.
        Assert.True(Until(() => All<Generator>(b).Length == 3));
        Assert.True(Until(() => On(a, () => Gems) == 160, 10));
    }

    /// <summary>
    /// The mouse position stays set on the client's input until changed, so later frames keep
    /// hovering there.
    /// </summary>
    static void Mouse(World client, Vector3 world) => client.input.mousePosition = On(client, () => Screen(world));

    /// <summary>
    /// The button goes down at from for one frame, is held while moving to to for one frame, and is
    /// released there; equal points make a click.
    /// </summary>
    static void Drag(World client, Vector3 from, Vector3 to, KeyCode button = KeyCode.Mouse0) {
        Mouse(client, from);
        client.input.keys.Add(button);
        Step();
        Mouse(client, to);
        Step();
        client.input.keys.Remove(button);
        Step();
    }

    /// <summary>
    /// Waits until every bought unit exists and has its unit set.
    /// </summary>
    static void Buy(World client, KeyCode key, int count, string tag) {
        for (int i = 0; i < count; i++) Press(client, key);
        Assert.True(Until(() => Units(client, tag).Length == count && Units(client, tag).All(u => u.unit)));
    }

    [Fact]
    public void BoxAndClickSelectGroupsAndHover() {
        Match();
        Buy(a, KeyCode.Q, 2, "Team_1");
        // The box from (-10, 32) to (-6, 28) takes both new units; Shift+1 saves them as group 1,
        // and a click on empty ground clears the selection.
        Drag(a, new Vector3(-10, 32), new Vector3(-6, 28));
        On(a, () => Assert.True(Controller.markedUnits.Count == 2 && Controller.markedUnits.All(u => u.markedCircle.enabled)));
        a.input.keys.Add(KeyCode.LeftShift);
        Press(a, KeyCode.Alpha1);
        a.input.keys.Remove(KeyCode.LeftShift);
        Drag(a, new Vector3(0, 20), new Vector3(0, 20));
        On(a, () => Assert.Empty(Controller.markedUnits));
        Drag(a, new Vector3(-8, 30), new Vector3(-8, 30));
        On(a, () => Assert.Equal(2, Controller.markedUnits.Count));
        Drag(a, new Vector3(0, 20), new Vector3(0, 20));
        // After another clearing click, 1 alone recalls the saved pair, whose size the HUD slot
        // shows.
        Press(a, KeyCode.Alpha1);
        On(a, () => {
            Assert.Equal(2, Controller.markedUnits.Count);
            Assert.Equal("2", HudManager.instance.savedUnitsAmout[0].text);
        });
        // Hovering over the enemy headquarters shows its name tag with no green and switches the
        // move state to Attack.
        Mouse(a, new Vector3(8, -30));
        Step(2);
        On(a, () => {
            var tag = Get<TextMesh>(Controller, "nameTagText");
            Assert.True(tag.gameObject.activeSelf && tag.text == "Headquarters" && tag.color.g == 0);
            Assert.Equal(MoveState.Attack, Get<MoveState>(Controller, "moveState"));
        });
        a.input.keys.Add(KeyCode.LeftAlt);
        Step(2);
        Assert.All(Units(a, "Team_1"), u => Assert.True(Get<LineRenderer>(u, "lineRenderer").enabled));
    }

    [Fact]
    public void OrdersMovePatrolAndStopUnits() {
        Match();
        Buy(a, KeyCode.Q, 2, "Team_1");
        Drag(a, new Vector3(-10, 32), new Vector3(-6, 28));
        // A right-click at (0, 20) puts the clicker there, and b sees the units arrive within 1.5
        // units.
        Drag(a, new Vector3(0, 20), new Vector3(0, 20), KeyCode.Mouse1);
        On(a, () => Assert.Equal(new Vector3(0, 20), Get<Clicker>(Controller, "clicker").transform.position));
        Assert.True(Until(() => Units(b, "Team_1").All(u => Vector3.Distance(u.transform.position, new Vector3(0, 20)) < 1.5f)));
        Press(a, KeyCode.A);
        On(a, () => Assert.Equal((MoveState.AttackMove, Get<Texture2D>(Controller, "cursorRed")), (Get<MoveState>(Controller, "moveState"), Cursor.texture)));
        // P and then a right-click at (0, 10) set a patrol: the units go below y 11 and back above
        // 19, staying at z 0 on both clients with their line positions unchanged.
        Press(a, KeyCode.P);
        Vector3[][] HPLines() => Units(a, "Team_1").Select(u => Get<LineRenderer>(u, "lineRenderer").positions.ToArray()).ToArray();
        var hpLines = HPLines();
        Drag(a, new Vector3(0, 10), new Vector3(0, 10), KeyCode.Mouse1);
        Assert.True(Until(() => Units(a, "Team_1").All(u => u.transform.position.y < 11)));
        Assert.True(Until(() => Units(a, "Team_1").All(u => u.transform.position.y > 19)));
        Assert.All(Units(a, "Team_1").Concat(Units(b, "Team_1")), u => Assert.Equal(0f, u.transform.position.z));
        Assert.Equal(hpLines, HPLines());
        // After StopUnits and 30 frames to settle, a further 30 frames leave every position
        // exactly as it was.
        On(a, () => HudManager.instance.StopUnits());
        Step(30);
        var stopped = Units(b, "Team_1").Select(u => u.transform.position).ToArray();
        Step(30);
        Assert.Equal(stopped, Units(b, "Team_1").Select(u => u.transform.position));
        On(a, () => HudManager.instance.SetMoveMode("Patrol"));
        On(a, () => Assert.Equal(MoveState.Patrol, Get<MoveState>(Controller, "moveState")));
    }

    [Fact]
    public void UnitsFightAndTheLoserIsGoneEverywhere() {
        Match();
        Buy(b, KeyCode.Q, 1, "Team_2");
        Buy(a, KeyCode.W, 1, "Team_1");
        // b sends its unit toward (0, -10), and a attack-moves its W unit to the same point;
        // scouts holds b's unit as seen by a and by b.
        Drag(b, new Vector3(6, -28), new Vector3(10, -32));
        Drag(b, new Vector3(0, -10), new Vector3(0, -10), KeyCode.Mouse1);
        var scouts = new[] { Units(a, "Team_2")[0], Units(b, "Team_2")[0] };
        Drag(a, new Vector3(-10, 32), new Vector3(-6, 28));
        Press(a, KeyCode.A);
        Drag(a, new Vector3(0, -10), new Vector3(0, -10), KeyCode.Mouse1);
        // The fight must shrink that unit's health bar on both clients and then remove it from
        // both scenes and from b's unitsList.
        Assert.True(Until(() => scouts.All(s => Get<HealthBar>(s.GetComponent<Damageable>(), "myHealthBar").GetComponent<LineRenderer>().GetPosition(1).x < 1f)));
        Assert.True(Until(() => Units(b, "Team_2").Length == 0 && On(b, () => Get<System.Collections.Generic.List<UnitControl>>(Controller, "unitsList").Count == 0)));
        Assert.Empty(Units(a, "Team_2"));
    }

    [Fact]
    public void OwnUnitsCaptureAGeneratorThatThenPaysTheirOwner() {
        Match();
        Buy(a, KeyCode.Q, 6, "Team_1");
        // Six units in a slightly larger box are sent toward the generator at y 15, watched on b
        // through its captureLine and colour.
        Drag(a, new Vector3(-11, 33), new Vector3(-5, 27));
        Drag(a, new Vector3(0, 15), new Vector3(0, 15), KeyCode.Mouse1);
        var generator = All<CaptureGenerator>(b).Single(g => g.transform.position.y == 15);
        var line = Get<LineRenderer>(generator, "captureLine");
        Assert.True(Until(() => line.GetPosition(1).x > 0.2f));
        // Capture gives the generator team 1's colour 0 and makes a's stats its owner; once owned,
        // it pays a 20 gems within the wait.
        Assert.True(Until(() => Get<SpriteRenderer>(generator, "image").color.Equals(Game.colors[0]), 60));
        var own = All<CaptureGenerator>(a).Single(g => g.transform.position.y == 15);
        Assert.True(On(a, () => Get<PlayerGameStats>(own, "owner") == PlayerGameStats.localInstance));
        int gems = On(a, () => Gems);
        Assert.True(Until(() => On(a, () => Gems) == gems + 20, 5.1f));
    }

    /// <summary>
    /// Text of the end-of-game panel, or null while it is hidden.
    /// </summary>
    static string Finished(World client) => On(client, () => HudManager.instance.gameFinished.activeSelf ? HudManager.instance.gameFinishedText.text : null);

    [Fact]
    public void LosingTheHeadquartersEndsTheMatch() {
        Match();
        Buy(b, KeyCode.Q, 1, "Team_2");
        // a deals 300 damage to team 2's headquarters, the maximum health setup showed, ending the
        // match as a defeat for b.
        On(a, () => Object.FindObjectsOfType<Headqueaters>().Single(h => h.CompareTag("Team_2")).GetComponent<Damageable>().CmdTakeDamage(300));
        Assert.True(Until(() => Finished(b) == "! Defeat !" && Finished(a) == "! Victory !"));
        On(b, () => {
            // The loser's buttons and controller are switched off, its units, generator and
            // headquarters vanish from a, and Q then buys nothing.
            Assert.All(Get<System.Collections.Generic.List<Image>>(HudManager.instance, "Buttons"), i => Assert.False(i.GetComponent<Button>().interactable));
            Assert.False(Controller.isActiveControler);
        });
        Assert.True(Until(() => Units(a, "Team_2").Length == 0 && All<Generator>(a).Length == 1 && All<Headqueaters>(a).Length == 1));
        Press(b, KeyCode.Q);
        Assert.Empty(Units(b, "Team_2"));
    }

    [Fact]
    public void LeavingMidMatchLetsTheOtherWinAndReturnsToTheMenu() {
        Match();
        On(b, () => HudManager.instance.SetMenu(true));
        On(b, () => Assert.True(HudManager.instance.menu.activeSelf));
        On(b, () => HudManager.instance.SetMenu(false));
        On(b, () => HudManager.instance.ExitGame());
        Assert.True(Until(() => Finished(a) == "! Victory !"));
        Assert.True(Until(() => On(b, () => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex) == 0));
        Assert.True(Until(() => Connected(b) && MatchID(b) == ""));
        Assert.DoesNotContain(All<Headqueaters>(a), h => h.CompareTag("Team_2"));
    }

    [Fact]
    public void CameraScrollsWithArrowsAndWheelWithinBounds() {
        Match();
        float Y() => On(a, () => Get<Camera>(Controller, "myCamera").transform.position.y);
        // Ten frames of UpArrow raise the camera; the wheel then pushes it to the 90 and -90
        // bounds within a few frames.
        a.input.keys.Add(KeyCode.UpArrow);
        Step(10);
        a.input.keys.Clear();
        Assert.Equal(34f, Y(), 3);
        a.input.scroll = 1f;
        Step(2);
        Assert.Equal(90f, Y());
        a.input.scroll = -1f;
        Step(5);
        Assert.Equal(-90f, Y());
    }

    [Fact]
    public void UnitAndGeneratorLimitsPlayTheirAnimations() {
        Match();
        Buy(a, KeyCode.Q, 1, "Team_1");
        On(a, () => {
            // Padding unitsList with 149 copies gives 150 entries, the unit limit, so a further
            // buy plays unitLimitAnim despite the 10000 gems.
            PlayerGameStats.localInstance.gemsAmout = 10000;
            var units = Get<System.Collections.Generic.List<UnitControl>>(Controller, "unitsList");
            units.AddRange(Enumerable.Repeat(units[0], 149));
            HudManager.instance.SpawnUnit(0);
            Assert.True(HudManager.instance.unitLimitAnim.isPlaying);
        });
        // One generator per round takes the count from the setup's 1 up to 10.
        for (int i = 2; i <= 10; i++) {
            On(a, () => { HudManager.instance.SpawnGenerator(); HudManager.instance.SpawnGenerator(); }); // a second click before the reply buys nothing
            Assert.True(Until(() => On(a, () => Get<Generator[]>(Controller, "generatos").Count(g => g)) == i));
        }
        // At 10 a G press is refused with the limit animation, leaving 10000 minus nine generators
        // at 100 each.
        Press(a, KeyCode.G);
        On(a, () => Assert.Equal((10000 - 900, true), (Gems, HudManager.instance.generatorLimtAnim.isPlaying)));
    }

    [Fact]
    public void CapturePointsRiseForTheCapturerAndFallForTheOwner() {
        Match();
        On(server, () => {
            var stats = Object.FindObjectsOfType<PlayerGameStats>().OrderBy(p => p.tag).ToArray();
            var generator = Object.FindObjectsOfType<CaptureGenerator>()[0];
            float Points() => Get<float>(generator, "capturePoints");
            // stats are sorted so stats[0] is Team_1's. 60 for Team_1 less 20 for Team_2 leaves
            // 40, and adding 60 reaches 100, so the generator goes to stats[0] and its points
            // restart at 0.
            generator.CmdAddCapturePoints(60f, "Team_1", Game.colors[0], stats[0]);
            generator.CmdAddCapturePoints(20f, "Team_2", Game.colors[1], stats[1]);
            Assert.Equal(40f, Points());
            generator.CmdAddCapturePoints(60f, "Team_1", Game.colors[0], stats[0]);
            Assert.Equal((0f, stats[0]), (Points(), Get<PlayerGameStats>(generator, "owner")));
            // Points from the non-owner rise, and the owner's take them back: Team_2's 30 is
            // cancelled by owner Team_1's 50, stopping at 0 rather than -20.
            generator.CmdAddCapturePoints(30f, "Team_2", Game.colors[1], stats[1]);
            generator.CmdAddCapturePoints(50f, "Team_1", Game.colors[0], stats[0]);
            Assert.Equal(0f, Points());
        });
    }
}
