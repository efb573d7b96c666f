/*
 * Controls one of two players: it reads that player's keys, moves and jumps through a Rigidbody2D,
 * and plays a punch or triggers a power with limited uses. The GameManager ticks its power
 * cooldown every second, sets its score, cooldown multiplier and handicap, and receives its enemy
 * hits through PlayerHitEvent. While the power is active, trigger contacts push and stun players
 * and push enemies, and damage is multiplied. Otherwise, touching another player counts as a
 * punch. Overlapping stuns are counted, so movement and input stay blocked until the last one
 * ends.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class JugadorScript : MonoBehaviour {

	public float velocidad;
    public float fuerzaOnda;
    public float fuerzaSalto;
    public float fuerzaPuño;

    public AudioClip[] espadas;
    public AudioClip[] golpes;
    public AudioClip ondaSound;

    public GameManager manager;

    public GameObject ondaO;

    private Animator animator;
    private Rigidbody2D rigid;
    private AudioSource audioS;
    private string stringEjes;
    private KeyCode punchKey;
    private KeyCode powerKey;
    private KeyCode jumpKey; 
    private Vector3 startPos;

    public GameObject rayCastFloor;

    /// <summary>
    /// Selects the key bindings in Start (1 = keypad and arrows, anything else = V/B/W) and is the
    /// ID reported to the manager.
    /// </summary>
    public int numero = 2;

    public int daño = 10;
    public int  score = 0;
    public int waveUses = 2;
    public float cooldownMultiplier = 1.0f;
    /// <summary>
    /// Seconds until the power can be used again; lowered once per manager tick by tickCooldown.
    /// </summary>
    private int cooldown = 0;

    //Handicap stuff
    public Handicap handicap = Handicap.None;

    public bool armado = false;
    public bool stuned = false;
    /// <summary>
    /// True while the power is active: set in Onda, cleared by EndWave.
    /// </summary>
    private bool onWave = false;

    /// <summary>
    /// Set when this player's power hits another player, so the same power does not hit players
    /// again until the cooldown runs out.
    /// </summary>
    private bool hitPlayer = false;
    private int stuns = 0;


    //Handicap Launcher
    public void generateHandicap(){
        // Both bounds are integers, so the result is 0 to 4: InvertAxis, Weakness and
        // ExtraCooldown each have a 1 in 5 chance, and NoThrowback has 2 in 5.
        float random = Random.Range(0,5);
        if(random < 1)
            handicap = Handicap.InvertAxis;
        else if(random < 2)
            handicap = Handicap.Weakness;
        else if(random < 3)
            handicap = Handicap.ExtraCooldown;
        else
            handicap = Handicap.NoThrowback;
    }

    // Use this for initialization
    void Start() {
        animator = GetComponent<Animator>();
        rigid = GetComponent<Rigidbody2D>();
        audioS = GetComponent<AudioSource>();
        startPos = transform.position;
        if(numero == 1){
            punchKey = KeyCode.Keypad0;
            stringEjes = "Horizontal";
            
            powerKey = KeyCode.KeypadEnter;
            jumpKey = KeyCode.UpArrow;
            
        } else {

            punchKey = KeyCode.V;
            stringEjes = "Horizontal2";
            
            powerKey = KeyCode.B;
            jumpKey = KeyCode.W;
        }
    }

    IEnumerator jumpPatch(){
        yield return new WaitForSeconds(1);
    }

    public void addWaveUse(){
        // Power uses never go above 4; the manager's label is refreshed only when one is added.
        if(waveUses < 4){
            waveUses++;
            manager.updateWaveUses(numero, waveUses);
        }
    }

    public void tickCooldown(){
        if(cooldown > 0)
            cooldown--;
        // hitPlayer is reset only once the cooldown has reached 0.
        if(hitPlayer && cooldown < 1)
            hitPlayer = false;
    }

    public void respawn(){
        // The body is made kinematic during the teleport and then made dynamic again.
        rigid.isKinematic = true;
        transform.position = startPos;
        rigid.isKinematic = false;
    }

    public int GetDamage(){
        // With daño 10: 60 while the power is active (30 with Weakness); otherwise 10, or 5 with
        // Weakness (integer division, so 11 would also give 5).
        if(onWave)
            return daño * (handicap == Handicap.Weakness ? 3 : 6); //DOUBLED DAMAGE ON WAVE

        return  daño / (handicap == Handicap.Weakness ? 2 : 1); //WEAK MODE DOES HALF DAMAGE
    }

    public void Atacar(){
        if (armado) {
            animator.SetTrigger("blandirEspada");
            audioS.PlayOneShot (espadas [Random.Range (0, espadas.Length)]);

        } else {
            animator.SetTrigger("pegar");
            audioS.PlayOneShot (golpes [Random.Range (0, golpes.Length)]);
        }
    }

    private void Onda(){
        ondaO.SetActive (true);
        animator.SetTrigger ("onda");
        onWave = true;
        // With the default multiplier of 1 the cooldown is 3 s, and 0.7 truncates to 2;
        // ExtraCooldown fixes it at 5 s whatever the multiplier.
        cooldown = (int)((handicap != Handicap.ExtraCooldown) ? 3 * cooldownMultiplier : 5); //Extra wait for him
        audioS.PlayOneShot (ondaSound);
        waveUses--;
        manager.updateWaveUses(numero, waveUses);
    }

    public void EndWave(){
        onWave = false;
    }

    void FixedUpdate(){
        if (!stuned) {           
            MoverseYGirar();
        }
    }

    void Update(){
        CheckJump();
        CheckForAtackKey();
        CheckWalk();
    }

    void CheckWalk() {
        if (rigid.velocity.x != 0) {
            animator.SetBool ("moviendose", true);
        } else {
            animator.SetBool ("moviendose", false);
        }
    }
    

    void MoverseYGirar(){
        Vector2 MovimientoVector = new Vector2 ();
        // InvertAxis flips the sign of the input; facing follows the body's current velocity, not
        // the input.
        MovimientoVector.x = Input.GetAxis (stringEjes) * (handicap != Handicap.InvertAxis ? 1 : -1);

        if(rigid.velocity.x > 0)
            transform.localScale = new Vector3 (1, 1, 1);
        else if(rigid.velocity.x < 0)
            transform.localScale = new Vector3 (-1, 1, 1);
        
        
        rigid.AddForce (MovimientoVector*velocidad);
    }

    public void GetStuned(float time){
        StartCoroutine(Stunt(time));
    }

    void OnTriggerEnter2D(Collider2D other){
        // Power hits on players ignore players already hit until the cooldown runs out; players and
        // enemies get the power's push only while it is active.
        if (((other.CompareTag("Player") && !hitPlayer) || other.CompareTag("bicho")) && onWave) {
            if(handicap != Handicap.NoThrowback)
                other.attachedRigidbody.AddForce ((other.transform.position-transform.position)*fuerzaOnda, ForceMode2D.Impulse);
            
            if(other.CompareTag("Player")){
                other.GetComponent<JugadorScript>().GetStuned(2);
                hitPlayer = true;
            }

        } else if(other.CompareTag("Player")) {
            // A punch push scales with the distance between the players; the pushed player is
            // stunned for 0.7 s only if the puncher is not stunned.
            other.attachedRigidbody.AddForce ((other.transform.position-transform.position)*fuerzaPuño, ForceMode2D.Impulse);

            if(!stuned)
                other.GetComponent<JugadorScript>().GetStuned(0.7f);
        }

        // Every enemy contact is reported to the manager, in either branch, and the manager
        // applies GetDamage.
        if(other.CompareTag("bicho"))
            manager.PlayerHitEvent(other.gameObject, numero);
    }
    
    IEnumerator Stunt(float time){        
        stuns++;
        stuned = true;
        // Uses real time so the stun does not depend on Time.timeScale. Overlapping stuns are
        // counted, so stuned clears when the last one ends.
        yield return new WaitForSecondsRealtime (time);
        if(--stuns == 0)
            stuned = false;
    }

    void CheckForAtackKey(){
        if (!stuned && Input.GetKeyDown (punchKey)) {
            Atacar();
        } else if (!stuned && !onWave && cooldown < 1 && waveUses > 0 && Input.GetKeyDown (powerKey)) {
            Onda();
        }
    }

    void CheckJump(){
        if (!stuned) {
            // A zero direction checks only for a collider at the rayCastFloor point, so jumping
            // works only while standing on something.
            RaycastHit2D hit = Physics2D.Raycast (rayCastFloor.transform.position, Vector2.zero, 1);
            if (hit.transform == null)
                return;
            if (Input.GetKeyDown (jumpKey)) {

                rigid.AddForce (new Vector2 (0, fuerzaSalto), ForceMode2D.Impulse);

            }
        }
    }

    public enum Handicap{
        /// <summary>
        /// None is the default set on each player and is what the manager restores when it clears a
        /// handicap.
        /// </summary>
        InvertAxis, Weakness, ExtraCooldown, NoThrowback, None
    }

}
