/*
 * Builds the game's two scenes in code. Registrar hands SceneManager the build list, and on each
 * load the engine clears every object and calls the chosen builder. Juego makes the GameManager
 * first, then fills its fields with objects that Objeto creates (name, local position, optional
 * parent and tag) and Caja gives a box collider. Jugador and Bicho set up a player and the enemy
 * template. Objects join the engine's list in creation order, which is the order Find and the
 * frame loop see them in.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// The host's part that Unity's scenes do: the objects, the scripts' fields and how they are joined.
public static class Escenas
{
    /// <summary>
    /// Menu is build index 0, the one Program loads first, and Juego is index 1.
    /// </summary>
    public static void Registrar() => SceneManager.SetBuild(("Menu", Menu), ("Juego", Juego));

    public static void Menu() => Objeto("Menu", 0, 0).AddComponent<Controlador>();

    // The arena: a floor and raised platforms over the lava, the bottle between the two spawn points, the two players.
    public static void Juego()
    {
        GameManager manager = Objeto("GameManager", 0, 0).AddComponent<GameManager>();
        // The floor is first in the list: 16 wide at y -4, so its top is at -4 + 1/2 = -3.5 and it
        // spans x -8 to 8. The platforms are 3 by 0.5 boxes at (-5, -1), (5, -1) and (0, 1.5).
        manager.plataforms = new List<GameObject> { Caja(Objeto("Suelo", 0, -4), 16, 1), Caja(Objeto("Plataforma1", -5, -1), 3, 0.5f),
            Caja(Objeto("Plataforma2", 5, -1), 3, 0.5f), Caja(Objeto("Plataforma3", 0, 1.5f), 3, 0.5f) };
        // As a trigger the lava is fallen into, not stood on. It spans y -9 to -7 and x -20 to 20,
        // so it catches whatever leaves the floor's edges.
        GameObject lava = Caja(Objeto("Lava", 0, -8), 40, 2, true);
        lava.AddComponent<ComportamientoLava>().manager = manager;
        manager.enemySpawns = new List<GameObject> { Objeto("Spawn1", -7.5f, -3), Objeto("Spawn2", 7.5f, -3) };

        // The bottle is a solid 1 by 2 box without a body, centred at -2.5 so its bottom rests on
        // the floor's top at -3.5, and bodies can land on it.
        manager.fernet = Caja(Objeto("Fernet", 0, -2.5f, tag: "Fernet"), 1, 2);
        manager.fernet.AddComponent<FernetController>().maxHP = 3000;
        manager.animatorF = manager.fernet.AddComponent<Animator>();
        manager.fernetLiquid = Objeto("Liquido", 0, 0, manager.fernet.transform);
        manager.fernetLiquid.transform.localScale = new Vector3(0.8f, 1.8f, 1);
        manager.fernetPivots = new List<GameObject> { Objeto("Pivote1", -0.8f, 0, manager.fernet.transform), Objeto("Pivote2", 0.8f, 0, manager.fernet.transform) };

        manager.player1 = Jugador(1, -2.5f, manager);
        manager.player2 = Jugador(2, 2.5f, manager);
        manager.enemyPrefab = Bicho();

        // Each public Text field of GameManager gets its own object named after the field, so HUD
        // lines print under names such as announcer or score1, and the tests find them by those
        // names.
        foreach (var field in typeof(GameManager).GetFields().Where(f => f.FieldType == typeof(Text)))
            field.SetValue(manager, Objeto(field.Name, 0, 0).AddComponent<Text>());
        manager.musicaInGame = new AudioClip();
        Objeto("Musica", 0, 0, tag: "music").AddComponent<AudioSource>();
        Objeto("Volver", 0, 0).AddComponent<GotoMain>();
    }

    private static GameObject Jugador(int numero, float x, GameManager manager)
    {
        GameObject jugador = Caja(Objeto("Jugador" + numero, x, -3, tag: "Player"), 0.8f, 1);
        Rigidbody2D body = jugador.AddComponent<Rigidbody2D>();
        body.drag = 4;
        body.gravityScale = 3;
        jugador.AddComponent<AudioSource>();
        JugadorScript script = jugador.AddComponent<JugadorScript>();
        script.numero = numero;
        script.manager = manager;
        script.velocidad = 20;
        script.fuerzaSalto = 14;
        script.fuerzaOnda = 6;
        script.fuerzaPuño = 3;
        script.daño = 10;
        script.armado = true;
        script.espadas = new[] { new AudioClip() };
        script.golpes = new[] { new AudioClip() };
        script.ondaSound = new AudioClip();
        Caja(Objeto("Golpe", 0.8f, 0, jugador.transform, "effect"), 0.8f, 0.8f, true).SetActive(false);
        script.ondaO = Caja(Objeto("ondaO", 0, 0, jugador.transform, "effect"), 3, 2, true);
        script.ondaO.SetActive(false);
        // This point sits 0.1 below the player's bottom. Standing at y -3, it is at -3.6, inside
        // the floor's box from -4.5 to -3.5.
        script.rayCastFloor = Objeto("Piso", 0, -0.6f, jugador.transform);
        Animator animator = jugador.AddComponent<Animator>();
        animator.AddClip("pegar", 0.3f, "Golpe");
        animator.AddClip("blandirEspada", 0.3f, "Golpe");
        animator.AddClip("onda", 1, "ondaO", "EndWave");
        return jugador;
    }

    // The enemy prefab: an inactive template that GameManager instantiates.
    private static GameObject Bicho()
    {
        GameObject bicho = Caja(Objeto("Bicho", 0, 0, tag: "bicho"), 1, 1);
        bicho.AddComponent<Rigidbody2D>().gravityScale = 15;
        EnemyController enemy = bicho.AddComponent<EnemyController>();
        enemy.jumpHeight = 3;
        enemy.velocity = 10;
        enemy.topVelocity = 0.1f;
        enemy.ghostVelocity = 2;
        enemy.health = 30;
        Objeto("Sprite", 0, 0, bicho.transform).AddComponent<SpriteRenderer>();
        bicho.AddComponent<Animator>().AddClip("muerto", 0.5f, call: "Destroy");
        // The template is kept inactive so the frame loop skips it: no Start, Update or physics.
        // Instantiate makes active copies.
        bicho.SetActive(false);
        return bicho;
    }

    private static GameObject Objeto(string name, float x, float y, Transform parent = null, string tag = "Untagged")
    {
        GameObject objeto = new GameObject(name) { tag = tag };
        // The parent goes first because setting it keeps the world position. Setting localPosition
        // afterwards then makes x and y relative to the parent.
        objeto.transform.parent = parent;
        objeto.transform.localPosition = new Vector3(x, y, 0);
        return objeto;
    }

    private static GameObject Caja(GameObject objeto, float width, float height, bool trigger = false)
    {
        Collider2D box = objeto.AddComponent<Collider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return objeto;
    }
}
