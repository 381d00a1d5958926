using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Timed show/hide and fade helpers for effects and UI: switching objects on or off after a
/// delay (with or without a fade of their colours), starting and stopping particle systems, and
/// tweening sprite, image, canvas-group and material values. Every change can wait a delay
/// first; a newer request for the same object (or the same sprite, particle system or renderer)
/// takes over from an older one that is still waiting or running.
/// </summary>
public class myTween : Singleton<myTween>
{
	/// <summary>Seconds ActivateFade takes to fade an object in or out.</summary>
	private const float ActivateFadeTime = 0.25f;

	/// <summary>Durations up to this are applied at once.</summary>
	private const float InstantTime = 0.0011f;

	/// <summary>Greyscale amount of the game's sprite materials: 0 in full colour, 1 grey.</summary>
	private const string SaturationProperty = "_EffectAmount";

	private const string EmissionProperty = "_EmissionColor";

	/// <summary>Who owns each target, per kind of change; the newest request wins.</summary>
	private class Channel
	{
		private readonly Dictionary<UnityEngine.Object, int> owners = new Dictionary<UnityEngine.Object, int>();
		private static int serial;

		public int Claim(UnityEngine.Object target)
		{
			int id = ++serial;
			owners[target] = id;
			return id;
		}

		public bool Owns(UnityEngine.Object target, int id)
		{
			int owner;
			return target != null && owners.TryGetValue(target, out owner) && owner == id;
		}

		public void Release(UnityEngine.Object target, int id)
		{
			int owner;
			if (owners.TryGetValue(target, out owner) && owner == id)
			{
				owners.Remove(target);
			}
		}
	}

	/// <summary>A colour that can be faded: a sprite, UI graphic, text mesh or material colour.</summary>
	private class Tint
	{
		public UnityEngine.Object target;
		public Func<Color> get;
		public Action<Color> set;
	}

	private readonly Channel activation = new Channel();
	private readonly Channel colours = new Channel();
	private readonly Channel particles = new Channel();
	private readonly Channel saturationTweens = new Channel();
	private readonly Channel emissionTweens = new Channel();
	private readonly Channel canvasGroups = new Channel();

	/// <summary>Full alpha of colours that ActivateFade is fading, kept until the fade ends.</summary>
	private readonly Dictionary<UnityEngine.Object, float> fullAlpha = new Dictionary<UnityEngine.Object, float>();

	/// <summary>Sets the object active or inactive once the delay has passed.</summary>
	public void Activate(GameObject go, bool active, float delay)
	{
		if (go == null)
		{
			return;
		}
		int id = activation.Claim(go);
		StartCoroutine(Run(delay, 0f, () =>
		{
			if (!activation.Owns(go, id))
			{
				return false;
			}
			go.SetActive(active);
			activation.Release(go, id);
			return false;
		}, null, null));
	}

	/// <summary>
	/// After the delay, shows the object (active first, then its colours fade in from clear) or
	/// hides it (colours fade out, then inactive, colours put back for the next time it is shown).
	/// With particles, its particle systems are started or stopped with it.
	/// </summary>
	public void ActivateFade(GameObject go, bool show, float delay = 0f, bool withParticles = true)
	{
		if (go == null)
		{
			return;
		}
		int id = activation.Claim(go);
		List<Tint> tints = null;
		float[] from = null;
		float[] to = null;
		StartCoroutine(Run(delay, ActivateFadeTime, () =>
		{
			if (!activation.Owns(go, id))
			{
				return false;
			}
			if (!show && !go.activeSelf)
			{
				activation.Release(go, id);
				return false;
			}
			bool wasActive = go.activeSelf;
			tints = Tints(go, true);
			from = new float[tints.Count];
			to = new float[tints.Count];
			for (int i = 0; i < tints.Count; i++)
			{
				float full;
				if (!fullAlpha.TryGetValue(tints[i].target, out full))
				{
					full = tints[i].get().a;
					fullAlpha[tints[i].target] = full;
				}
				from[i] = show && !wasActive ? 0f : tints[i].get().a;
				to[i] = show ? full : 0f;
				SetAlpha(tints[i], from[i]);
			}
			if (show)
			{
				go.SetActive(true);
			}
			if (withParticles)
			{
				SetParticles(go, show, ActivateFadeTime);
			}
			return true;
		}, t =>
		{
			if (!activation.Owns(go, id))
			{
				return;
			}
			for (int i = 0; i < tints.Count; i++)
			{
				if (tints[i].target != null)
				{
					SetAlpha(tints[i], Mathf.Lerp(from[i], to[i], t));
				}
			}
		}, () =>
		{
			if (!activation.Owns(go, id))
			{
				return;
			}
			if (!show)
			{
				go.SetActive(false);
			}
			foreach (Tint tint in tints)
			{
				float full;
				if (fullAlpha.TryGetValue(tint.target, out full))
				{
					if (tint.target != null)
					{
						SetAlpha(tint, full);
					}
					fullAlpha.Remove(tint.target);
				}
			}
			activation.Release(go, id);
		}));
	}

	/// <summary>
	/// After the delay, starts the particle systems of the object and its children, or stops
	/// their emission and, fadeTime later, stops them once the live particles have died away.
	/// </summary>
	public void ActivateParticleSystem(GameObject go, bool on, float delay = 0f, float fadeTime = 0.5f)
	{
		if (go == null)
		{
			return;
		}
		ParticleSystem[] systems = go.GetComponentsInChildren<ParticleSystem>(true);
		int[] ids = new int[systems.Length];
		for (int i = 0; i < systems.Length; i++)
		{
			ids[i] = particles.Claim(systems[i]);
		}
		StartCoroutine(Run(delay, 0f, () =>
		{
			for (int i = 0; i < systems.Length; i++)
			{
				if (particles.Owns(systems[i], ids[i]))
				{
					StartCoroutine(SwitchParticles(systems[i], ids[i], on, fadeTime));
				}
			}
			return false;
		}, null, null));
	}

	/// <summary>Starts or stops the particle systems of the object and its children at once.</summary>
	public void ActivateParticleSystemDirect(GameObject go, bool on = true)
	{
		if (go == null)
		{
			return;
		}
		foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
		{
			int id = particles.Claim(ps);
			ps.enableEmission = on;
			if (on)
			{
				ps.Play();
			}
			else
			{
				ps.Stop();
			}
			particles.Release(ps, id);
		}
	}

	/// <summary>Fades the alpha of the sprites, UI graphics and text meshes of the object and its children.</summary>
	public void SpriteAlphaFade(GameObject go, float alpha, float time, float delay = 0f)
	{
		FadeTints(go, time, delay, c => new Color(c.r, c.g, c.b, alpha));
	}

	/// <summary>Fades the colour of the sprites, UI graphics and text meshes of the object and its children.</summary>
	public void SpriteColorFade(GameObject go, Color color, float time, float delay)
	{
		FadeTints(go, time, delay, c => color);
	}

	/// <summary>Fades the colour of the object's UI images.</summary>
	public void ImageColorFade(GameObject go, Color color, float time)
	{
		if (go == null)
		{
			return;
		}
		List<Tint> tints = new List<Tint>();
		foreach (Image image in go.GetComponents<Image>())
		{
			Image img = image;
			tints.Add(new Tint { target = img, get = () => img.color, set = c => img.color = c });
		}
		FadeTints(tints, time, 0f, c => color);
	}

	/// <summary>Fades the alpha of the object's canvas group.</summary>
	public void CanvasGroupAlphaFade(GameObject go, float alpha, float time, float delay)
	{
		CanvasGroup group = go != null ? go.GetComponent<CanvasGroup>() : null;
		if (group == null)
		{
			return;
		}
		int id = canvasGroups.Claim(group);
		float from = 0f;
		StartCoroutine(Run(delay, time, () =>
		{
			if (!canvasGroups.Owns(group, id))
			{
				return false;
			}
			from = group.alpha;
			return true;
		}, t =>
		{
			if (canvasGroups.Owns(group, id))
			{
				group.alpha = Mathf.Lerp(from, alpha, t);
			}
		}, () => canvasGroups.Release(group, id)));
	}

	/// <summary>
	/// Fades the colour saturation of every renderer of the object and its children (1 full
	/// colour, 0 grey) through their materials' greyscale amount.
	/// </summary>
	public void FadeSaturation(GameObject go, float saturation, float time, float delay)
	{
		float grey = 1f - saturation;
		FadeMaterials(go, saturationTweens, time, delay, false,
			m => new Vector4(m.GetFloat(SaturationProperty), 0f, 0f, 0f),
			(m, v) => m.SetFloat(SaturationProperty, v.x),
			new Vector4(grey, 0f, 0f, 0f));
	}

	/// <summary>Fades the emission colour (glow) of the renderers of the object and its children to the given rgb.</summary>
	public void FadeEmissive(GameObject go, Vector3 rgb, float time, float delay)
	{
		FadeMaterials(go, emissionTweens, time, delay, true,
			m =>
			{
				Color c = m.GetColor(EmissionProperty);
				return new Vector4(c.r, c.g, c.b, c.a);
			},
			(m, v) => m.SetColor(EmissionProperty, new Color(v.x, v.y, v.z, v.w)),
			new Vector4(rgb.x, rgb.y, rgb.z, 1f));
	}

	/// <summary>
	/// Waits the delay, then calls begin (which says whether to go on), then step with the
	/// progress 0-1 each frame for time seconds, then end. Parts with nothing to wait for run at
	/// once, so a zero delay and zero time change things before the call returns.
	/// </summary>
	private IEnumerator Run(float delay, float time, Func<bool> begin, Action<float> step, Action end)
	{
		if (delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		if (!begin())
		{
			yield break;
		}
		if (time > InstantTime)
		{
			float elapsed = 0f;
			while (elapsed < time)
			{
				step(elapsed / time);
				yield return null;
				elapsed += Time.deltaTime;
			}
		}
		step(1f);
		end();
	}

	private IEnumerator SwitchParticles(ParticleSystem ps, int id, bool on, float fadeTime)
	{
		ps.enableEmission = on;
		if (on)
		{
			ps.Play();
			particles.Release(ps, id);
			yield break;
		}
		if (fadeTime > 0f)
		{
			yield return new WaitForSeconds(fadeTime);
		}
		if (particles.Owns(ps, id))
		{
			ps.Stop();
			particles.Release(ps, id);
		}
	}

	/// <summary>Starts or stops, through the particle channel, the particle systems under the object.</summary>
	private void SetParticles(GameObject go, bool on, float fadeTime)
	{
		foreach (ParticleSystem ps in go.GetComponentsInChildren<ParticleSystem>(true))
		{
			StartCoroutine(SwitchParticles(ps, particles.Claim(ps), on, fadeTime));
		}
	}

	private void FadeTints(GameObject go, float time, float delay, Func<Color, Color> target)
	{
		if (go == null)
		{
			return;
		}
		FadeTints(Tints(go, false), time, delay, target);
	}

	private void FadeTints(List<Tint> tints, float time, float delay, Func<Color, Color> target)
	{
		int[] ids = new int[tints.Count];
		Color[] from = new Color[tints.Count];
		Color[] to = new Color[tints.Count];
		for (int i = 0; i < tints.Count; i++)
		{
			ids[i] = colours.Claim(tints[i].target);
		}
		StartCoroutine(Run(delay, time, () =>
		{
			bool any = false;
			for (int i = 0; i < tints.Count; i++)
			{
				if (colours.Owns(tints[i].target, ids[i]))
				{
					from[i] = tints[i].get();
					to[i] = target(from[i]);
					any = true;
				}
			}
			return any;
		}, t =>
		{
			for (int i = 0; i < tints.Count; i++)
			{
				if (colours.Owns(tints[i].target, ids[i]))
				{
					tints[i].set(Color.Lerp(from[i], to[i], t));
				}
			}
		}, () =>
		{
			for (int i = 0; i < tints.Count; i++)
			{
				colours.Release(tints[i].target, ids[i]);
			}
		}));
	}

	/// <summary>Tweens a material value (packed in a Vector4) on every renderer under the object.</summary>
	private void FadeMaterials(GameObject go, Channel channel, float time, float delay, bool skipParticles,
		Func<Material, Vector4> get, Action<Material, Vector4> set, Vector4 target)
	{
		if (go == null)
		{
			return;
		}
		List<Renderer> renderers = new List<Renderer>();
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
		{
			if (!skipParticles || !(r is ParticleSystemRenderer))
			{
				renderers.Add(r);
			}
		}
		int[] ids = new int[renderers.Count];
		Vector4[][] from = new Vector4[renderers.Count][];
		for (int i = 0; i < renderers.Count; i++)
		{
			ids[i] = channel.Claim(renderers[i]);
		}
		StartCoroutine(Run(delay, time, () =>
		{
			bool any = false;
			for (int i = 0; i < renderers.Count; i++)
			{
				if (channel.Owns(renderers[i], ids[i]))
				{
					Material[] materials = renderers[i].materials;
					from[i] = new Vector4[materials.Length];
					for (int m = 0; m < materials.Length; m++)
					{
						from[i][m] = get(materials[m]);
					}
					any = true;
				}
			}
			return any;
		}, t =>
		{
			for (int i = 0; i < renderers.Count; i++)
			{
				if (channel.Owns(renderers[i], ids[i]))
				{
					Material[] materials = renderers[i].materials;
					for (int m = 0; m < materials.Length && m < from[i].Length; m++)
					{
						set(materials[m], Vector4.Lerp(from[i][m], target, t));
					}
				}
			}
		}, () =>
		{
			for (int i = 0; i < renderers.Count; i++)
			{
				channel.Release(renderers[i], ids[i]);
			}
		}));
	}

	private static void SetAlpha(Tint tint, float alpha)
	{
		Color c = tint.get();
		c.a = alpha;
		tint.set(c);
	}

	/// <summary>
	/// The colours under the object, inactive parts included: sprites, UI graphics and text
	/// meshes, and with meshes also the material colour of the other renderers (not particles).
	/// </summary>
	private static List<Tint> Tints(GameObject go, bool meshes)
	{
		List<Tint> tints = new List<Tint>();
		foreach (SpriteRenderer sprite in go.GetComponentsInChildren<SpriteRenderer>(true))
		{
			SpriteRenderer s = sprite;
			tints.Add(new Tint { target = s, get = () => s.color, set = c => s.color = c });
		}
		foreach (Graphic graphic in go.GetComponentsInChildren<Graphic>(true))
		{
			Graphic g = graphic;
			tints.Add(new Tint { target = g, get = () => g.color, set = c => g.color = c });
		}
		foreach (TextMesh text in go.GetComponentsInChildren<TextMesh>(true))
		{
			TextMesh tm = text;
			tints.Add(new Tint { target = tm, get = () => tm.color, set = c => tm.color = c });
		}
		if (meshes)
		{
			foreach (Renderer renderer in go.GetComponentsInChildren<Renderer>(true))
			{
				Renderer r = renderer;
				if (r is SpriteRenderer || r is ParticleSystemRenderer || r.GetComponent<TextMesh>() != null)
				{
					continue;
				}
				tints.Add(new Tint { target = r, get = () => r.material.color, set = c => r.material.color = c });
			}
		}
		return tints;
	}
}
