/*
 * Drives an enemy toward a fernet object picked at random, then latches onto it and drinks from
 * it. Each frame, Update picks one movement mode: a first move that lasts until the enemy drops,
 * direct horizontal pursuit when the fernet is within jump reach, or hopping via a target platform
 * and intermediate child platforms. A timed force mode pushes the enemy across x = 0, and a
 * gravity-free ghost mode flies straight at the fernet. Coroutines add periodic jumps and the
 * force-mode timer. Touching a Fernet-tagged object parents the enemy to its fernet and starts the
 * drink loop, which ends by destroying it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyController : MonoBehaviour
{
    public float jumpHeight;
    public float velocity;
    public float topVelocity;

    /// <summary>
    /// Scales the ghost pull in moveTo; 1.5 times this value caps each axis.
    /// </summary>
    public float ghostVelocity;
    public float health;

    public List<GameObject> plataforms;
    public List<GameObject> fernets;

    private SpriteRenderer spRenderer;
    public GameManager manager;

    private Rigidbody2D rb;
    private Vector3 lastPos;

    /// <summary>
    /// Seconds ghostBusters waits before switching on forceMode.
    /// </summary>
    public int life = 6;
    /// <summary>
    /// Seconds ghostBusters2 waits before calling GhostMode.
    /// </summary>
    public int life2 = 2;
    /// <summary>
    /// Set by each Damage call made while health is still above zero.
    /// </summary>
    public int lastHitter = 0;
    private Animator animator;

    public bool ghostMode = false;
    public bool completed = false;

    /// <summary>
    /// targetPlataform passes IsSuitablePlataform against the fernet; childPlataform is an
    /// intermediate step used when the target is beyond jump reach. toCenter clears each one once
    /// the enemy stands over it.
    /// </summary>
    private GameObject targetPlataform = null;
    private GameObject childPlataform = null;
    private GameObject fernet = null;

    private bool canJump = true;
    /// <summary>
    /// possible goes false when no route is found, after which Update calls GhostMode every frame;
    /// clean goes false with it in calcTargetPlataform, so that search is not repeated.
    /// </summary>
    private bool possible = true;
    private bool clean = true;
    /// <summary>
    /// firstMove holds until the enemy drops more than one unit between two frames; the stall
    /// counter only runs after that.
    /// </summary>
    private bool firstMove = true;
    private bool forceMode = false;

    /// <summary>
    /// frames counts consecutive frames with no movement; directionFrames counts consecutive frames
    /// moving in direction dir (-1 down, 1 up, 0 still).
    /// </summary>
    private int frames = 0;
    private int directionFrames = 0;
    private int dir = 0;
    /// <summary>
    /// Returns true only on the hit that takes health from above zero to zero or below, which also
    /// fires muerto; later hits change nothing and return false.
    /// </summary>
    public bool Damage(int damage, int hitter)
    {
        if (health <= 0) return false;
        health -= damage;
        lastHitter = hitter;
        if (health <= 0)
        {
            animator.SetTrigger("muerto");

            return true;
        }
        return false;
    }
    /// <summary>
    /// Calls manager.drinkFernet every half second and reschedules itself while health is above
    /// zero; once health is gone, the enemy is hidden, deactivated and destroyed.
    /// </summary>
    private IEnumerator drink()
    {
        yield return new WaitForSeconds(0.5f);
        manager.drinkFernet();
        if (health > 0)
            StartCoroutine(drink());
        else
        {
            spRenderer.enabled = false;
            gameObject.SetActive(false);
            Destroy(gameObject);

        }




    }



    public void throwBack(Vector3 origin, float intensity)
    {


        // Equals (origin - position) * intensity, so a positive intensity pulls toward origin and
        // a negative one pushes away; z is dropped in the Vector2 conversion.
        rb.AddForce((transform.position - origin) * -intensity);
    }

    void Start()
    {
        spRenderer = GetComponentInChildren<SpriteRenderer>();
        animator = GetComponent<Animator>();

        // The list needs at least one entry, because later code reads fernet.transform directly.
        if (fernets != null) fernet = fernets[Random.Range(0, fernets.Count)];
        rb = GetComponent<Rigidbody2D>();
        lastPos = transform.position;
        if (targetPlataform != null) calcTargetPlataform();
        // ghostBusters arms force mode after life seconds; restoreJump starts the periodic jumps.
        StartCoroutine(ghostBusters());
        StartCoroutine(restoreJump());
    }
    public void chooseFernet()
    {
        fernet = fernets[Random.Range(0, fernets.Count)];
    }
    IEnumerator ghostBusters()
    {
        yield return new WaitForSeconds(life);
        forceMode = true;
    }
    IEnumerator ghostBusters2()
    {
        yield return new WaitForSeconds(life2);
        GhostMode();
    }


    /// <summary>
    /// The one-argument Destroy calls in this class still resolve to the engine's Object.Destroy.
    /// </summary>
    public void Destroy()
    {
        Destroy(gameObject);
    }
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Y))
            Debug.Log(canJump);
        if (!possible) GhostMode();
        if (completed)
        {
        }
        else
        {
            // Vertical motion is compared with last frame's position; after more than 5
            // consecutive frames moving the same way, falling sets the animation. Example: rising
            // for 6 frames sets saltando 0.
            if (lastPos.y > transform.position.y)
            {

                if (dir != -1)
                {
                    directionFrames = 0;
                    dir = -1;
                }
                directionFrames++;
                if (directionFrames > 5) falling(dir);
            }
            else
            if (lastPos.y < transform.position.y)
            {
                if (dir != 1)
                {
                    directionFrames = 0;
                    dir = 1;
                }
                directionFrames++;
                if (directionFrames > 5) falling(dir);
            }
            else if (dir != 0)
            {
                // No vertical change resets dir and its counter but leaves the animation flags as
                // they are.
                directionFrames = 0;
                dir = 0;
            }

            if (!firstMove)
            {

                // More than 10 consecutive frames at an identical position count as stuck and
                // switch to ghost mode.
                if (lastPos == transform.position)
                    frames++;
                else
                    frames = 0;
                if (frames > 10)
                    GhostMode();

            }
            // previousPos keeps last frame's position for the first-move drop test.
            Vector3 previousPos = lastPos;
            lastPos = transform.position;

            // Ghost mode outranks force mode, which outranks the platform logic.
            if (ghostMode && !completed)
            {
                moveTo(new Vector2(fernet.transform.position.x, fernet.transform.position.y));
            }
            else if (forceMode && !completed)
            {
                // Aims at x = -10 when right of x = 0, otherwise at x = 10; moveHorizontallyTo
                // ignores the point's y.
                moveHorizontallyTo(new Vector2(transform.position.x > 0 ? -10 : 10, 0), ForceMode2D.Force, 1.5f);
            }
            else
            {

                if (firstMove)
                {
                    // When a zero-direction raycast from the enemy's position reports a collider,
                    // the enemy is pushed toward its mirrored x.
                    if (Physics2D.Raycast(transform.position, Vector2.zero, 1).transform != null) moveHorizontallyTo(new Vector2(-transform.position.x, -Mathf.Abs(transform.position.y)), ForceMode2D.Force, 1.5f);
                    if (transform.position.y < previousPos.y - 1)
                    {
                        childPlataform = null;
                        firstMove = false;
                    }




                }
                else if (fernet.transform.position.y < transform.position.y + jumpHeight && targetPlataform == null)
                {
                    // With no target and the fernet below the enemy's y plus jumpHeight, the enemy
                    // chases the fernet horizontally.
                    moveHorizontallyTo(new Vector2(fernet.transform.position.x, fernet.transform.position.y), ForceMode2D.Force, 1.5f);
                }

                else
                {
                    // After calcTargetPlataform finds nothing, the enemy waits to turn ghost on the
                    // next frame.
                    if (clean && targetPlataform == null) calcTargetPlataform();
                    // With no target, the rest of the movement is skipped; if clean is false, this
                    // repeats every frame.
                    if (targetPlataform == null) return;


                    // Being above the target means it has been reached or overshot, so toCenter
                    // centres on it and then clears it.
                    if (transform.position.y > targetPlataform.transform.position.y)
                    {
                        toCenter();
                    }
                    else
                    {
                        // The target is within jump reach and no step is pending, so the enemy
                        // pushes toward it and relies on restoreJump to climb.
                        if (childPlataform == null && targetPlataform.transform.position.y <= transform.position.y + jumpHeight)
                        {
                            ToPlataform(targetPlataform);
                        }
                        else if (targetPlataform.transform.position.y < transform.position.y)
                        {
                            moveHorizontallyTo(new Vector2(fernet.transform.position.x, fernet.transform.position.y), ForceMode2D.Force, 1.5f);
                        }
                        else if (targetPlataform.transform.position.y > transform.position.y + jumpHeight)
                        {
                            // The target is beyond jump height, so a step chain is built down from
                            // it, with at most 10 random picks per frame, until a step lies within
                            // jump reach of the enemy.
                            int q = 0;
                            while ((childPlataform == null || childPlataform.transform.position.y > transform.position.y + jumpHeight) && q < 10)
                            {
                                GameObject aux = childPlataform != null ? childPlataform : targetPlataform;


                                List<GameObject> bufer = new List<GameObject>();

                                foreach (GameObject obj in plataforms)
                                {
                                    if (IsSuitablePlataform(obj, aux))
                                    {
                                        bufer.Add(obj);
                                    }


                                }
                                if (bufer.Count == 0)

                                {
                                    // With no step yet there is no route, so possible goes false;
                                    // with a step, that step is dropped and the next frame
                                    // searches again from the target.
                                    if (childPlataform == null)
                                        possible = false; else { childPlataform = null; return; }
                                }
                                else
                                    childPlataform = bufer[Random.Range(0, bufer.Count)];
                                q++;
                            }
                            // The chosen step is climbed like the target: centre on it when above
                            // it, otherwise push toward it.
                            if (childPlataform != null)
                            {
                                if (transform.position.y > childPlataform.transform.position.y)
                                {
                                    toCenter();
                                }
                                else
                                    ToPlataform(childPlataform);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Zero gravity and a trigger collider let the enemy pass through platforms; contact with the
    /// fernet then arrives through OnTriggerEnter2D.
    /// </summary>
    private void GhostMode()
    {
        ghostMode = true;
        animator.SetBool("ghost", true);
        rb.gravityScale = 0;
        GetComponent<Collider2D>().isTrigger = true;

    }

    /// <summary>
    /// Shows the latched pose, flipped vertically when right of x = 0, and clears the movement
    /// flags.
    /// </summary>
    void Stick()

    {
        animator.SetTrigger("chupando");
        spRenderer.flipY = transform.position.x > 0;
        animator.SetBool("seMueve", false);
        animator.SetBool("saltando 0", false);
        animator.SetBool("cayendo", false);

    }
    /// <summary>
    /// Clears the step, or else the target, once the returned pull drops below 1. Because of the
    /// dead zone in moveHorizontallyTo, that happens only when the force was zeroed. Example with
    /// velocity 3 and speed 1: any gap under 5 units clears it.
    /// </summary>
    void toCenter()
    {
        GameObject target = childPlataform != null ? childPlataform : targetPlataform;
        if (target != null)





            if (moveHorizontallyTo(new Vector2(target.transform.position.x, target.transform.position.y), ForceMode2D.Force, 1) < 1)

                if (childPlataform == null)
                    targetPlataform = null; else childPlataform = null;
    }

    /// <summary>
    /// A platform qualifies when it is no lower than compared minus jumpHeight and its x gap fits
    /// the allowance: 2.5 per unit of height when it is higher, otherwise jumpHeight - 1 plus the
    /// drop. Example with jumpHeight 3 and compared at (0,0): (4,2) allows 5 and passes; (6,-1)
    /// allows 3 and fails.
    /// </summary>
    private bool IsSuitablePlataform(GameObject plataform, GameObject compared)
    {
        if (plataform.transform.position.y >= compared.transform.position.y - jumpHeight)
        {
            float horizontaljump = 0;
            if (plataform.transform.position.y > compared.transform.position.y)
                horizontaljump = (plataform.transform.position.y - compared.transform.position.y) * 2.5f;
            else horizontaljump = (jumpHeight - 1) + (compared.transform.position.y - plataform.transform.position.y);
            if (Mathf.Max(compared.transform.position.x, plataform.transform.position.x) - Mathf.Min(compared.transform.position.x, plataform.transform.position.x) <= horizontaljump)
                return true;
        }

        return false;

    }


    /// <summary>
    /// When no platform qualifies against the fernet, possible and clean both go false, which sends
    /// the enemy into ghost mode and stops further searches.
    /// </summary>
    public void calcTargetPlataform()
    {
        targetPlataform = null;
        List<GameObject> bufer = new List<GameObject>();

        foreach (GameObject obj in plataforms)
        {
            if (IsSuitablePlataform(obj, fernet))
                bufer.Add(obj);


        }
        if (bufer.Count == 0)
            possible = false;
        else
            targetPlataform = bufer[Random.Range(0, bufer.Count)];
        if (targetPlataform == null) clean = false;
    }


    private void ToPlataform(GameObject plataform)
    {
        // The upper bound is exclusive, so this yields 1 to 3 and one push in three goes to the fernet.
        if (Random.Range(1, 4) > 2)
            moveHorizontallyTo(new Vector2(fernet.transform.position.x, fernet.transform.position.y), ForceMode2D.Force, 2);
        else
            moveHorizontallyTo(new Vector2(plataform.transform.position.x, plataform.transform.position.y), ForceMode2D.Force, 0.5f);
    }
    private void jump()
    {
        // Upward impulse of jumpHeight * 10, skipped in ghost mode or once latched.
        if (!ghostMode && !completed) rb.AddForce(new Vector2(0, jumpHeight * 10), ForceMode2D.Impulse);

    }
    private IEnumerator restoreJump()
    {

        // The delay is drawn anew each time; rescheduling stops after ghost mode or completion.
        yield return new WaitForSeconds(Random.Range(1.2f, 1.8f));
        jump();
        if (!ghostMode && !completed)
            StartCoroutine(restoreJump());
    }

    private void falling(int direction)
    {

        // A direction of 1 shows the rising animation; any other value shows falling.
        if (direction > 0) { animator.SetBool("saltando 0", true); animator.SetBool("cayendo", false); }
        else
        {
            animator.SetBool("saltando 0", false);
            animator.SetBool("cayendo", true);

        }

    }
    private void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.gameObject.CompareTag("Fernet"))
        {
            
            // Parents to the fernet chosen at Start or in chooseFernet, then freezes the body as
            // kinematic without gravity, marks it completed and starts drink.
            transform.parent = fernet.transform;
            rb.velocity = Vector2.zero;
            rb.gravityScale = 0;
            rb.isKinematic = true;
            completed = true;
            Stick();
            StartCoroutine(drink());


        }
    }
    private void OnTriggerEnter2D(Collider2D coll)
    {
        if (coll.gameObject.CompareTag("Fernet"))
        {
            // Same latch for ghost mode, whose trigger collider reports contact here.
            transform.parent = fernet.transform;
            rb.velocity = Vector2.zero;
            rb.gravityScale = 0;
            rb.isKinematic = true;
            completed = true;
            Stick();
            StartCoroutine(drink());

        }
    }
    private void OnCollisionExit2D(Collision2D coll)
    {
        canJump = false;
    }
    private float moveHorizontallyTo(Vector2 point, ForceMode2D forceMode, float speed)
    {

        // The x gap is multiplied by velocity / 3 * speed, zeroed below 5 and clamped to
        // topVelocity * 10 * speed. Example with velocity 3, speed 1.5 and topVelocity 2: a gap of
        // 8 gives 12, under the cap of 30.
        Vector2 direction = (point - new Vector2(transform.position.x, transform.position.y)) * velocity / 3 * speed;
        direction.y = 0;
        if (Mathf.Abs(direction.x) < 5)
            direction.x = 0;
        else
        if (Mathf.Abs(direction.x) > topVelocity * 10 * speed)
            direction.x = topVelocity * 10 * speed * (direction.x > 0 ? 1 : -1);
        float magnitude = direction.magnitude;
        // The returned size is taken before subtracting the current x velocity, so the applied
        // force also brakes the body.
        direction.x = direction.x - rb.velocity.x;
        rb.AddForce(direction, forceMode);
        animator.SetBool("seMueve", true);
        // Facing follows the actual x velocity, not the requested direction.
        if (rb.velocity.x > 0)
            spRenderer.flipX = true;
        else
            spRenderer.flipX = false;
        return magnitude;
    }
    private void moveTo(Vector2 point)
    {
        // Both axes are steered: an axis under 0.5 is dropped when the other exceeds it, then the
        // larger axis is capped at 1.5 * ghostVelocity and the other is scaled by the same ratio.
        // Example with ghostVelocity 2: (6,2) becomes (3,1).
        Vector2 direction = (point - new Vector2(transform.position.x, transform.position.y)) * ghostVelocity;


        float absX = Mathf.Abs(direction.x);
        float absY = Mathf.Abs(direction.y);
        float maxSpeed = ghostVelocity * 1.5f;

        if (absX < 0.5 && absY > 0.5) direction.x = 0;
        else
        if (absX > 0.5 && absY < 0.5) direction.y = 0;





        if (absX > maxSpeed || absY > maxSpeed)
            if (absX > absY)
            {
                direction.y = maxSpeed / direction.x * direction.y * (direction.x > 0 ? 1 : -1);
                direction.x = direction.x > 0 ? maxSpeed : -maxSpeed;
            }
            else
            if (absY > absX)
            {
                direction.x = maxSpeed / direction.y * direction.x * (direction.y > 0 ? 1 : -1);
                direction.y = direction.y > 0 ? maxSpeed : -maxSpeed;
            }
            else
            {
                direction.x = direction.x > 0 ? maxSpeed : -maxSpeed;
                direction.y = direction.y > 0 ? maxSpeed : -maxSpeed;

            }


        // Subtracting the current velocity makes the force settle the body toward that steering
        // value.
        direction = direction - rb.velocity;
        rb.AddForce(direction);

    }
    bool isLess(Vector2 comparator, Vector2 Comparated)
    {
        // Compares squared lengths, which avoids a square root.
        return (comparator.sqrMagnitude < Comparated.sqrMagnitude);
    }
}
