using UnityEngine;

public class StartStopParticles : MonoBehaviour {

    public ParticleSystem[] particles;

    public void StartEmission()
    {
        foreach (ParticleSystem ps in particles)
        {
            // Systems already playing are left untouched, so their particles are not restarted.
            if (!ps.isPlaying)
            {
                ps.enableEmission = true;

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
