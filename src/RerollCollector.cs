/*
 * Turns a particle pickup into reroll currency. Start binds the 2D collider of the object named by
 * forceFieldObjectName as the particle system's first trigger collider. When any particle is
 * inside that trigger, the inside particles are killed, PlayerUpgradeSystem.AddRerolls receives
 * rerollAmount once, a pickup sound plays and the whole object is destroyed. The upgrade system is
 * looked up at Start and again on trigger if it was missing.
 */
using System.Collections.Generic;
using UnityEngine;

public class RerollCollector : MonoBehaviour
{
    [SerializeField]
    private int rerollAmount = 1;
    [SerializeField]
    private string forceFieldObjectName = "Particle System Force Field";

    /// <summary>
    /// Reused across callbacks so GetTriggerParticles fills an existing list instead of a new one
    /// each time.
    /// </summary>
    private readonly List<ParticleSystem.Particle> particles = new List<ParticleSystem.Particle>();
    private ParticleSystem particleSystemSource;
    private PlayerUpgradeSystem upgradeSystem;

    private void Start()
    {
        upgradeSystem = FindAnyObjectByType<PlayerUpgradeSystem>();
        particleSystemSource = GetComponent<ParticleSystem>();

        // If no object has this name or it has no Collider2D, no trigger collider is assigned
        // here.
        GameObject forceFieldObject = GameObject.Find(forceFieldObjectName);
        Collider2D forceFieldCollider = forceFieldObject != null ? forceFieldObject.GetComponent<Collider2D>() : null;

        if (particleSystemSource != null && forceFieldCollider != null)
        {
            // Slot 0 is overwritten, replacing any collider already set in that slot on the
            // trigger module.
            particleSystemSource.trigger.SetCollider(0, forceFieldCollider);
        }
    }

    private void OnParticleTrigger()
    {
        if (particleSystemSource == null)
        {
            return;
        }

        // Only particles currently inside the trigger are fetched; the count is how many entries
        // are valid this call.
        int triggeredParticleCount = particleSystemSource.GetTriggerParticles(ParticleSystemTriggerEventType.Inside, particles);
        if (triggeredParticleCount <= 0)
        {
            return;
        }

        for (int i = 0; i < triggeredParticleCount; i++)
        {
            ParticleSystem.Particle particle = particles[i];
            // Particle is a struct, so it is copied, its lifetime zeroed, then stored back for the
            // particle to disappear.
            particle.remainingLifetime = 0f;
            particles[i] = particle;
        }

        // The changes apply only once the modified list is handed back to the system.
        particleSystemSource.SetTriggerParticles(ParticleSystemTriggerEventType.Inside, particles);

        if (upgradeSystem == null)
        {
            upgradeSystem = FindAnyObjectByType<PlayerUpgradeSystem>();
        }

        if (upgradeSystem != null)
        {
            // The award is given once per collected object, not per particle: five particles
            // inside still yield rerollAmount once.
            upgradeSystem.AddRerolls(rerollAmount);
        }

        GameAudioController.PlaySound(GameSoundId.RerollPickup);
        // The sound and destroy run even when no upgrade system exists, so the pickup is consumed
        // without a reward in that case.
        Destroy(gameObject);
    }
}
