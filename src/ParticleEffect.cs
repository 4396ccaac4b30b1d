/*
 * Turns its GameObject off once the attached ParticleSystem stops, checking once per frame after
 * each enable.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ParticleEffect : MonoBehaviour
{
	private ParticleSystem particle;

	public ParticleEffect() : base()
	{
	}

	private void Awake()
	{
		this.particle = base.GetComponent<ParticleSystem>();
	}

	private void OnEnable()
	{
		base.StartCoroutine(this.StartParticle());
	}

	private IEnumerator StartParticle()
	{
		// If the system is not playing when enabled, the object is deactivated at once.
		while (this.particle.isPlaying)
		{
			yield return null;
		}
		base.gameObject.SetActive(false);
		yield break;
	}
}
