using UnityEngine;

/// <summary>
/// Methods here are meant to be called in sequence from animation events during the prize reveal.
/// </summary>
public class SpawnEffect : MonoBehaviour {

	//===================visible properties====================


	public Transform effectSpawner; // the effectspawner is a a transform for pinning where the effect explossion appear.
	public Transform smallEffectSpawner; // the effectspawner is a a transform for pinning where the effect explossion appear.

	public GameObject messageBox; //the messagebox that we want to have

	public ParticleSystem flashLight; // the flashlight particles
	public ParticleSystem boxParticles; // the boxparticles.
	public ParticleSystem lightObject; // the morado light on the prize
	public GameObject explosionEffect; // the explossion effecct


	public GameObject dustFromBags; // the dust from the bag.

	public void ActivateMessage ()
	{
		messageBox.SetActive(true); //activte the message box
	
	}

	public void ActivateBoxParticles ()
	{
		boxParticles.gameObject.SetActive(true); //activate theboxparticles
		boxParticles.Play();
		
	}

	/// <summary>
	/// The object is switched off before Stop, so the particles vanish at once instead of fading
	/// out.
	/// </summary>
	public void DeactivadeBoxParticles ()
	{
		boxParticles.gameObject.SetActive(false); //deactivate theboxparticles
		boxParticles.Stop();

	}

	public void ActivateFlashLight ()
	{
		flashLight.gameObject.SetActive(true);
		flashLight.Play();

	}

	/// <summary>
	/// The explosion is parented to this object so it moves and is cleaned up with the effect.
	/// </summary>
	public void Spawning ()
	{
		GameObject clone = Instantiate(explosionEffect,effectSpawner.position,Quaternion.identity) as GameObject; //spawns the explossion effect

		clone.transform.parent = this.transform;
	}

	public void LightObjectEnable ()
	{
		lightObject.gameObject.SetActive(true);
		lightObject.Play();
	}

	public void PlayWandSound ()
	{
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.wheel_stop_on_prize, false, 1f);
	}

	public void PlayExplosionSound1 ()
	{
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.wheel_prize_explosion, false, 1f);
	}

	public void PlayExplosionSound2 ()
	{
		Singleton<AudioManager>.Instance.PlaySfx(AudioManager.SoundList.wheel_show_prize, false, 1f);
	}


	public void SmallEffects()
	{
		GameObject clones = Instantiate(dustFromBags,smallEffectSpawner.position,Quaternion.identity) as GameObject;
		clones.transform.parent = this.transform;
	}

	/// <summary>
	/// Removes only the first object tagged Explosion; with none found, Destroy receives null.
	/// </summary>
	public void DestroyEffect ()
	{
		lightObject.gameObject.SetActive(false);
		lightObject.Stop();

		GameObject explosion = GameObject.FindGameObjectWithTag("Explosion");

		Destroy(explosion);
	}
}
