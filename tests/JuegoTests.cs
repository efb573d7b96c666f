/*
 * The tests share the engine's static state: the object list, coroutines, input axes and the
 * registered scenes. For that reason the assembly attribute turns off parallel runs, and every
 * test builds its scene afresh through Arena or LoadScene followed by a Frame. The helpers find
 * objects by name, read HUD text and list live enemies by tag. Times are game seconds at 50 frames
 * a second, so Run(7) is 350 frames. The tests drive the game with key presses, axes and direct
 * field changes, then check HUD strings and script fields.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the arena that example/ builds, through the stand-in's frame loop and input.
public class JuegoTests
{
    private static GameManager Arena()
    {
        Escenas.Registrar();
        SceneManager.LoadScene("Juego");
        // Input's axes are static and outlive a scene load, so a value held by an earlier test
        // would still move the players.
        Input.Hold("Horizontal", 0);
        Input.Hold("Horizontal2", 0);
        // This frame builds the queued scene and runs Start on its new scripts.
        Engine.Frame();
        return Find<GameManager>("GameManager");
    }

    private static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    private static string Hud(string name) => Find<Text>(name).text;

    /// <summary>
    /// The inactive Bicho template is left out; only its active copies count.
    /// </summary>
    private static List<EnemyController> Enemies() =>
        Engine.Objects.Where(o => o.activeInHierarchy && o.CompareTag("bicho")).Select(o => o.GetComponent<EnemyController>()).ToList();

    private static void Press(KeyCode key, float seconds)
    {
        // The key is down during the first frame of the run only.
        Input.Press(key);
        Engine.Run(seconds);
    }

    // Puts the player where its hitbox reaches the target.
    private static void Beside(JugadorScript player, Component target) =>
        player.transform.position = target.transform.position - new Vector3(1, 0, 0);

    /// <summary>
    /// Each hit is credited to player 1, and the loop ends once health is 0 or below.
    /// </summary>
    private static void Kill(GameManager manager, EnemyController enemy)
    {
        while (enemy.health > 0) manager.PlayerHitEvent(enemy.gameObject, 1);
    }

    // Empties the bottle through the manager's drink, which ends the waves.
    private static void Drain(GameManager manager)
    {
        FernetController fernet = manager.fernet.GetComponent<FernetController>();
        // Damaging the bottle by its current HP takes it to zero before the drink.
        fernet.Damage(fernet.getHP());
        manager.drinkFernet();
    }

    [Fact]
    public void MenuChangesSceneOrQuits()
    {
        Escenas.Registrar();
        SceneManager.LoadScene("Menu");
        Engine.Frame();
        Controlador menu = Find<Controlador>("Menu");
        bool quit = false;
        // quitting is a static event, so the handler comes off again before any other test runs.
        System.Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        menu.Salir();
        Application.quitting -= onQuit;
        Assert.True(quit);
        // Nada is not in the build list, so Load prints an error and queues nothing; after the
        // frame the menu is still there.
        menu.CambiarEscena("Nada");
        Engine.Frame();
        Assert.NotNull(GameObject.Find("Menu"));
        // The change happens at the next Frame, whose load clears every object before Juego is
        // built.
        menu.CambiarEscena("Juego");
        Engine.Frame();
        Assert.Null(GameObject.Find("Menu"));
        Assert.NotNull(GameObject.Find("GameManager"));
    }

    [Fact]
    public void VolverGoesBackToTheMenu()
    {
        Arena();
        // LoadMain only queues the menu; the Frame builds it and removes the arena.
        Find<GotoMain>("Volver").LoadMain();
        Engine.Frame();
        Assert.NotNull(GameObject.Find("Menu"));
        Assert.Null(GameObject.Find("GameManager"));
    }

    [Fact]
    public void WaveStartsAfterTheCountdownAndEndsWhenItsEnemiesAreKilled()
    {
        GameManager manager = Arena();
        // At 5 s the countdown reads 1 second, and by 7 s wave 1 has one enemy on a spawn point.
        // The == there is the approximate Vector3 comparison.
        Engine.Run(5);
        Assert.Equal("¡La oleada 1 comenzará en 1 segundos!", Hud("announcer"));
        Engine.Run(2);
        Assert.Equal(1, manager.wave);
        EnemyController first = Assert.Single(Enemies());
        Assert.Contains(manager.enemySpawns, s => s.transform.position == first.transform.position);
        Engine.Run(5);
        Assert.Single(Enemies());
        Engine.Run(2);
        Assert.Equal(2, Enemies().Count);
        for (int second = 0; second < 60 && !Hud("announcer").Contains("oleada 2"); second++)
        {
            // Each pass is one Frame plus 0.98 s, one second in all, for at most 60 passes. The
            // Frame first runs Start on enemies instantiated during the last run before they are
            // hit.
            Engine.Frame();
            Enemies().ForEach(enemy => Kill(manager, enemy));
            Engine.Run(0.98f);
        }
        Assert.Equal("¡La oleada 2 comenzará en 10 segundos!", Hud("announcer"));
        Assert.Equal("Puntuación: 5", Hud("score1"));
    }

    [Fact]
    public void EnemyReachesTheBottleAndDrinksItOrFliesThereAsAGhost()
    {
        GameManager manager = Arena();
        FernetController fernet = manager.fernet.GetComponent<FernetController>();
        float liquid = manager.fernetLiquid.transform.localPosition.y;
        // At 7 s the enemy exists, and within the next second it has moved more than 0.3 from
        // where it spawned.
        Engine.Run(7);
        EnemyController enemy = Enemies()[0];
        float spawnX = enemy.transform.position.x;
        Engine.Run(1);
        Assert.True(System.Math.Abs(enemy.transform.position.x - spawnX) > 0.3f);
        Engine.Run(7);
        // By 15 s it has reached the bottle and hangs from one of the pivots as its child.
        Assert.True(enemy.completed);
        Assert.Contains(enemy.transform.parent.gameObject, manager.fernetPivots);
        int hp = fernet.getHP();
        // Over the next 0.5 s (25 frames), the bottle loses exactly 11 HP, the HUD line starts
        // with the new value and the liquid has moved down.
        Engine.Run(0.5f);
        Assert.Equal(hp - 11, fernet.getHP());
        Assert.StartsWith("Fernet: " + fernet.getHP() + " (", Hud("fernetHP"));
        Assert.True(manager.fernetLiquid.transform.localPosition.y < liquid);

        // Arena rebuilds the whole scene. With the platform list empty, the first enemy turns
        // ghost, without gravity and with a trigger collider, and still reaches the bottle within
        // 6 s.
        manager = Arena();
        manager.plataforms.Clear();
        Engine.Run(7.1f);
        EnemyController ghost = Assert.Single(Enemies());
        Assert.True(ghost.ghostMode);
        Assert.Equal(0, ghost.GetComponent<Rigidbody2D>().gravityScale);
        Assert.True(ghost.GetComponent<Collider2D>().isTrigger);
        Engine.Run(6);
        Assert.True(ghost.completed);
        fernet = manager.fernet.GetComponent<FernetController>();
        Assert.True(fernet.getHP() < fernet.maxHP);
    }

    [Fact]
    public void PlayerMovesJumpsAttacksAndSpendsItsPower()
    {
        Arena();
        JugadorScript player = Find<JugadorScript>("Jugador1");
        Transform body = player.transform;
        Rigidbody2D rigid = player.GetComponent<Rigidbody2D>();
        // Holding the axis at 1 carries player 1 from x -2.5 past -2 in 0.5 s. Under InvertAxis
        // the same input moves it back left.
        Input.Hold("Horizontal", 1);
        Engine.Run(0.5f);
        float x = body.position.x;
        Assert.True(x > -2);
        player.handicap = JugadorScript.Handicap.InvertAxis;
        Engine.Run(0.5f);
        Assert.True(body.position.x < x);
        Input.Hold("Horizontal", 0);
        Engine.Run(1);

        // A jump lifts the player above its start height within 0.1 s. A second press one frame
        // later leaves the upward speed lower than before, not raised again.
        Press(KeyCode.UpArrow, 0.1f);
        Assert.True(body.position.y > -2.5f);
        float rising = rigid.velocity.y;
        Press(KeyCode.UpArrow, 0.02f);
        Assert.True(rigid.velocity.y < rising);
        Engine.Run(2);

        // Keypad0 shows the Golpe hitbox, which its clip keeps active for 0.3 s.
        Press(KeyCode.Keypad0, 0.1f);
        Assert.True(body.Find("Golpe").gameObject.activeSelf);

        // The first press spends one of two uses and shows ondaO for the clip's 1 s. A press 0.1 s
        // later spends nothing, and after 1.6 s more a press spends the last use.
        Press(KeyCode.KeypadEnter, 0.1f);
        Assert.Equal(1, player.waveUses);
        Assert.Equal("Powers: 1", Hud("powers1"));
        Assert.True(player.ondaO.activeSelf);
        Press(KeyCode.KeypadEnter, 1.4f);
        Assert.Equal(1, player.waveUses);
        Assert.False(player.ondaO.activeSelf);
        Engine.Run(1.6f);
        Press(KeyCode.KeypadEnter, 0.1f);
        Assert.Equal(0, player.waveUses);
    }

    [Fact]
    public void HitsDamageKillAndScore()
    {
        GameManager manager = Arena();
        JugadorScript player = Find<JugadorScript>("Jugador1");
        // After 15 s wave 1 has an enemy, whose health starts at 30.
        Engine.Run(15);
        EnemyController enemy = Enemies()[0];
        player.score = 9;
        Beside(player, enemy);
        // Worked from 30: a punch takes 10 (to 20), a punch under Weakness takes 5 (to 15), and
        // the power under Weakness takes 30 (to -15). That last hit kills the enemy and lifts the
        // score from 9 to 10.
        Press(KeyCode.Keypad0, 0.5f);
        Assert.Equal(20, enemy.health);
        player.handicap = JugadorScript.Handicap.Weakness;
        Beside(player, enemy);
        Press(KeyCode.Keypad0, 0.5f);
        Assert.Equal(15, enemy.health);
        Beside(player, enemy);
        Press(KeyCode.KeypadEnter, 0.1f);
        Assert.Equal(-15, enemy.health);
        Assert.Equal("Puntuación: 10", Hud("score1"));
        Assert.Equal(2, player.waveUses);
        // 0.5 s is the length of the enemy's muerto clip; after it the object has left the scene.
        Engine.Run(0.5f);
        Assert.DoesNotContain(enemy.gameObject, Engine.Objects);

        Engine.Run(5);
        enemy = Enemies()[0];
        player.handicap = JugadorScript.Handicap.None;
        Beside(player, enemy);
        // Without a handicap the power takes the next enemy from 30 to -30, twice what it did
        // under Weakness.
        Press(KeyCode.KeypadEnter, 0.1f);
        Assert.Equal(-30, enemy.health);
    }

    [Fact]
    public void LavaRespawnsPlayersAndScoresEnemiesForTheirLastHitter()
    {
        GameManager manager = Arena();
        JugadorScript player = Find<JugadorScript>("Jugador1");
        // 7.02 s is one frame past 7 s, by which the first enemy has appeared.
        Engine.Run(7.02f);
        // x -10 is past the floor's left edge at -8, so the player falls into the lava and is put
        // back at (-2.5, -3).
        player.transform.position = new Vector3(-10, -3, 0);
        EnemyController enemy = Enemies()[0];
        // This hit records player 2 as the enemy's last hitter, so its fall into the lava scores
        // for player 2. The next enemy, unhit, scores for nobody.
        manager.PlayerHitEvent(enemy.gameObject, 2);
        enemy.transform.position = new Vector3(10, -3, 0);
        Engine.Run(1.5f);
        Assert.Equal(new Vector3(-2.5f, -3, 0), player.transform.position);
        Assert.False(enemy.gameObject.activeSelf);
        Assert.Equal("Puntuación: 1", Hud("score2"));

        Engine.Run(6);
        enemy = Enemies()[0];
        enemy.transform.position = new Vector3(10, -3, 0);
        Engine.Run(1.5f);
        Assert.False(enemy.gameObject.activeSelf);
        Assert.Equal("Puntuación: 0", Hud("score1"));
        Assert.Equal("Puntuación: 1", Hud("score2"));

        // Unhit enemies that fall still leave the wave, which ends after its fifth.
        for (int spawn = 0; spawn < 3; spawn++)
        {
            // Each 7 s brings the next enemy, which is dropped at x 10. These three plus the two
            // before make five.
            Engine.Run(7);
            Enemies()[0].transform.position = new Vector3(10, -3, 0);
        }
        Engine.Run(1.5f);
        Assert.Equal("¡La oleada 2 comenzará en 10 segundos!", Hud("announcer"));
    }

    [Fact]
    public void EmptyBottleStartsTheBattle()
    {
        GameManager manager = Arena();
        JugadorScript one = Find<JugadorScript>("Jugador1"), two = Find<JugadorScript>("Jugador2");
        FernetController fernet = manager.fernet.GetComponent<FernetController>();
        Engine.Run(7);
        one.transform.position = new Vector3(4, -3, 0);
        one.score = 20;
        two.score = 10;
        one.handicap = JugadorScript.Handicap.Weakness;
        two.handicap = JugadorScript.Handicap.NoThrowback;
        Drain(manager);
        // One frame after the drink, the enemies are gone, both players are unarmed and stunned,
        // the bottle is full and player 1 is back at x -2.5.
        Engine.Frame();
        Assert.Empty(Enemies());
        Assert.False(one.armado || two.armado);
        Assert.Equal(fernet.maxHP, fernet.getHP());
        Assert.True(one.stuned && two.stuned);
        Assert.Equal(-2.5f, one.transform.position.x);
        // The countdown reads 5 after 1 s and ends 5 s later with both players free and three
        // power uses each.
        Engine.Run(1);
        Assert.Equal("¡Batalla comenzando en 5!", Hud("announcer"));
        Engine.Run(5);
        Assert.False(one.stuned || two.stuned);
        Assert.Equal("Powers: 3", Hud("powers1"));
        // With scores 20 and 10, the leader's multiplier is 3 and the other's 1/3. Player 1's
        // Weakness is cleared, while player 2's NoThrowback is kept.
        Assert.Equal(3, one.cooldownMultiplier, 3);
        Assert.Equal(1 / 3f, two.cooldownMultiplier, 3);
        Assert.Equal(JugadorScript.Handicap.None, one.handicap);
        Assert.Equal(JugadorScript.Handicap.NoThrowback, two.handicap);
        Engine.Run(8);
        Assert.Equal(4, one.waveUses);
        Engine.Run(8);
        Assert.Equal(4, one.waveUses);

        // A punch pushes the other player and stuns it for 0.7 s, the power for 2 s.
        Beside(one, two);
        // Player 1 stands left of player 2, so the punch pushes player 2 toward positive x. The
        // stuns are checked at 0.5 s and 0.9 s after the punch, and at 1.5 s and 2.1 s after the
        // power.
        Press(KeyCode.Keypad0, 0.5f);
        Assert.True(two.GetComponent<Rigidbody2D>().velocity.x > 0);
        Assert.True(two.stuned);
        Engine.Run(0.4f);
        Assert.False(two.stuned);
        Beside(one, two);
        Press(KeyCode.KeypadEnter, 1.5f);
        Assert.True(two.stuned);
        Engine.Run(0.6f);
        Assert.False(two.stuned);
    }

    [Fact]
    public void FallingInTheLavaDuringTheBattleEndsTheRound()
    {
        GameManager manager = Arena();
        JugadorScript one = Find<JugadorScript>("Jugador1"), two = Find<JugadorScript>("Jugador2");
        Engine.Run(7);
        Drain(manager);
        // Six seconds after the drain, the 1 s plus 5 s countdown is over.
        Engine.Run(6);
        one.handicap = JugadorScript.Handicap.Weakness;
        one.score = 3;
        // Player 2 falls off the left edge into the lava, which ends the battle round.
        two.transform.position = new Vector3(-10, -3, 0);
        Engine.Run(1.5f);
        // The faller gets a handicap shown on its HUD line. The other player loses its Weakness
        // and its score of 3 and has 2 uses. Both players are armed again, and wave 1 is announced
        // 5 s away.
        Assert.NotEqual(JugadorScript.Handicap.None, two.handicap);
        Assert.Equal("Handicap: " + two.handicap, Hud("handicap2"));
        Assert.Equal(JugadorScript.Handicap.None, one.handicap);
        Assert.Equal("", Hud("handicap1"));
        Assert.Equal("Puntuación: 0", Hud("score1"));
        Assert.Equal(2, one.waveUses);
        Assert.True(one.armado && two.armado);
        Assert.Equal("¡La oleada 1 comenzará en 5 segundos!", Hud("announcer"));
    }

    [Fact]
    public void WaveFormulasSetCountCapIntervalAndDrinkDamage()
    {
        GameManager manager = Arena();
        FernetController fernet = manager.fernet.GetComponent<FernetController>();
        // A bottle of a million HP cannot be emptied by 36 s of drinking, and an empty bottle
        // would end the waves.
        fernet.maxHP = 1000000;
        fernet.Refill();
        // At 36 s four enemies are alive. One kill and 10 s later there are still four; another
        // kill and 15 s later there are three.
        Engine.Run(36);
        Assert.Equal(4, Enemies().Count);
        Engine.Frame();
        Kill(manager, Enemies()[0]);
        Engine.Run(10);
        Assert.Equal(4, Enemies().Count);
        Engine.Frame();
        Kill(manager, Enemies()[0]);
        Engine.Run(15);
        Assert.Equal(3, Enemies().Count);

        manager = Arena();
        fernet = manager.fernet.GetComponent<FernetController>();
        // The wave is set to 15 before the countdown ends. That gives one enemy at 7 s and three
        // at 8 s, and a drink then costs 250 HP.
        manager.wave = 15;
        Engine.Run(7);
        Assert.Single(Enemies());
        Engine.Run(1);
        Assert.Equal(3, Enemies().Count);
        int hp = fernet.getHP();
        manager.drinkFernet();
        Assert.Equal(hp - 250, fernet.getHP());
    }

    [Fact]
    public void EnemyDamageIsTrueOnlyOnTheKillingHit()
    {
        Arena();
        Engine.Run(7.02f);
        EnemyController enemy = Enemies()[0];
        // From 30: a hit of 10 leaves 20 and returns false, 25 leaves -5 and returns true, and a
        // further 10 returns false while lastHitter stays 2.
        Assert.False(enemy.Damage(10, 1));
        Assert.True(enemy.Damage(25, 2));
        Assert.False(enemy.Damage(10, 1));
        Assert.Equal(2, enemy.lastHitter);
    }

    [Fact]
    public void PowerCooldownTruncatesItsMultiplierAndExtraCooldownWaitsFive()
    {
        Arena();
        JugadorScript player = Find<JugadorScript>("Jugador1");
        player.waveUses = 4;
        player.cooldownMultiplier = 1.9f;
        // Starting from 4 uses with multiplier 1.9, two presses 3.9 s apart spend only one use, 4
        // to 3.
        Press(KeyCode.KeypadEnter, 3.9f);
        Press(KeyCode.KeypadEnter, 1.2f);
        Assert.Equal(3, player.waveUses);
        // With 0.33 and ExtraCooldown, two presses 3.9 s apart again spend one use, 3 to 2. A
        // press 5.1 s after the first spends another, 2 to 1.
        player.cooldownMultiplier = 0.33f;
        player.handicap = JugadorScript.Handicap.ExtraCooldown;
        Press(KeyCode.KeypadEnter, 3.9f);
        Press(KeyCode.KeypadEnter, 1.2f);
        Assert.Equal(2, player.waveUses);
        Press(KeyCode.KeypadEnter, 0.1f);
        Assert.Equal(1, player.waveUses);
    }

    [Fact]
    public void BattleMultipliersWhenOneScoreIsZero()
    {
        GameManager manager = Arena();
        JugadorScript one = Find<JugadorScript>("Jugador1"), two = Find<JugadorScript>("Jugador2");
        Engine.Run(7);
        // With player 1 at 0 and player 2 at 4, the multipliers come out as 1 and 0.7.
        two.score = 4;
        Drain(manager);
        Engine.Run(6);
        Assert.Equal(1, one.cooldownMultiplier);
        Assert.Equal(0.7f, two.cooldownMultiplier);
    }

    [Theory]
    [InlineData(0, -3.5f, true)]
    [InlineData(2.4f, 1, false)]
    [InlineData(2.9f, -1, false)]
    public void EnemyTurnsGhostWithoutAPlatformThatSuitsItsPivot(float across, float up, bool ghost)
    {
        GameManager manager = Arena();
        GameObject pivot = manager.fernetPivots[0];
        // This Plataforma has no collider, so it takes no part in the physics; only its position
        // relative to the one pivot left is set.
        GameObject plataform = new GameObject("Plataforma");
        // Worked: with the pivot at (-0.8, -2.5), the first case puts the platform at (-0.8, -6),
        // straight below, and the enemy turns ghost. Platforms at (1.6, -1.5) and (2.1, -3.5) do
        // not make it a ghost.
        plataform.transform.position = pivot.transform.position + new Vector3(across, up, 0);
        manager.fernetPivots = new List<GameObject> { pivot };
        manager.plataforms = new List<GameObject> { plataform };
        Engine.Run(7.1f);
        Assert.Equal(ghost, Enemies()[0].ghostMode);
    }

    // An enemy that drops more than a unit in a frame ends its first move: on the floor beside the bottle it comes to a
    // stop under its pivot and turns ghost, or leaves the floor's center for the pivot across the bottle.
    [Theory]
    [InlineData(0, true)]
    [InlineData(1, false)]
    public void EnemyAfterItsFirstMoveCentersOnItsPlataformThenGoesToItsPivot(int pivot, bool ghost)
    {
        GameManager manager = Arena();
        // Pivot 0 is the one at x -0.8, on the same side as x -1.3, where the enemy is set down;
        // pivot 1 is across the bottle. Only the floor is left as a platform.
        manager.fernetPivots = new List<GameObject> { manager.fernetPivots[pivot] };
        manager.plataforms = new List<GameObject> { manager.plataforms[0] };
        Engine.Run(7.1f);
        EnemyController enemy = Enemies()[0];
        // Lifting the enemy to y 5 for one frame and then setting it at -3 makes an 8-unit drop
        // between frames, more than a unit.
        enemy.transform.position = new Vector3(-1.3f, 5, 0);
        Engine.Frame();
        enemy.transform.position = new Vector3(-1.3f, -3, 0);
        // Zeroing the velocity removes the fall speed gained in the lifted frame.
        enemy.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        Engine.Run(6);
        Assert.Equal(ghost, enemy.ghostMode);
    }
}
