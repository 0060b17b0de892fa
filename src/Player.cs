/*
 * Runs a player that moves forward steadily and turns while Space is held or the screen is
 * touched, across a run of levels. Init places the player and the exit, reuses or duplicates
 * pooled obstacles, sets a target score and starts the StartLevel coroutine, which holds
 * `animating` true while intro animations play. FixedUpdate adds distance travelled to the score,
 * enables the exit once the target is reached and circle-casts ahead of the player. Touching the
 * enabled exit runs FinishLevel, which raises Level and calls Init again with `inside` flipped.
 * Any other hit starts Die, which ends the game once every particle has expired.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Fla.SymbolInstance))]
public class Player : MonoBehaviour
{

    Fla.SymbolInstance symbolInstance;

    public float turn = 180f;
    public float speed = 180f;

    /// <summary>
    /// True while StartLevel or FinishLevel runs; FixedUpdate skips steering, movement and scoring
    /// while it is set.
    /// </summary>
    public bool animating;

    Network.Level[] levels;

    int _level = 0;
    /// <summary>
    /// Zero-based level index. The setter also rewinds levelSymbol and swaps its "LEVEL 01" text
    /// for a one-based number, so _level 2 shows "LEVEL 3".
    /// </summary>
    int Level
    {
        get { return _level;  }
        set
        {
            _level = value;
            levelSymbol.FirstFrame = 59.1f;
            levelSymbol.SetText("LEVEL 01", string.Format("LEVEL {0}", _level+1));
        }
    }

    Network.Config config;

    /// <summary>
    /// Captured in Awake and reused as the start point on level 0 when the level begins outside.
    /// </summary>
    Vector3 initPosition = Vector3.zero;

    void Awake()
    {
        symbolInstance = GetComponent<Fla.SymbolInstance>();
        initPosition = transform.position;
    }

    /// <summary>
    /// Local forward is +Y; each step rotates it by the current rotation.
    /// </summary>
    Vector3 direction = Vector3.up;

    List<GameObject> obstacles = new List<GameObject>();

    /// <summary>
    /// score is the total distance travelled over the whole run. startScore and targetScore bound
    /// the current level and drive the exit's progress frame.
    /// </summary>
    float targetScore;
    float startScore;
    float score;

    void OnDestroy()
    {
        foreach (var o in obstacles)
        {
            Destroy(o);
        }

        obstacles.Clear();
    }

    public int Score
    {
        get
        {
            return Mathf.RoundToInt(score);
        }
    }

    public int TargetScore
    {
        get
        {
            return Mathf.RoundToInt(targetScore);
        }
    }

    float particleTimer = 0f;

    public float particleTime = 0.3f;

    public Exit exit;

    /// <summary>
    /// Ramps from 0 to 1 over 1.5 seconds and scales both turning and moving. Init and Revive reset
    /// it to 0, so the player starts each level slowly.
    /// </summary>
    float acceleration = 0f;

    /// <summary>
    /// Wraps a duplicated particle symbol. It counts as alive while its GameObject is active, which
    /// lets SpawnParticle reuse expired ones.
    /// </summary>
    class Particle
    {
        public Particle(Fla.SymbolInstance particle)
        {
            this.particle = particle;
        }

        const float lifeMin = 0.5f;
        const float lifeMax = 0.9f;

        const float velocityMin = 0.2f;
        const float velocityMax = 0.8f;

        const float emitAngleMin = 10f;
        const float emitAngleMax = 30f;

        Fla.SymbolInstance particle;

        public bool Alive
        {
            get
            {
                return particle.gameObject.activeInHierarchy;
            }
        }

        float lifeTime;
        Vector3 velocity;

        /// <summary>
        /// Tilts the emit direction by a random ±10–30 degrees and places the particle half a unit
        /// behind the player. It then drifts backwards at 0.2–0.8 units/s. Scale is 1.5 × remaining
        /// life, so a life of 0.6 starts at scale 0.9 and shrinks to zero.
        /// </summary>
        public void Spawn(Vector3 position, Quaternion rotation)
        {
            var angle = Random.Range(emitAngleMin, emitAngleMax);
            if (Random.Range(0, 100) < 50)
                angle *= -1;
            rotation = Quaternion.Euler(0f, 0f, angle) * rotation;

            lifeTime = Random.Range(lifeMin, lifeMax);
            particle.transform.position = position + rotation * Vector3.down * 0.5f;
            particle.transform.localScale = Vector3.one * lifeTime * 1.5f;
            velocity = rotation * Vector3.down * Random.Range(velocityMin, velocityMax);
            particle.gameObject.SetActive(true);
        }

        /// <summary>
        /// Same as Spawn but starts at the given position without the backward offset; Die uses it
        /// for the burst around the player.
        /// </summary>
        public void SpawnDie(Vector3 position, Quaternion rotation)
        {
            var angle = Random.Range(emitAngleMin, emitAngleMax);
            if (Random.Range(0, 100) < 50)
                angle *= -1;
            rotation = Quaternion.Euler(0f, 0f, angle) * rotation;

            lifeTime = Random.Range(lifeMin, lifeMax);
            particle.transform.position = position;
            particle.transform.localScale = Vector3.one * lifeTime * 1.5f;
            velocity = rotation * Vector3.down * Random.Range(velocityMin, velocityMax);
            particle.gameObject.SetActive(true);
        }

        /// <summary>
        /// Deactivating the particle when its life runs out marks it not Alive, both for reuse and
        /// for the wait in Die.
        /// </summary>
        public void Update()
        {
            lifeTime -= Time.deltaTime;
            if (lifeTime < 0f)
            {
                particle.gameObject.SetActive(false);
            }
            else
            {
                particle.transform.position += velocity * Time.deltaTime;
                particle.transform.localScale = Vector3.one * lifeTime * 1.5f;
            }
        }
    }

    List<Particle> particles = new List<Particle>();

    public TrailRendererWith2DCollider trail;

    public Fla.SymbolInstance particle;

    public Fla.SymbolInstance obstacle;

    public Fla.SymbolInstance levelSymbol;

    public Fla.SymbolInstance tutorialLine;
    public Fla.SymbolInstance tutorialText;

    /// <summary>
    /// The templates stay hidden and parked at x = -1000; pooled copies are duplicated from them.
    /// The collider is fetched here because Radius needs it.
    /// </summary>
    void Start()
    {
        particle.gameObject.SetActive(false);
        obstacle.gameObject.SetActive(false);
        obstacle.transform.position = new Vector3(-1000f, 0f, 0f);
        obstacle.disableTransformAnim = true;
        particle.transform.position = new Vector3(-1000f, 0f, 0f);
        particle.disableTransformAnim = true;

        circleCollider2D = GetComponent<CircleCollider2D>();
    }

    void Update()
    {

    }

    /// <summary>
    /// Picks a random angle a and puts the target at `radius` along that angle from the origin,
    /// scaled per axis by bg's local scale. The target is turned a + 90 degrees. For a = 0, radius
    /// 0.4 and a bg scale of (20, 20, 1), the target lands at (0, 8, 0) with a 90 degree rotation.
    /// </summary>
    void PlaceOnArc(GameObject bg, Transform target, float radius)
    {
        var a = Random.Range(0f, 360f);
        target.position = Vector3.Scale(Quaternion.Euler(Vector3.forward * a) * Vector3.up * radius, bg.transform.localScale);
        target.rotation = Quaternion.Euler(Vector3.forward * (a + 90f));
    }

    void PlaceOnArc(GameObject bg, Transform target)
    {
        PlaceOnArc(bg, target, 0.4f);
    }

    bool inside;

    CircleCollider2D circleCollider2D;

    GameObject bg;

    /// <summary>
    /// Reruns Init at the current Level and side with the player moved back to its start. Init sets
    /// startScore to the current score, so the level's goal restarts from the score already earned.
    /// </summary>
    public void Revive()
    {
        died = false;
        symbolInstance.enabled = true;
        symbolInstance.renderer.enabled = true;
        acceleration = 0f;
        Init(inside, bg, true);
    }

    /// <summary>
    /// Full restart: loads speeds and level table from config and zeroes Level, score and
    /// acceleration before laying out level 0.
    /// </summary>
    public void Init(bool inside, GameObject bg, Network.Config config)
    {
        turn = config.turnSpeed;
        speed = config.moveSpeed;
        levels = config.levels;

        died = false;
        symbolInstance.enabled = true;
        symbolInstance.renderer.enabled = true;
        Level = 0;
        score = 0f;
        startScore = 0;
        acceleration = 0f;

        this.config = config;

        Init(inside, bg, true);
    }

    /// <summary>
    /// FinishLevel uses this for the next level: the player is not moved and continues from where
    /// it left the previous level.
    /// </summary>
    public void Init(bool inside, GameObject bg)
    {
        Init(inside, bg, false);
    }

    float delay = 0.1f;

    /// <summary>
    /// Starts each "start" animation 0.1 s after the previous one. It then waits for the last
    /// started symbol to finish before re-enabling the trail and clearing `animating`. On level 0
    /// the player and tutorial animate first.
    /// </summary>
    IEnumerator StartLevel()
    {
        animating = true;

        trail.enabled = false;

        exit.symbolInstance.SetSymbolFrame("sym_portal.xml", 0f);

        if (Level == 0)
        {
            symbolInstance.PlayAnimation("start");
            yield return new WaitForSeconds(delay);

            tutorialText.PlayAnimation("start");
            yield return new WaitForSeconds(delay);

            tutorialLine.PlayAnimation("start");
            yield return new WaitForSeconds(delay);
        }

        // Defaults to the exit so the final wait still works when no obstacle is active.
        Fla.SymbolInstance lastSymbol = exit.symbolInstance;

        exit.symbolInstance.PlayAnimation("start");
        yield return new WaitForSeconds(delay);

        foreach (var o in obstacles)
        {
            if (o.activeInHierarchy)
            {
                o.GetComponent<Fla.SymbolInstance>().PlayAnimation("start");
                lastSymbol = o.GetComponent<Fla.SymbolInstance>();
                yield return new WaitForSeconds(delay);
            }
        }

        while (!lastSymbol.animFinished)
        {
            yield return null;
        }

        trail.enabled = true;
        animating = false;
    }

    /// <summary>
    /// Plays the "out" animations, then fades the trail material's alpha by 1 per second (about one
    /// second from full). It restores alpha to 1 and sets up the next level on the opposite side.
    /// </summary>
    IEnumerator FinishLevel()
    {
        animating = true;

        if (tutorialLine.gameObject.activeInHierarchy)
        {
            tutorialLine.PlayAnimation("out");
            yield return new WaitForSeconds(delay);
        }

        exit.symbolInstance.PlayAnimation("out");
        yield return new WaitForSeconds(delay);

        foreach (var o in obstacles)
        {
            if (o.activeInHierarchy)
            {
                o.GetComponent<Fla.SymbolInstance>().PlayAnimation("out");
                yield return new WaitForSeconds(delay);
            }
        }

        var color = trail.trailMaterial.color;
        trail.enabled = false;
        while (color.a > 0f)
        {
            color.a -= Time.deltaTime;
            if (color.a < 0f)
                color.a = 0f;
            trail.trailMaterial.color = color;

            yield return null;
        }

        color.a = 1f;
        trail.trailMaterial.color = color;
        trail.enabled = true;

        animating = false;

        // Raised before Init so Init reads the next level's table entry and tutorial state.
        Level += 1;

        Init(!inside, bg);
    }

    public void Init(bool inside, GameObject bg, bool replacePlayer)
    {
        if (Level == 0)
        {
            symbolInstance.FirstFrame = 0f;
            symbolInstance.Update();
        }

        symbolInstance.disableTransformAnim = true;
        exit.GetComponent<Fla.SymbolInstance>().disableTransformAnim = true;

        this.inside = inside;
        this.bg = bg;

        // Inside: the player starts at the origin and the exit sits on the arc at radius 0.4.
        // Outside: the player is on the arc and the exit is at the origin. On level 0 outside, the
        // player is overridden to initPosition with zero rotation.
        if (inside)
        {
            if (replacePlayer)
                transform.position = Vector3.zero;
            PlaceOnArc(bg, exit.transform);
        }
        else
        {
            if (replacePlayer)
                PlaceOnArc(bg, transform);

            if (Level == 0)
            {
                transform.position = initPosition;
                transform.rotation = Quaternion.Euler(0f, 0f, 0f);
            }
            exit.transform.position = Vector3.zero;
        }

        if (Level == 0)
        {
            tutorialLine.gameObject.SetActive(true);
            tutorialText.gameObject.SetActive(true);
            tutorialText.FirstFrame = 0f;
            tutorialLine.FirstFrame = 0f;
        }
        else
        {
            tutorialLine.gameObject.SetActive(false);
            tutorialText.gameObject.SetActive(false);
        }

        exit.transform.rotation = Quaternion.Euler(0, 0, 180);

        trail.ResetGame();

        exit.Disable();
        exit.symbolInstance.FirstFrame = 0f;
        exit.symbolInstance.Update();

        SoundPlayer.soundPlayer.PlaySound("level_start");

        // Parks every pooled obstacle before placement so stale ones are ignored by the distance
        // checks and the cast.
        foreach (var o in obstacles)
        {
            o.transform.position = new Vector3(-1000f, 0f, 0f);
            o.gameObject.SetActive(false);
        }

        var obstacleCount = 0;
        var additionalScore = 0;

        // spawn obstacles
        {
            // Past the configured table, counts grow linearly from the last two entries, so at
            // least two are needed. With last obstacle counts 8 and 10 and five levels, Level 5
            // gets 10 + 2 × 1 = 12 and Level 6 gets 14.
            if (Level < levels.Length)
            {
                obstacleCount = levels[Level].obstacle;
                additionalScore = levels[Level].score;
            }
            else
            {
                obstacleCount = levels[levels.Length - 1].obstacle + (levels[levels.Length - 1].obstacle - levels[levels.Length - 2].obstacle) * (Level - levels.Length + 1);
                additionalScore = levels[levels.Length - 1].score + (levels[levels.Length - 1].score - levels[levels.Length - 2].score) * (Level - levels.Length + 1);
            }

            for (var i = 0; i < obstacleCount; i++)
            {
                // Reuses the first inactive pooled obstacle and duplicates the template only when
                // none is free.
                GameObject o = null;
                foreach (var b in obstacles)
                {
                    if (!b.activeInHierarchy)
                    {
                        o = b;
                        break;
                    }
                }

                if (o == null)
                {
                    o = obstacle.Layer.Duplicate(obstacle.gameObject);
                    obstacles.Add(o);
                }

                o.gameObject.SetActive(true);
                o.GetComponent<Obstacle>().Init();
                o.GetComponent<Fla.SymbolInstance>().FirstFrame = 0f;
                o.GetComponent<Fla.SymbolInstance>().Update();

                var fail = true;
                var tries = 0;
                // Rerolls the position until it is at least 3 units from other active obstacles,
                // the player and the exit; an obstacle with no room after 100000 tries is left out.
                while (fail && tries++ < 100000)
                {
                    // Radius 0.05–0.33 keeps obstacles inside the 0.4 ring used for the player and
                    // exit, scaled by bg.
                    PlaceOnArc(bg, o.transform, Random.Range(0.05f, 0.33f));
                    fail = false;
                    foreach (var b in obstacles)
                    {
                        if (b != o && b.activeInHierarchy && (b.transform.position - o.transform.position).magnitude < 3f)
                        {
                            fail = true;
                            break;
                        }
                    }

                    // check player
                    if (!fail && (transform.position - o.transform.position).magnitude < 3f)
                    {
                        fail = true;
                    }

                    // check exit
                    if (!fail && (exit.transform.position - o.transform.position).magnitude < 3f)
                    {
                        fail = true;
                    }
                }

                // Leaving the loop here also skips every remaining obstacle, so a crowded level
                // ends up with fewer than obstacleCount.
                if (fail)
                {
                    o.gameObject.SetActive(false);
                    break;
                }
            }

            // Starts the exit progress at zero for this level; additionalScore is the extra
            // distance the level demands.
            startScore = score;
            targetScore = score + additionalScore;
            acceleration = 0f;
            StartCoroutine(StartLevel());
        }
    }

    /// <summary>
    /// Returns the first expired particle or a new duplicate. It stays inactive until the caller
    /// runs Spawn or SpawnDie.
    /// </summary>
    Particle SpawnParticle()
    {
        Particle result = null;
        foreach (var p in particles)
        {
            if (!p.Alive)
            {
                result = p;
                break;
            }
        }

        if (result == null)
        {
            result = new Particle(particle.Layer.Duplicate(particle.gameObject).GetComponent<Fla.SymbolInstance>());
            particles.Add(result);
        }

        return result;
    }

    /// <summary>
    /// Collider radius in world units, using only the x scale.
    /// </summary>
    float Radius
    {
        get
        {
            return circleCollider2D.radius * transform.lossyScale.x;
        }
    }

    void FixedUpdate()
    {
        if (!animating && !died)
        {
            // Each physics step adds fixedDeltaTime / 1.5, so with a 0.02 s step full speed
            // arrives after 75 steps.
            acceleration = Mathf.Clamp01(acceleration + Time.fixedDeltaTime / 1.5f);
            if (Input.GetKey(KeyCode.Space) || Input.touchCount != 0)
            {
                // Positive z rotation, so holding turns counterclockwise at up to `turn` degrees
                // per second.
                transform.rotation = Quaternion.Euler(Vector3.forward * turn * acceleration * Time.fixedDeltaTime) * transform.rotation;
            }

            var delta = transform.rotation * direction * speed * Time.fixedDeltaTime * acceleration;
            var deltaMagnitude = ((Vector2)delta).magnitude;

            // Sweeps the player's circle along this step's movement; only hits closer than the
            // step length count.
            var hits = Physics2D.CircleCastAll(transform.position, Radius, delta);

            trail.radius = Radius;

            var move = true;

            foreach (var h in hits)
            {
                // A hit on the enabled exit finishes the level. Any other hit in reach blocks
                // movement and shortens the step to the hit distance.
                if (h.collider.enabled && h.distance <= deltaMagnitude)
                {
                    if (h.collider.gameObject == exit.gameObject && exit.enabled)
                    {
                        SoundPlayer.soundPlayer.PlaySound("level_completed");
                        exit.DisableParticles();
                        StartCoroutine(FinishLevel());
                    }
                    else
                    {
                        SoundPlayer.soundPlayer.PlaySound("hit_wall");
                        move = false;
                        deltaMagnitude = h.distance;
                    }
                }
            }

            if (move)
            {
                // FinishLevel sets `animating` before its first yield, so a step that reaches the
                // exit neither moves nor scores.
                if (!animating)
                {
                    var previousScore = score;
                    score += delta.magnitude;

                    // Hides the tutorial text once, the step total distance first crosses 4 on the
                    // first level.
                    if (Level == 0 && previousScore < 4f && score >= 4f)
                    {
                        tutorialText.PlayAnimation("out");
                    }

                    transform.position += new Vector3(delta.x, delta.y, 0);

                    if (score >= targetScore)
                    {
                        exit.Enable();
                    }

                    // Shows progress as a frame from 0 to 10. With startScore 100, targetScore 150
                    // and score 125, the frame is 5; the clamp holds it at 10 past the target.
                    exit.symbolInstance.SetSymbolFrame("sym_portal.xml", Mathf.Clamp01((score - startScore) / (targetScore - startScore)) * 10f);

                    // Inside FixedUpdate, Time.deltaTime gives the fixed step, so one trail
                    // particle appears every particleTime seconds of movement.
                    particleTimer += Time.deltaTime;
                    if (particleTimer > particleTime)
                    {
                        particleTimer = 0f;
                        var p = SpawnParticle();
                        p.Spawn(transform.position, transform.rotation);
                    }
                }
            }
            else 
            {
                // Moves the player up to the contact point before dying.
                transform.position += delta.normalized * deltaMagnitude;

                died = true;
                StartCoroutine(Die());
            }
        }

        // Particles advance every physics step even while animating or dead, so the death burst
        // keeps moving.
        foreach (var p in particles)
        {
            p.Update();
        }
    }

    bool died;

    /// <summary>
    /// Bursts 15 particles within ±Radius of the player and hides it. It waits until every pooled
    /// particle has expired, then reports the rounded score and the zero-based Level.
    /// </summary>
    IEnumerator Die()
    {
        // spawn die particles
        {
            for (var i = 0; i < 15; i++)
            {
                var p = SpawnParticle();
                p.SpawnDie(transform.position + new Vector3(Random.Range(-Radius, Radius), Random.Range(-Radius, Radius), 0f), Quaternion.Euler(Vector3.forward * Random.Range(0f, 360f)));
            }
        }

        symbolInstance.enabled = false;
        symbolInstance.renderer.enabled = false;

        var allParticleIsStopped = false;
        while (!allParticleIsStopped)
        {
            yield return null;

            allParticleIsStopped = particles.TrueForAll((particle) =>
            {
                return !particle.Alive;
            });
        }
        
        LeftOnlyGame.Get.GameOver(Score, Level);
    }
}
