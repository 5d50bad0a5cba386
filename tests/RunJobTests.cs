using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Jobs 11–20 of the design: the unlockable weapons, the level-up and reroll screens, the player's
/// health and game over, the scene changes and the sounds, played as the program plays them.
/// </summary>
public class RunJobTests : GameTest
{
    private static GameSettings Settings => GameSettings.Instance;
    private static PlayerUpgradeStats Stats => PlayerUpgradeStats.Instance;
    private static PlayerUpgradeSystem Upgrades => Object.FindAnyObjectByType<PlayerUpgradeSystem>();
    private static Vector2 BodyAt => GameScene.Body.transform.position;

    [Fact]
    public void HeadContactDamagesAndSlowsEnemies()
    {
        Land();
        Stats.UnlockHeadContactDamage();
        Stats.EnableHeadContactSlow();
        session.Execute("tap Space");
        EnemyHealth enemy = Enemy(BodyAt + new Vector2(4f, 0f));
        enemyAI ai = enemy.GetComponent<enemyAI>();

        session.Execute("press D");
        session.Execute("wait 0.3");
        Assert.Equal(1, Count("HeadContactHit"));
        Assert.Equal(2.2f * Stats.HeadContactSlowMultiplier, ai.speed, 3);

        // On past the enemy and back: a second touch, and two head hits kill a 20-health enemy.
        session.Execute("wait 0.4");
        session.Execute("release D");
        session.Execute("press A");
        session.Execute("wait 1");
        Assert.Equal(2, Count("HeadContactHit"));
        Assert.Equal(1, Settings.KillCount);
    }

    [Fact]
    public void ManaOrbsCircleTheBodyHitEnemiesThenScaleOut()
    {
        Land();
        session.Execute("tap Space");
        GameScene.Body.GetComponent<BibleOrbitAbility>().UnlockAbility();
        session.Execute("wait 0.1");
        Assert.Equal(1, Count("ManaOrbAppear"));
        BibleOrbitWeapon orb = Assert.Single(Object.FindObjectsOfType<BibleOrbitWeapon>());
        Vector2 first = orb.transform.position;
        Assert.Equal(Settings.BibleRadius, Vector2.Distance(first, BodyAt), 2);

        session.Execute("wait 0.25");
        Vector2 later = orb.transform.position;
        Assert.Equal(Settings.BibleRadius, Vector2.Distance(later, BodyAt), 2);
        Assert.True(Vector2.Distance(first, later) > 1f);

        // An enemy with half health dies to one orb hit.
        EnemyHealth enemy = Enemy(later);
        enemy.ApplyMaxHealthMultiplier(0.5f);
        session.Execute("wait 0.1");
        Assert.Equal(1, Count("ManaOrbHit"));
        Assert.Equal(1, Settings.KillCount);

        // About 0.43 s have passed; the orb lives BibleActiveTime (4 s), the last 0.14 s shrinking.
        Vector3 scale = orb.transform.localScale;
        session.Execute("wait 3.35");
        Assert.Equal(scale, orb.transform.localScale);
        session.Execute("wait 0.15");
        Assert.True(orb.transform.localScale.x < scale.x);
        session.Execute("wait 0.2");
        Assert.True(orb == null);
    }

    [Fact]
    public void AreaProjectileExplodesOnAnEnemyAndDamagesAround()
    {
        Land();
        session.Execute("tap Space");
        Stats.UnlockAreaProjectile();
        // The nearest is the target; the second stands in the blast, the third outside it.
        Enemy(BodyAt + new Vector2(5f, 0f));
        Enemy(BodyAt + new Vector2(6f, 1.5f));
        EnemyHealth far = Enemy(BodyAt + new Vector2(5f, -5f));

        // The blast's fill spans its damage radius, however small the shot itself is drawn.
        GameObject fill = null;
        for (int step = 0; step < 12 && fill == null; step++)
        {
            session.Execute("wait 0.05");
            fill = GameObject.Find("AOE Explosion Fill");
        }

        float radius = Stats.GetAreaProjectileRadius(Settings.AreaProjectileExplosionRadius);
        Assert.InRange(fill.transform.lossyScale.x, radius * 1.9f, radius * 2f);
        session.Execute("wait 0.3");
        Assert.Equal(1, Count("AreaProjectileLaunch"));
        Assert.Equal(1, Count("AreaProjectileExplosion"));
        Assert.Equal(2, Settings.KillCount);
        Assert.True(far != null);
    }

    [Fact]
    public void LightningChainsThroughSeveralEnemies()
    {
        Land();
        // In reach of the body, then each in chain reach of the last; the fourth is one too many.
        EnemyHealth[] enemies = { Enemy(BodyAt + new Vector2(5f, 0f)), Enemy(BodyAt + new Vector2(9f, 0f)),
            Enemy(BodyAt + new Vector2(13f, 0f)), Enemy(BodyAt + new Vector2(17f, 0f)) };
        session.Execute("tap Space");
        Stats.UnlockLightning();

        session.Execute("wait 0.5");
        Assert.Equal(1, Count("LightningCast"));
        Assert.Equal(Settings.LightningTargetCount, Count("LightningHit"));
        Assert.Equal(3, Settings.KillCount);
        Assert.True(enemies[3] != null);
    }

    [Fact]
    public void KillsRaiseTheLevelAndThePickedCardIsApplied()
    {
        Land();
        Kill(3, new Vector2(-8f, 5f));
        Assert.Equal(2, Settings.CurrentLevel);
        Assert.True(Upgrades.IsScreenOpen);
        Assert.Equal(0f, Time.timeScale);
        PlayerUpgradeDefinition[] offer = Upgrades.CurrentChoices.ToArray();
        Assert.Equal(Object.FindAnyObjectByType<PlayerUpgradeSystemConfig>().ChoicesPerLevel, offer.Length);
        Assert.Equal(offer.Length, offer.Select(c => c.Id).Distinct().Count());

        float clock = Settings.ElapsedGameTime;
        session.Execute("wait 1");
        Assert.Equal(clock, Settings.ElapsedGameTime);

        // Any card but the heal, which changes nothing at full health.
        PlayerUpgradeDefinition card = offer.First(c => c.Id != "heal");
        string state = PlayerState();
        Assert.Equal("", session.Execute("button " + card.DisplayName));
        Assert.NotEqual(state, PlayerState());
        Assert.Equal(1, Upgrades.GetAppliedCount(card.Id));
        Assert.Equal(1, Upgrades.SpentUpgradePoints);
        Assert.Equal(1, Count("UiClick"));
        session.Execute("wait 1");
        Assert.False(Upgrades.IsScreenOpen);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Settings.ElapsedGameTime > clock);
    }

    [Fact]
    public void RerollPickupIsCollectedAndRerollChangesTheOffer()
    {
        Land();
        EnemyHealth enemy = Enemy(BodyAt + new Vector2(3f, 0f));
        enemy.TakeDamage(100);
        session.Execute("wait 0.1");
        RerollCollector pickup = Assert.Single(Object.FindObjectsOfType<RerollCollector>());

        // The body walks over the pickup and its force field takes it.
        session.Execute("press D");
        session.Execute("wait 1");
        session.Execute("release D");
        Assert.True(pickup == null);
        Assert.Equal(1, Upgrades.RerollCount);
        Assert.Equal(1, Count("RerollPickup"));

        Kill(2, new Vector2(-10f, 8f));
        string[] before = Upgrades.CurrentChoices.Select(c => c.Id).ToArray();
        Assert.Equal("", session.Execute("button Перебросить (1)"));
        Assert.Equal(0, Upgrades.RerollCount);
        Assert.NotEqual(before, Upgrades.CurrentChoices.Select(c => c.Id).ToArray());
        Assert.Equal("button \"Перебросить (0)\" is not interactable", session.Execute("button Перебросить (0)"));
    }

    [Fact]
    public void HitsHurtRegenHealsAndDeathShowsTheRunsStats()
    {
        Land();
        EnemyHealth enemy = Enemy(BodyAt + new Vector2(0.9f, 0f));
        session.Execute("wait 0.1");
        Assert.Equal(Settings.MaxHealth - 10, Settings.CurrentHealth);
        Assert.Equal(1, Count("PlayerHurt"));
        enemy.TakeDamage(100);

        Stats.AddHealthRegenPerSecond(10f);
        session.Execute("wait 0.6");
        Assert.Equal(Settings.MaxHealth - 4, Settings.CurrentHealth);

        Kill(1, new Vector2(-8f, 5f));
        SpriteRenderer body = GameScene.Body.GetComponent<SpriteRenderer>();
        Color own = body.color;
        Die();
        // The body fades out from its own colour, not from the killing hit's flash.
        Assert.Equal(new Color(own.r, own.g, own.b, 0f), body.color);
        Assert.False(GameSettings.HasGameplayStarted);
        Assert.Equal(0, Settings.CurrentHealth);
        Assert.Equal(0f, Time.timeScale);
        Assert.Contains("text \"Поражение\"", session.Execute("look"));
        Assert.Equal("00:0" + Mathf.FloorToInt(Settings.ElapsedGameTime), Text("Время"));
        Assert.Equal("1", Text("Уровень"));
        Assert.Equal("2", Text("Убито"));
    }

    [Fact]
    public void SceneChangeDuringTheDeathEffectGivesTheGameItsSpeedBack()
    {
        Land();
        session.Execute("wait 0.6");
        Settings.StartCoroutine(Settings.TakeDamage(1000));
        session.Execute("wait 0.3");
        Assert.True(Time.timeScale < 1f);
        SceneManager.LoadScene(GameScene.MenuSceneName);
        session.Execute("wait 0.1");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void GameOverRestartsFromLandingOrGoesToTheMainMenu()
    {
        Land();
        Die();
        GameSettings dead = Settings;
        Assert.Equal("", session.Execute("button С момента приземления"));
        session.Execute("wait 0.1");
        Assert.True(dead == null);
        Assert.True(GameSettings.HasGameplayStarted);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(GameScene.Body.GetComponent<Bring>().bind);
        Assert.Null(GameObject.Find("Player Drop Intro Shadow"));
        Assert.Equal(Settings.MaxHealth, Settings.CurrentHealth);
        Vector2 landed = BodyAt;
        session.Execute("press D");
        session.Execute("wait 0.3");
        session.Execute("release D");
        Assert.True(BodyAt.x > landed.x + 1f);

        Die();
        Assert.Equal("", session.Execute("button Главное меню"));
        session.Execute("wait 0.1");
        Assert.Equal(GameScene.MenuSceneName, SceneManager.GetActiveScene().name);
        Assert.Null(GameSettings.Instance);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ExitButtonQuitsTheGame()
    {
        SceneManager.LoadScene(GameScene.MenuSceneName);
        session.Execute("wait 0.1");
        Assert.False(session.Ended);
        Assert.Equal("", session.Execute("button Выход"));
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void EventsSoundFootstepsFollowCarryingAndBothScenesPlayMusic()
    {
        session.Execute("wait 1");
        Assert.Equal(new[] { "MusicIntro", "PlayerLanding", "Bind" }, Engine.Sounds.Select(s => s.Name).ToArray());
        AudioSource steps = GameAudioController.Instance.GetComponents<AudioSource>().Single(a => a.loop);

        session.Execute("press D");
        session.Execute("wait 0.5");
        Assert.Equal(1, Count("Footsteps"));
        Assert.True(steps.isPlaying);
        session.Execute("release D");
        session.Execute("wait 0.1");
        Assert.False(steps.isPlaying);
        session.Execute("press D");
        session.Execute("wait 0.1");
        Assert.Equal(2, Count("Footsteps"));

        // A free head flies silently.
        session.Execute("tap Space");
        Assert.Equal(1, Count("Unbind"));
        Assert.False(steps.isPlaying);

        session.Execute("wait 7");
        Assert.Equal(1, Count("MusicLoop"));
        SceneManager.LoadScene(GameScene.MenuSceneName);
        session.Execute("wait 0.1");
        Assert.Equal(1, Count("MenuMusic"));
    }

    /// <summary>
    /// Waits out the drop intro and stops the waves, so the test's own enemies are the only ones.
    /// </summary>
    private void Land()
    {
        session.Execute("wait 1");
        Assert.True(GameSettings.HasGameplayStarted);
        Object.FindAnyObjectByType<SpawnEnemies>().enabled = false;
    }

    private static EnemyHealth Enemy(Vector2 at)
    {
        return Object.Instantiate(GameScene.MeleeEnemyPrefab, at, Quaternion.identity).GetComponent<EnemyHealth>();
    }

    /// <summary>
    /// Enemies far from the dragon, each killed by a hit as any weapon deals it.
    /// </summary>
    private void Kill(int count, Vector2 at)
    {
        for (int i = 0; i < count; i++)
        {
            Enemy(at).TakeDamage(100, EnemyDamageSource.Bullet);
        }

        session.Execute("wait 0.1");
    }

    /// <summary>
    /// A deadly hit, as an enemy lands it, then the death effect until the game-over menu.
    /// </summary>
    private void Die()
    {
        session.Execute("wait 0.6");
        Settings.StartCoroutine(Settings.TakeDamage(1000));
        session.Execute("wait 2");
    }

    /// <summary>
    /// The value shown on the game-over menu's stat card of that name.
    /// </summary>
    private static string Text(string card)
    {
        return GameObject.Find(card).GetComponentsInChildren<TMP_Text>().Last().text;
    }

    /// <summary>
    /// Every upgrade stat and the player's health, to see that a card changed something.
    /// </summary>
    private static string PlayerState()
    {
        return string.Join(";", typeof(PlayerUpgradeStats).GetProperties()
            .Where(p => p.PropertyType.IsValueType).Select(p => p.GetValue(Stats))) + ";" + Settings.MaxHealth;
    }

    private static int Count(string sound)
    {
        return Engine.Sounds.Count(s => s.Name == sound);
    }
}
