using UnityEngine;

public class StartStopParticles : MonoBehaviour {

    public ParticleSystem[] particles;

    public void StartEmission()
    {
        foreach (ParticleSystem ps in particles)
        {
            // Emission comes back on after StopEmission; only a system that is not playing is
            // started, so live particles are not restarted.
            ps.enableEmission = true;
            if (!ps.isPlaying)
            {
                ps.Play();
            }
            
        }
    }

    public void StopEmission()
    {
        foreach (ParticleSystem ps in particles)
        {
            // Only emission stops; live particles finish their lifetime instead of vanishing.
            ps.enableEmission = false;
        }
    }
}
