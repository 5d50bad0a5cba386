/*
 * Builds the game and menu scenes in code and registers them with the engine under their names,
 * along with a global audio config resource. Start resets the engine, seeds the random generator,
 * registers everything and loads the game scene, which runs BuildGame. BuildGame creates the
 * camera and the dragon, made of a body and a head tied by a distance joint. It then builds the
 * prefabs under an inactive parent and wires them into the attack and the spawner. Private
 * serialized fields are set by name through Engine.SetField. Nested and List use reflection to
 * build the private nested classes and typed lists those fields hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The scenes the engine would load from the project's scene files: the objects, their components
/// and the serialized fields set as the scene loader sets them. Art and sounds are blank
/// placeholders named after what they stand for.
/// </summary>
public static class GameScene
{
    /// <summary>
    /// Start loads the game scene by this name, so it must match the name passed to RegisterScene.
    /// </summary>
    public const string GameSceneName = "game";
    public const string MenuSceneName = "menu";

    // The objects of the last built game scene, for tests and the host.
    public static GameObject Player { get; private set; }
    public static GameObject Body { get; private set; }
    public static GameObject Head { get; private set; }
    public static GameObject Neck { get; private set; }
    public static GameObject BulletPrefab { get; private set; }
    public static GameObject MeleeEnemyPrefab { get; private set; }
    public static GameObject MagePrefab { get; private set; }
    /// <summary>
    /// Kept as a ParticleSystem rather than a GameObject because the melee enemy's death effect
    /// takes it as its prefab.
    /// </summary>
    public static ParticleSystem RerollPickupPrefab { get; private set; }

    /// <summary>
    /// Registers the game scene (build index 0) and the menu scene (1) and the project's
    /// Resources assets.
    /// </summary>
    public static void Register()
    {
        // The builder methods are passed, not called here; the objects appear only when a scene of
        // that name is loaded.
        Engine.RegisterScene(GameSceneName, BuildGame);
        Engine.RegisterScene(MenuSceneName, BuildMenu);

        // Each clip's sample count is the seconds times 44100, so the 60 s tracks hold 2,646,000
        // samples.
        GameAudioConfig audio = ScriptableObject.CreateInstance<GameAudioConfig>();
        audio.name = "GlobalAudioConfig";
        Engine.SetField(audio, "menuMusic", Clip("MenuMusic", 60f));
        Engine.SetField(audio, "musicIntro", Clip("MusicIntro", 8f));
        Engine.SetField(audio, "musicLoop", Clip("MusicLoop", 60f));
        Engine.SetField(audio, "uiClick", Clip("UiClick", 0.2f));
        Engine.SetField(audio, "uiHover", Clip("UiHover", 0.2f));
        Engine.RegisterResource("GlobalAudioConfig", audio);
    }

    /// <summary>
    /// Fresh engine state (random seeded), both scenes registered and the game scene loaded, as
    /// when the built game starts. No frame has run yet.
    /// </summary>
    public static void Start(int seed = 1)
    {
        Engine.Reset();
        // Seeded after the reset and before the load, so every random draw from the first frame on
        // follows the seed.
        UnityEngine.Random.InitState(seed);
        Register();
        Engine.LoadScene(GameSceneName);
    }

    private static void BuildGame()
    {
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        // At z = -10 the camera looks toward the sprites at z = 0; FollowCamera later keeps this
        // depth.
        cameraObject.transform.position = new Vector3(0f, 0f, -10f);
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.orthographic = true;
        // An orthographic size of 6 makes the view 12 world units tall, whatever the aspect.
        camera.orthographicSize = 6f;

        Player = new GameObject("Dragon");
        Player.AddComponent<GameSettings>();
        Player.AddComponent<PlayerUpgradeStats>();
        Player.AddComponent<PlayerUpgradeSystemConfig>();
        Player.AddComponent<PlayerUpgradeSystem>();
        PlayerDropIntro intro = Player.AddComponent<PlayerDropIntro>();
        Player.AddComponent<PlayerGameOverMenu>();
        AddAudio(Player);
        // Added here so DragonArenaBounds.Instance finds this component rather than creating one
        // with the default arena.
        Player.AddComponent<DragonArenaBounds>();

        // The body: tagged Player, chased by enemies, kept near the head by the joint.
        Body = Sprite("Telo", Player.transform, Vector3.zero, 10);
        Body.tag = "Player";
        Rigidbody2D bodyRb = Body2D(Body, RigidbodyType2D.Dynamic);
        bodyRb.mass = 3f;
        Body.AddComponent<CircleCollider2D>().radius = 0.55f;
        Engine.SetField(cameraObject.AddComponent<FollowCamera>(), "target", Body.transform);
        Bring bring = Body.AddComponent<Bring>();
        Body.AddComponent<TeloRot>();
        Body.AddComponent<TeloMovement>();
        DistanceJoint2D joint = Body.AddComponent<DistanceJoint2D>();
        // With maxDistanceOnly the joint only stops the head from getting more than 3 units from
        // the body; closer is free.
        joint.distance = 3f;
        joint.maxDistanceOnly = true;
        Body.AddComponent<FrostWaveAbility>();
        Body.AddComponent<BibleOrbitAbility>();
        Body.AddComponent<AreaProjectileAbility>();
        Body.AddComponent<LightningChargeAbility>();
        // The reroll pickup's particles count as collected inside this trigger, no wider than the
        // body itself, so the head still meets a mage's shot before the field does.
        GameObject field = new GameObject("Particle System Force Field");
        field.transform.SetParent(Body.transform, false);
        CircleCollider2D fieldCollider = field.AddComponent<CircleCollider2D>();
        fieldCollider.isTrigger = true;
        fieldCollider.radius = 0.55f;

        // Sorting orders 10, 11 and 12 draw the body, then the neck, then the head on top.
        Head = Sprite("Dragon head", Player.transform, new Vector3(0.6f, 0.3f, 0f), 12);
        Rigidbody2D headRb = Body2D(Head, RigidbodyType2D.Dynamic);
        Head.AddComponent<CircleCollider2D>().radius = 0.45f;
        // Set only once the head's rigidbody exists; until then the joint has no second body.
        joint.connectedBody = headRb;
        HeadMovement headMovement = Head.AddComponent<HeadMovement>();
        Engine.SetField(headMovement, "telo", Body);
        Head.AddComponent<SmoothTurnAndFlipNoBack>();
        Head.AddComponent<HeadContactDamage>();
        GameObject firePoint = new GameObject("Fire Point");
        firePoint.transform.SetParent(Head.transform, false);
        // Half a unit along the head's local x, just ahead of its 1-unit-wide sprite.
        firePoint.transform.localPosition = new Vector3(0.5f, 0f, 0f);

        Neck = new GameObject("NEck");
        Neck.transform.SetParent(Player.transform, false);
        for (int i = 1; i <= 3; i++)
            Sprite("Neck " + i, Neck.transform, Vector3.zero, 11);

        Engine.SetField(intro, "playerRoot", Player.transform);
        Engine.SetField(intro, "bring", bring);
        Engine.SetField(intro, "headMovement", headMovement);

        // Prefabs are kept under an inactive parent, so they do not run but their clones do.
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        BulletPrefab = BuildBullet(prefabs.transform);
        RerollPickupPrefab = BuildRerollPickup(prefabs.transform);
        // The pickup is built first because the melee enemy's death effect refers to it.
        MeleeEnemyPrefab = BuildMeleeEnemy(prefabs.transform, RerollPickupPrefab);
        MagePrefab = BuildMage(prefabs.transform);

        // Added after BulletPrefab exists, since the attack is given that prefab.
        PlayerAttack attack = Head.AddComponent<PlayerAttack>();
        Engine.SetField(attack, "bulletPrefab", BulletPrefab);
        Engine.SetField(attack, "head", Head.transform);
        Engine.SetField(attack, "firePoint", firePoint.transform);

        SpawnEnemies spawner = Player.AddComponent<SpawnEnemies>();
        Engine.SetField(spawner, "target", Body.transform);
        Engine.SetField(spawner, "spawnCamera", camera);
        // Two phases: from 0 s, 0.6 spawns per second up to 6 alive, melee only; from 30 s, 0.8
        // per second up to 10 alive, melee and mage at weights 3 and 1.
        Engine.SetField(spawner, "phases", List(typeof(SpawnEnemies), "SpawnPhase",
            Nested(typeof(SpawnEnemies), "SpawnPhase",
                ("startTime", 0f), ("monstersPerSecond", 0.6f), ("maxAliveEnemies", 6),
                ("enemies", List(typeof(SpawnEnemies), "EnemySpawnOption", Option(MeleeEnemyPrefab, 1f)))),
            Nested(typeof(SpawnEnemies), "SpawnPhase",
                ("startTime", 30f), ("monstersPerSecond", 0.8f), ("maxAliveEnemies", 10),
                ("enemies", List(typeof(SpawnEnemies), "EnemySpawnOption",
                    Option(MeleeEnemyPrefab, 3f), Option(MagePrefab, 1f))))));
    }

    private static void BuildMenu()
    {
        GameObject menu = new GameObject("Menu");
        AddAudio(menu);
        // The Exit component lives on the menu root, and the button's click listener calls its
        // exit method.
        Exit exit = menu.AddComponent<Exit>();

        GameObject canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<CanvasScaler>();
        // The raycaster and the EventSystem with its input module let pointer events reach the
        // button.
        canvas.AddComponent<GraphicRaycaster>();
        GameObject events = new GameObject("EventSystem");
        events.AddComponent<EventSystem>();
        events.AddComponent<StandaloneInputModule>();

        GameObject buttonObject = new GameObject("Exit Button");
        buttonObject.transform.SetParent(canvas.transform, false);
        buttonObject.AddComponent<Image>();
        Button button = buttonObject.AddComponent<Button>();
        button.onClick.AddListener(exit.exit);
        GameObject label = new GameObject("Text");
        label.transform.SetParent(buttonObject.transform, false);
        // Session finds buttons by a substring of a TMP label in their children, so this text is
        // what a "button" command must contain.
        label.AddComponent<TextMeshProUGUI>().text = "Выход";
    }

    private static GameObject BuildBullet(Transform parent)
    {
        GameObject bullet = Sprite("Bullet", parent, Vector3.zero, 50);
        // At scale 0.3 the collider's 0.5 local radius covers 0.15 world units.
        bullet.transform.localScale = Vector3.one * 0.3f;
        bullet.AddComponent<Bullet>();
        CircleCollider2D collider = bullet.AddComponent<CircleCollider2D>();
        collider.isTrigger = true;
        collider.radius = 0.5f;
        // Kinematic, so the bullet is moved by code and ignores forces, and its trigger collider
        // only reports overlaps.
        Body2D(bullet, RigidbodyType2D.Kinematic);
        bullet.AddComponent<BulletDamageDealer>();
        return bullet;
    }

    private static ParticleSystem BuildRerollPickup(Transform parent)
    {
        GameObject pickup = new GameObject("Reroll Pickup");
        pickup.transform.SetParent(parent, false);
        ParticleSystem particles = pickup.AddComponent<ParticleSystem>();
        ParticleSystem.MainModule main = particles.main;
        // Off, so clones emit only when something plays them, not on spawn.
        main.playOnAwake = false;
        main.loop = false;
        main.duration = 0.5f;
        // Long-lived, so the player has time to walk the body over the pickup.
        main.startLifetime = 10f;
        pickup.AddComponent<RerollCollector>();
        return particles;
    }

    private static GameObject BuildMeleeEnemy(Transform parent, ParticleSystem rerollPickup)
    {
        GameObject enemy = Sprite("Enemy", parent, Vector3.zero, 5);
        Rigidbody2D rb = Body2D(enemy, RigidbodyType2D.Dynamic);
        // A drag of 6 makes the enemy stop quickly once nothing pushes it.
        rb.drag = 6f;
        enemy.AddComponent<CircleCollider2D>().radius = 0.45f;
        enemy.AddComponent<enemyAI>().speed = 2.2f;
        EnemyHealth health = enemy.AddComponent<EnemyHealth>();
        Engine.SetField(health, "maxHealth", 20);
        Engine.SetField(health, "deathEffects", List(typeof(EnemyHealth), "DeathEffectSettings",
            Nested(typeof(EnemyHealth), "DeathEffectSettings",
                ("prefab", rerollPickup), ("minParticles", 4), ("maxParticles", 6), ("spawnChance", 1f))));
        enemy.AddComponent<DamageDeal>().damage = 10;
        return enemy;
    }

    private static GameObject BuildMage(Transform parent)
    {
        GameObject mage = Sprite("Mage", parent, Vector3.zero, 5);
        // Kinematic: unlike the melee enemy, the mage is not pushed around by physics.
        Body2D(mage, RigidbodyType2D.Kinematic);
        mage.AddComponent<CircleCollider2D>().radius = 0.45f;
        GameObject spawnPoint = new GameObject("Projectile Spawn Point");
        spawnPoint.transform.SetParent(mage.transform, false);
        spawnPoint.transform.localPosition = new Vector3(0.55f, 0.2f, 0f);
        MageEnemy mageEnemy = mage.AddComponent<MageEnemy>();
        Engine.SetField(mageEnemy, "projectileSpawnPoint", spawnPoint.transform);
        Engine.SetField(mage.AddComponent<EnemyHealth>(), "maxHealth", 20);
        return mage;
    }

    /// <summary>
    /// One blank clip per sound id, named after the id, so the speakers print what would sound.
    /// </summary>
    private static void AddAudio(GameObject owner)
    {
        GameAudioController audio = owner.AddComponent<GameAudioController>();
        List<GameSoundClip> clips = new List<GameSoundClip>();
        // One 0.4 s clip per enum value, so new sound ids get a clip without changes here.
        foreach (GameSoundId id in Enum.GetValues(typeof(GameSoundId)))
            clips.Add(new GameSoundClip(id, Clip(id.ToString(), 0.4f)));
        Engine.SetField(audio, "soundClips", clips);
    }

    private static AudioClip Clip(string name, float seconds)
    {
        // Mono at 44.1 kHz, not streamed; 0.2 s gives Mathf.RoundToInt(8820) = 8820 samples.
        return AudioClip.Create(name, Mathf.RoundToInt(seconds * 44100f), 1, 44100, false);
    }

    private static GameObject Sprite(string name, Transform parent, Vector3 localPosition, int sortingOrder)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        SpriteRenderer renderer = go.AddComponent<SpriteRenderer>();
        Texture2D texture = new Texture2D(4, 4);
        // A 4×4 texture at 4 pixels per unit gives a 1×1 world-unit sprite pivoted at its centre.
        renderer.sprite = UnityEngine.Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 4f);
        renderer.sprite.name = name;
        renderer.sortingOrder = sortingOrder;
        return go;
    }

    private static Rigidbody2D Body2D(GameObject go, RigidbodyType2D type)
    {
        Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
        rb.bodyType = type;
        // Zero gravity because the game is viewed from above; nothing should fall.
        rb.gravityScale = 0f;
        return rb;
    }

    private static object Option(GameObject prefab, float weight)
    {
        return Nested(typeof(SpawnEnemies), "EnemySpawnOption", ("prefab", prefab), ("weight", weight));
    }

    /// <summary>
    /// An instance of a private [Serializable] class nested in a game class, as the scene file
    /// would hold it.
    /// </summary>
    private static object Nested(Type owner, string typeName, params (string Field, object Value)[] fields)
    {
        // NonPublic finds private nested classes, and passing true to CreateInstance allows a
        // non-public constructor.
        object item = Activator.CreateInstance(owner.GetNestedType(typeName, BindingFlags.NonPublic | BindingFlags.Public), true);
        foreach ((string Field, object Value) field in fields)
            Engine.SetField(item, field.Field, field.Value);
        return item;
    }

    private static IList List(Type owner, string typeName, params object[] items)
    {
        Type itemType = owner.GetNestedType(typeName, BindingFlags.NonPublic | BindingFlags.Public);
        // A List<T> of the nested type, so it matches the field's declared list type; items are
        // added through the non-generic IList.
        IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
        foreach (object item in items)
            list.Add(item);
        return list;
    }
}

/// <summary>
/// The engine's follow camera of the game scene: no script of the game moves the camera, yet the
/// spawner places enemies around its view, so the view keeps over the body at its own depth.
/// </summary>
public class FollowCamera : MonoBehaviour
{
    /// <summary>
    /// Left unset, the camera stays where it is.
    /// </summary>
    [SerializeField] private Transform target;

    /// <summary>
    /// LateUpdate runs after every Update of the frame, so the camera uses the body's position
    /// after that frame's scripted movement.
    /// </summary>
    private void LateUpdate()
    {
        if (target != null)
        {
            transform.position = new Vector3(target.position.x, target.position.y, transform.position.z);
        }
    }
}
