/*
 * Drives the game through the session's text commands (wait, tap, press, release, click, aim) and
 * checks positions, binding, kill counts, health and the sounds the engine records. Every test
 * except the two drop-intro tests first calls Land, which turns the spawner off unless asked and
 * waits one second so gameplay has started. Enemy then places enemies from the scene's prefabs,
 * held still by default. Do requires each command to reply with an empty string, so a command the
 * session rejects fails the test. Count matches sound names exactly against every entry in
 * Engine.Sounds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 1–10 of the design: the player's landing, moving, binding, dashing and shooting, and the
/// enemies that spawn, chase, shoot, take damage and are slowed by the frost wave.
/// </summary>
public class PlayerJobTests : GameTest
{
    /// <summary>
    /// These shortcuts look their objects up again on each use, so they follow whatever the current
    /// session's scene holds.
    /// </summary>
    private static GameSettings Settings => GameSettings.Instance;
    private static PlayerUpgradeStats Stats => PlayerUpgradeStats.Instance;
    private static Bring Bring => GameScene.Body.GetComponent<Bring>();
    private static Vector2 HeadAt => GameScene.Head.GetComponent<Rigidbody2D>().position;
    private static Vector2 BodyAt => GameScene.Body.GetComponent<Rigidbody2D>().position;

    [Fact]
    public void DropIntroHidesThePlayerThenLandsAndStartsTheRun()
    {
        SpriteRenderer body = GameScene.Body.GetComponent<SpriteRenderer>();
        // At 0.5 s the intro is expected to still be running; by 1.2 s (0.5 + 0.7) the landing is
        // expected to be done.
        Do("wait 0.5");
        Assert.False(GameSettings.HasGameplayStarted);
        Assert.False(body.enabled);
        Assert.NotNull(GameObject.Find("Player Drop Intro Shadow"));

        Do("wait 0.7");
        Assert.True(GameSettings.HasGameplayStarted);
        Assert.True(body.enabled);
        Assert.True(Bring.bind);
        Assert.Equal(1, Count("PlayerLanding"));
        Assert.True(Settings.ElapsedGameTime > 0f);
    }

    [Fact]
    public void PlacingThePlayerDuringTheDropIntroLandsItWithoutTheShadow()
    {
        Do("wait 0.5");
        // This places the player partway through the intro; one 0.1 s step later the body must
        // show and the shadow must be gone, well before the landing time the first test waits for.
        Object.FindAnyObjectByType<PlayerDropIntro>().PlacePlayerAfterLanding(Settings);
        Do("wait 0.1");
        Assert.True(GameScene.Body.GetComponent<SpriteRenderer>().enabled);
        Assert.True(Bring.bind);
        Assert.Null(GameObject.Find("Player Drop Intro Shadow"));
    }

    [Fact]
    public void FreeHeadFliesWithWasdAndStopsAtTheArenaEdge()
    {
        Land();
        // Landing leaves the body bound, so Space unbinds first and D then moves the head on its
        // own.
        Do("tap Space", "press D");
        Vector2 start = HeadAt;
        Do("wait 0.5");
        // Half a second should cover HeadSpeed × 0.5, within ±10%; a HeadSpeed of 8 would need 3.6
        // to 4.4 units.
        Assert.InRange(HeadAt.x - start.x, Settings.HeadSpeed * 0.45f, Settings.HeadSpeed * 0.55f);
        Assert.Equal(start.y, HeadAt.y, 2);
        Assert.InRange(Vector2.Distance(HeadAt, BodyAt), 0f, Settings.BindMaxDistance + 0.01f);

        // After six more seconds of D, the head must sit exactly at x = 30 and no farther; A must
        // then bring it back below 29.
        Do("wait 6");
        Assert.Equal(30f, HeadAt.x, 2);
        Do("release D", "press A", "wait 0.5");
        Assert.True(HeadAt.x < 29f);
    }

    [Fact]
    public void SpaceBindsTheBodyToCarryTheHeadAndUnbindsWithACooldown()
    {
        Land();
        // While bound, D moves the body. Aiming up at (0, 5) is expected to put the neck below the
        // body.
        Do("aim 0 5", "press D", "wait 0.5", "release D");
        // Half a second at CarryMoveSpeed, less 10%; a speed of 6 would need x above 2.7.
        Assert.True(BodyAt.x > Settings.CarryMoveSpeed * 0.5f * 0.9f);
        Assert.Equal(Settings.BindMinDistance, Vector2.Distance(HeadAt, BodyAt), 2);
        Assert.True(HeadAt.y < BodyAt.y, "the neck sits behind the body, away from the cursor");
        Assert.Equal(1, Count("Footsteps"));

        // The first Space unbinds. A second Space right away must not bind again, and a third one
        // 0.4 s later must. Two Bind sounds are expected, though only one rebind happens here.
        Do("tap Space");
        Assert.False(Bring.bind);
        Assert.Equal(1, Count("Unbind"));
        Do("tap Space");
        Assert.False(Bring.bind);
        Do("wait 0.4", "tap Space");
        Assert.True(Bring.bind);
        Assert.Equal(2, Count("Bind"));
    }

    [Fact]
    public void LeftClickShootsTheHeadAndShiftRocketsTheBodyWithItsUpgrades()
    {
        Land();
        Vector2 head = HeadAt;
        // A click while bound shoots the head: binding drops, the head must travel at least 90% of
        // RocketDashSpeed × RocketDashTime, and no Bullet may exist.
        Do("aim 10 0", "click left", "wait 0.5");
        Assert.False(Bring.bind);
        Assert.Equal(1, Count("HeadDash"));
        Assert.True(HeadAt.x - head.x > Settings.RocketDashSpeed * Settings.RocketDashTime * 0.9f);
        Assert.Empty(Object.FindObjectsOfType<Bullet>());

        // Bound again, the body walks near the arena's east edge and rockets into it.
        Do("tap Space", "press D");
        // Steps 0.1 s at a time until the body passes x = 25, five units short of the x = 30 edge.
        while (BodyAt.x < 25f)
            Do("wait 0.1");
        Do("release D", "wait 0.1");
        float y = BodyAt.y;
        Stats.UnlockRocketDashEndExplosion();
        // The enemy sits 1.8 units above the dash line, near its end. The expected single kill
        // therefore has to reach beyond the body's straight path, which is what the end explosion
        // unlocked above is checked for.
        Enemy(GameScene.MeleeEnemyPrefab, 29f, y + 1.8f);
        Aim(new Vector2(40f, y));
        Do("tap LeftShift", "wait 0.5");
        Assert.Equal(1, Count("RocketDash"));
        // Aimed at x = 40, the dash must stop at the x = 30 edge.
        Assert.Equal(30f, BodyAt.x, 2);
        Assert.False(Bring.bind);
        Assert.Equal(1, Settings.KillCount);
    }

    /// <summary>
    /// For each mode: bullets fired and EnemyDamage sounds. Normal fires 1 and hits 1, Fan fires 5
    /// and hits 2, Burst fires 3 and hits 3.
    /// </summary>
    [Theory]
    [InlineData(BasicAttackMode.Normal, 1, 1)]
    [InlineData(BasicAttackMode.Fan, 5, 2)]
    [InlineData(BasicAttackMode.Burst, 3, 3)]
    public void HeldLeftButtonFiresInEachMode(BasicAttackMode mode, int bullets, int hits)
    {
        Land();
        NoCrits();
        if (mode == BasicAttackMode.Fan)
            Stats.UnlockBulletFan();
        if (mode == BasicAttackMode.Burst)
            Stats.UnlockBulletBurst();
        // Space unbinds so the head shoots from where it stands.
        Do("tap Space", "wait 0.1");
        Vector2 head = HeadAt;
        // Two enemies at +3 and +5 units along the aim, with five times the health.
        Enemy(GameScene.MeleeEnemyPrefab, head.x + 3f, head.y, health: 5f);
        Enemy(GameScene.MeleeEnemyPrefab, head.x + 5f, head.y, health: 5f);
        Aim(head + Vector2.right * 10f);

        // Within 0.15 s, all of the mode's bullets must have been fired.
        Do("click left", "wait 0.15");
        Assert.Equal(bullets, Count("BasicProjectileAttack"));
        // The first impact's ring material goes with the impact.
        Do("wait 0.15");
        Material ring = GameObject.Find("Bullet Final Impact").GetComponent<LineRenderer>().material;
        Do("wait 0.85");
        Assert.Equal(hits, Count("EnemyDamage"));
        // The check uses ==, as engine objects are compared, and not Assert.Null, which would only
        // check the reference the variable still holds.
        Assert.True(ring == null);
    }

    [Fact]
    public void SpawnerPutsEachPhasesEnemiesJustOffScreenAroundTheBodyOnArenaGround()
    {
        Land();
        // The invulnerability lasts 1000 s, which keeps the run alive through the whole loop with
        // spawns on.
        Settings.GrantTemporaryInvulnerability(1000f);
        // Far from the arena's middle, where the view follows the body.
        Do("aim 30 -20", "press D", "press S", "wait 3", "release D", "release S");
        Assert.True(BodyAt.x > 15f && BodyAt.y < -15f);
        Object.FindAnyObjectByType<SpawnEnemies>().enabled = true;
        Camera camera = Camera.main;
        var seen = new HashSet<EnemyHealth>();
        int mages = 0;
        // There are 60 × 40 = 2400 steps of wait 0.01, named frames. At step 60 × 25 = 1500, no
        // mage may have come yet and at least six enemies must have. Those enemies are then
        // destroyed but stay in seen, so they are never checked again.
        for (int frame = 0; frame < 60 * 40; frame++)
        {
            if (frame == 60 * 25)
            {
                Assert.Equal(0, mages);
                Assert.True(seen.Count >= 6);
                foreach (EnemyHealth old in seen)
                    Object.Destroy(old.gameObject);
            }

            Do("wait 0.01");
            // Where(seen.Add) lets each enemy through only the first time it appears.
            foreach (EnemyHealth enemy in Object.FindObjectsOfType<EnemyHealth>().Where(seen.Add))
            {
                Vector2 at = enemy.transform.position;
                // The spawn ring is 2 units past the view's edge with up to 3 units of jitter.
                Assert.False(DragonArenaBounds.Instance.IsInsideCamera(at, camera, 1.05f), "spawned in view at " + at);
                // ... so no farther from the body than the view's half-diagonal (12.2) and those 5.
                Assert.True(Vector2.Distance(at, BodyAt) < 17.3f, "spawned far from the body at " + at.x + ", " + at.y);
                Assert.True(DragonArenaBounds.Instance.IsSpawnAllowed(at));
                if (enemy.GetComponent<MageEnemy>() != null)
                    mages++;
            }
        }

        Assert.True(mages > 0, "the phase from 30 s adds mages");
    }

    [Fact]
    public void MeleeEnemyChasesTheBodyAndHurtsThePlayer()
    {
        Land();
        EnemyHealth enemy = Enemy(GameScene.MeleeEnemyPrefab, 6f, -3f, still: false);
        Do("wait 1");
        // The point (6, -3) is √45 ≈ 6.7 units from the origin, where the body is taken to be. The
        // moving enemy must close more than 1.5 of that within 1 s without hurting the player yet.
        Assert.True(Vector2.Distance(enemy.transform.position, BodyAt) < 6.7f - 1.5f);
        Assert.Equal(Settings.MaxHealth, Settings.CurrentHealth);

        Do("wait 3");
        Assert.True(Settings.CurrentHealth < Settings.MaxHealth);
        Assert.True(Count("PlayerHurt") > 0);
    }

    [Fact]
    public void MageShotIsReflectedByTheHeadBackIntoTheMage()
    {
        Land();
        // Aiming west at x = -8 puts the head east of the body, on the side of the mage placed at
        // x = 7.
        Do("aim -8 0", "wait 0.3");
        Assert.True(HeadAt.x > BodyAt.x, "the head sits between the body and the mage");
        Enemy(GameScene.MagePrefab, 7f, 0f, still: false);
        Do("wait 3");
        // Exactly one shot, reflected once, must kill the mage without touching the body or the
        // player's health.
        Assert.Equal(1, Count("MageShoot"));
        Assert.Equal(1, Count("MageProjectileReflect"));
        Assert.Equal(1, Count("MageProjectileHitEnemy"));
        Assert.Equal(0, Count("MageProjectileHitBody"));
        Assert.Equal(1, Settings.KillCount);
        Assert.Equal(Settings.MaxHealth, Settings.CurrentHealth);
    }

    [Theory]
    [InlineData(0f, 2)]
    [InlineData(10f, 1)]
    public void BulletsDamageCritAndKillAnEnemyThatIsCountedAndDropsItsEffect(float critChance, int shotsToKill)
    {
        Land();
        Stats.MultiplyCriticalChance(critChance);
        Do("tap Space", "wait 0.1");
        Vector2 head = HeadAt;
        EnemyHealth enemy = Enemy(GameScene.MeleeEnemyPrefab, head.x + 3f, head.y);
        Aim(head + Vector2.right * 10f);
        // The loop runs shotsToKill − 1 times; with 1 it runs none, and the single click below
        // must kill.
        for (int shot = 1; shot < shotsToKill; shot++)
        {
            Do("click left", "wait 0.5");
            Assert.Equal(0, Settings.KillCount);
        }

        Do("click left", "wait 0.3");
        Assert.Equal(1, Settings.KillCount);
        Assert.Equal(1, Count("EnemyDeath"));
        Assert.NotNull(Object.FindAnyObjectByType<RerollCollector>());
        Do("wait 0.5");
        Assert.True(enemy == null, "the enemy is gone after its dissolve");
    }

    [Fact]
    public void FrostWaveDamagesAndSlowsNearbyEnemiesWhileUnbound()
    {
        Land();
        NoCrits();
        Stats.UnlockFrostWave();
        EnemyHealth weak = Enemy(GameScene.MeleeEnemyPrefab, 3f, 0f);
        EnemyHealth strong = Enemy(GameScene.MeleeEnemyPrefab, -3f, 0f, health: 3f);
        enemyAI strongAi = strong.GetComponent<enemyAI>();
        // Enemy left the speed at 0, and a slowed 0 would still read 0, so the speed is set to 2
        // to make the slow measurable.
        strongAi.speed = 2f;
        Do("wait 1");
        // No wave is cast while bound.
        Assert.Equal(0, Count("FrostWaveCast"));

        Do("tap Space", "wait 1");
        Assert.Equal(1, Count("FrostWaveCast"));
        Assert.Equal(1, Settings.KillCount);
        Assert.True(weak == null);
        // A slow multiplier of 0.5 would give 1.0. Two seconds later the speed must be back at 2.
        Assert.Equal(2f * Settings.FrostWaveSlowMultiplier, strongAi.speed, 3);
        Do("wait 2");
        Assert.Equal(2f, strongAi.speed, 3);
    }

    /// <summary>
    /// Waits through the drop intro; without spawns the test's own enemies are the only ones.
    /// </summary>
    private void Land(bool spawns = false)
    {
        // With spawns off, the test's own enemies are the only ones present.
        Object.FindAnyObjectByType<SpawnEnemies>().enabled = spawns;
        Do("wait 1");
        Assert.True(GameSettings.HasGameplayStarted);
    }

    private void Do(params string[] commands)
    {
        // Any reply other than an empty string fails the test.
        foreach (string command in commands)
            Assert.Equal("", session.Execute(command));
    }

    private void Aim(Vector2 world)
    {
        session.Aim(world);
    }

    /// <summary>
    /// A melee enemy or mage placed as the spawner places one; a still melee enemy (speed 0) keeps
    /// its spot so the test knows where it is.
    /// </summary>
    private static EnemyHealth Enemy(GameObject prefab, float x, float y, bool still = true, float health = 1f)
    {
        GameObject enemy = Object.Instantiate(prefab, new Vector3(x, y, 0f), Quaternion.identity);
        // Only objects with an enemyAI are stopped; any other prefab keeps its own movement.
        if (still && enemy.GetComponent<enemyAI>() != null)
            enemy.GetComponent<enemyAI>().speed = 0f;
        EnemyHealth enemyHealth = enemy.GetComponent<EnemyHealth>();
        // Health is a multiplier on max health, not hit points. 1 is the default, so it is applied
        // only when it differs.
        if (health != 1f)
            enemyHealth.ApplyMaxHealthMultiplier(health);
        return enemyHealth;
    }

    private static void NoCrits()
    {
        // Multiplying by 0 removes crits for the rest of the test.
        Stats.MultiplyCriticalChance(0f);
    }

    private static int Count(string sound)
    {
        return Engine.Sounds.Count(s => s.Name == sound);
    }
}
