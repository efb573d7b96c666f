/*
 * Runs a two-player match as a loop of one-second ticks that switches between a wave phase and a
 * battle phase. In the wave phase enemies spawn in waves that grow with the wave number, the
 * players score by killing them, and drinkFernet drains a shared fernet by the wave's damage. When
 * the fernet empties, the game moves to a battle phase where the players fight each other, with
 * power cooldowns scaled by their scores. A player who falls into lava during battle gets a
 * handicap and the wave phase restarts from wave 0. Players and enemies report hits and falls
 * through the public event methods, and players are addressed by ID 1 or 2.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour{
    public List<GameObject> enemySpawns;
    public List<GameObject> plataforms;
    public List<GameObject> fernetPivots;
    
    public GameObject fernet;
    public GameObject enemyPrefab;
    public GameObject fernetLiquid;
    public GameObject player1;
    public GameObject player2;
    
    public Animator animatorF;

    public Text score1;
    public Text score2;
    public Text powers1;
    public Text powers2;
    public Text handicap1;
    public Text handicap2;

    public Text announcer;

    public Text fernetHP;

    private JugadorScript controller1;
    private JugadorScript controller2;
    
    private FernetController fernetController;

    //I wish i could make these two automaticaly
    private float liquidStartY;
    private float liquidScaleY;

    private GameObject musicPlayer;

    public AudioClip musicaInGame;

    /// <summary>
    /// Incremented just before startWave, so the first wave played is wave 1.
    /// </summary>
    public int wave = 0;

    /// <summary>
    /// Seconds left in the countdown before a wave or battle starts; clock lowers it by one per
    /// tick.
    /// </summary>
    public int cooldown = 5;

    private List<EnemyController> activeEnemies = new List<EnemyController>();
    private int enemyCount = 0;
    private int currentEnemies = 0;
    private int waveEnemies = 0;
    private int capMonsters = 0;
    /// <summary>
    /// Amount drinkFernet removes from the fernet per call during the current wave.
    /// </summary>
    private int fernetDamage = 0;
    private float spawnCooldown = 0;
    /// <summary>
    /// Seconds left until the next spawn; tickWave treats 0 as "spawn now" and values between 0 and
    /// 1 as "spawn several at once".
    /// </summary>
    private float currentSpawnCooldown = 0;
    private int battleTime = 0;
    private GamePhase phase = GamePhase.Waves;
    /// <summary>
    /// False during countdowns, true once a wave or battle has started; this decides whether a tick
    /// starts the phase or advances it.
    /// </summary>
    private bool onWave = false;


    // Use this for initialization
    void Start () {
        // Needs a scene object tagged "music" that has an AudioSource; it is switched to the
        // in-game clip.
        musicPlayer = GameObject.FindGameObjectWithTag("music");
        AudioSource aux = musicPlayer.GetComponent<AudioSource> ();
        aux.Stop();
        aux.clip=musicaInGame;
        aux.Play();


        controller1 = player1.GetComponent<JugadorScript>();
        controller2 = player2.GetComponent<JugadorScript>();

        liquidScaleY = fernetLiquid.transform.localScale.y;
        liquidStartY = fernetLiquid.transform.localPosition.y;
        
        fernetController = fernet.GetComponent<FernetController>();

        StartCoroutine(clock());

        fernetController.Refill();
        // The percentage is truncated to two decimals: with maxHP 300 and 200 HP, 10000/300*200 =
        // 6666.6, cast to 6666, giving 66.66%.
        fernetHP.text = "Fernet: " + fernetController.getHP() +  " ("+ (int)((10000f / fernetController.maxHP) * fernetController.getHP()) / 100f + "%)";
    }

    IEnumerator clock () {//Handles GameLoop as a whole;
        // Real-time wait, so ticks are not affected by Time.timeScale; the routine restarts itself
        // at the end, so the loop repeats every second.
        yield return new WaitForSecondsRealtime(1.0f);

        if(phase == GamePhase.Waves){//WaveUpdateLogic

            if(cooldown > 0){
                announcer.text = "¡La oleada " + (wave+1) +" comenzará en " + cooldown + " segundos!";
                cooldown--;
            } else if(!onWave){
                wave++;
                startWave();
            } else {
                tickWave();
            }

        } else if(phase == GamePhase.Battle) {//Battle update Logic

            if(cooldown > 0){
                announcer.text = "¡Batalla comenzando en " + cooldown + "!";
                cooldown--;
            } else if(!onWave){
                startBattle();
                onWave = true;
            } else {
                tickBattle();
            }
        }

        // Power cooldowns tick once per second in both phases, countdowns included.
        controller1.tickCooldown();
        controller2.tickCooldown();
        StartCoroutine(clock());
    }

    public void updateWaveUses(int id, int waveUses){
        getPowersByID(id).text = "Powers: " + waveUses;
    }

    #region behaviour

    private void startBattle(){
        controller1.stuned = false;
        controller2.stuned = false;
        announcer.text = "";

        // Worked cases: scores 20 and 10 give player 1 a multiplier of 2*1.5 = 3 (power cooldown
        // (int)(3*3) = 9 s) and player 2 0.5/1.5 ≈ 0.33 (cooldown 1 s). If exactly one score is 0,
        // the player who scored gets 0.7 (cooldown 2 s) and the other gets 1; equal scores give 1
        // each.
        if(controller1.score == 0 || controller2.score == 0 ){
            if(controller1.score == 0 && controller2.score == 0){
                controller2.cooldownMultiplier = controller1.cooldownMultiplier = 1;
            } else if(controller1.score == 0 && controller2.score != 0){
                controller1.cooldownMultiplier = 1;
                controller2.cooldownMultiplier = 0.7f;
            } else {
                controller2.cooldownMultiplier = 1;
                controller1.cooldownMultiplier = 0.7f;
            }
        } else if(controller1.score > controller2.score){
            controller1.cooldownMultiplier = ((float)controller1.score/controller2.score)*1.5f;
            controller2.cooldownMultiplier = ((float)controller2.score/controller1.score) / 1.5f;
        } else if(controller1.score == controller2.score){
            controller2.cooldownMultiplier = controller1.cooldownMultiplier = 1;
        } else {
            controller1.cooldownMultiplier = ((float)controller1.score/controller2.score) / 1.5f;
            controller2.cooldownMultiplier = ((float)controller2.score/controller1.score) * 1.5f;

        }

        controller1.waveUses = 3;
        controller2.waveUses = 3;
        updateWaveUses(1,3);
        updateWaveUses(2,3);        

        // A NoThrowback handicap survives the start of a battle; any other handicap is cleared
        // together with its label.
        if(controller1.handicap != JugadorScript.Handicap.NoThrowback){
            controller1.handicap = JugadorScript.Handicap.None;
            handicap1.text = "";
        }
        if(controller2.handicap !=  JugadorScript.Handicap.NoThrowback){
            controller2.handicap = JugadorScript.Handicap.None;
            handicap2.text = "";
        }

        score1.text = "";
        score2.text = "";
    }

    private void startWave(){
        enemyCount = 0;
        currentEnemies = 0;

        announcer.text ="";

        // Wave 1 gives 5 enemies (5.5 truncated), a cap of 4 alive and 11 fernet damage; wave 3
        // gives 9 enemies, a cap of 6 and 19 damage.
        waveEnemies = (int) (5 + ((wave*wave)/2f)) ;
        capMonsters = 3 + wave;
        // Works out to 6/wave seconds: wave 1 gives 6, wave 4 gives 1.5, wave 12 gives 0.5.
        spawnCooldown = 3.0f / ((wave*wave)/2f)*wave;
        currentSpawnCooldown = 0;
        fernetDamage = 10 + (wave*wave);
        //max damage ??
        if(fernetDamage > 250)
            fernetDamage = 250;

        score1.text = "Puntuación: " + controller1.score;
        score2.text = "Puntuación: " + controller2.score;
        updateWaveUses(1, controller1.waveUses);
        updateWaveUses(2, controller2.waveUses);

        onWave = true;
    }

    private void tickWave() {
        // The spawn timer only advances while fewer than capMonsters are alive and spawns remain,
        // so it pauses whenever the cap is reached.
        if(capMonsters > currentEnemies && waveEnemies > 0){
            int cicles = 0;
            // With spawnCooldown 6: spawn, then 6 counts down to 0 over six ticks, and the next
            // tick spawns again, so one enemy every 7 seconds.
            if(currentSpawnCooldown == 0){//For the first mob on the little waves
                cicles = 1;
                currentSpawnCooldown = spawnCooldown;
            } else if(currentSpawnCooldown < 1 && currentSpawnCooldown > 0) {//multiple enemies per tick
                cicles = (int)(1/currentSpawnCooldown);
                currentSpawnCooldown = spawnCooldown;
            } else //wait a bit (1 s) per seccond
                currentSpawnCooldown --;
                
            while(cicles > 0 && (capMonsters > currentEnemies && waveEnemies > 0)){  
                spawnEnemy();
                cicles--;
            }
        }
    }

    private void tickBattle(){
        battleTime++;

        // Each full 8 seconds of battle gives both players a power use; addWaveUse caps them at 4.
        if(battleTime % 8 == 0){
            controller1.addWaveUse();
            controller2.addWaveUse();
        }
    }

    private void endWave(){
        // Sets a 10-second countdown before the next wave; clock increments the wave once it
        // reaches 0.
        cooldown = 10;
        onWave = false;
        foreach(EnemyController enemy in activeEnemies)
            enemy.Destroy();
        activeEnemies.Clear();
    }

    #endregion
    /// <summary>
    /// endWave runs first to clear the enemies; its 10-second countdown is then replaced by 5 for
    /// the battle. Players stay stunned until startBattle clears the flag after the countdown.
    /// </summary>
    private void finalizeWavesPhase(){
        endWave();

        controller1.armado = false;
        controller2.armado = false;
        
        cooldown = 5;

        controller1.stuned = true;
        controller2.stuned = true;        

        fernetController.Refill();
        fernetLiquid.transform.localPosition = new Vector3(0,liquidStartY,0);
        animatorF.SetTrigger("fadeOut");
        fernetHP.text = "";

        announcer.text = "";

        controller1.respawn();
        controller2.respawn();
        phase = GamePhase.Battle;
    }

    private void killEnemy(JugadorScript controller){
        controller.score++;

        // Every tenth kill grants a power use, subject to the cap of 4 in addWaveUse.
        if(controller.score % 10 == 0){//Adds another powerUse
            controller.addWaveUse();
        }

        getScoreByID(controller.numero).text = "Puntuación: " + controller.score;
            
        currentEnemies--;

        //if no more spawns left, next wave
        if(waveEnemies < 1 && currentEnemies < 1)
            endWave();
    }

    #region events
    public void PlayerHitEvent(GameObject enemy, int ID){
        JugadorScript controller = getControllerByID(ID); 
        int damage = controller.GetDamage();
        EnemyController ec = enemy.GetComponent<EnemyController>();
        // Damage returns true when the enemy runs out of HP; a kill removes it from activeEnemies,
        // so endWave will not destroy it again.
        if(ec.Damage(damage, ID)){//CheckOutOfHP
            killEnemy(controller);
            activeEnemies.Remove(ec);
        } else if(!ec.ghostMode && !ec.completed){
            ec.throwBack(controller.transform.position, 2.0f);
        }
    }

    public void PlayerLavaFallEvent(int ID){
        // A lava fall ends the battle: the fallen player gets a random handicap, the opponent's
        // handicap is cleared, and the match returns to the wave phase. During waves the player
        // just respawns.
        if(phase == GamePhase.Battle){
            getControllerByID(ID).generateHandicap();
            getHandicapByID(ID).text = "Handicap: " + getControllerByID(ID).handicap.ToString();
            int opossite = ID == 1 ? 2 : 1;
            getControllerByID(opossite).handicap = JugadorScript.Handicap.None;
            getHandicapByID(opossite).text = "";
            reLoop();
        }else
            getControllerByID(ID).respawn();
    }

    public void EnemyLavaFallEvent(GameObject enemy){
        EnemyController ec = enemy.GetComponent<EnemyController>();
        // A lastHitter of 0 means no player hit the enemy, so nobody scores, but it still leaves the wave.
        if(ec.lastHitter != 0)
            killEnemy(getControllerByID(ec.lastHitter));
        else if(--currentEnemies < 1 && waveEnemies < 1)
            endWave();
        activeEnemies.Remove(ec);
    }
    #endregion
    
    #region final
        /// <summary>
        /// Resets the match for a new wave phase; the fernet was already refilled in
        /// finalizeWavesPhase, so its label shows full HP again. Power uses restart at 2, and the
        /// players hold swords again (armado).
        /// </summary>
        private void reLoop(){
        wave = 0;
        
        controller1.respawn();
        controller2.respawn();

        controller1.score = 0;
        controller2.score = 0;

        controller1.waveUses = 2;
        controller2.waveUses = 2;

        updateWaveUses(1,2);
        updateWaveUses(2,2);
        
        controller1.armado = true;
        controller2.armado = true;

        battleTime = 0;

        cooldown = 5;

        animatorF.SetTrigger("fadeIn");
        fernetHP.text = "Fernet: " + fernetController.getHP() +  " ("+ (int)((10000f / fernetController.maxHP) * fernetController.getHP()) / 100f + "%)";
        score1.text = "Puntuación: " + controller1.score;
        score2.text = "Puntuación: " + controller2.score;

        onWave = false;

        phase = GamePhase.Waves;
    }

    #endregion
    #region helpMethods

    public void drinkFernet(){
        // When Damage reports the fernet empty, the wave phase ends and the battle countdown
        // begins.
        if (fernetController.Damage(fernetDamage)){//Out of fernet
            fernetHP.text = "Fernet: 0 (0%)";
            finalizeWavesPhase();
            
        } else {
            float porcentual = (int)((10000f / fernetController.maxHP) * fernetController.getHP()) / 100f;
            // The liquid moves down by the missing share of its height: with a scale of 2 at 25%,
            // it sits 2 - 0.5 = 1.5 below its start.
            fernetLiquid.transform.localPosition = new Vector3(0, liquidStartY - (liquidScaleY - (liquidScaleY/100)*porcentual) ,0);
            fernetHP.text = "Fernet: " + fernetController.getHP() +  " ("+ porcentual + "%)";
        }
    }

    private JugadorScript getControllerByID(int id){
        // Any ID other than 1 selects player 2; the other ID lookups below follow the same rule.
        return id == 1 ? controller1 : controller2;
    }

    private Text getScoreByID(int id){
        return id == 1 ? score1 : score2;
    }

    private Text getPowersByID(int id){
        return id == 1 ? powers1 : powers2;
    }

    private Text getHandicapByID(int id){
        return id == 1 ? handicap1 : handicap2;
    } 

    private void spawnEnemy(){//Here's were enemies are actually spawned

        // The integer overload of Random.Range excludes its upper bound, so every spawn point can
        // be chosen.
        int spawnPoint = Random.Range(0, enemySpawns.Count) ;
        Vector3 position = enemySpawns[spawnPoint].transform.position;
        GameObject enemy = Instantiate(enemyPrefab, position, Quaternion.identity);
        EnemyController monigote = enemy.GetComponent<EnemyController> ();
        monigote.plataforms = plataforms;
        monigote.fernets = fernetPivots;
        monigote.manager = this;

        // The enemy is given the platforms, fernet pivots and manager before chooseFernet and
        // calcTargetPlataform are called.
        monigote.chooseFernet();
        monigote.calcTargetPlataform();

        activeEnemies.Add(monigote);  
        // currentEnemies counts live enemies against the cap, and waveEnemies counts the spawns
        // still left in this wave.
        enemyCount++;
        currentEnemies++;
        waveEnemies --;
    }

    private enum GamePhase{
        Waves,Battle
    } 

    #endregion


}
