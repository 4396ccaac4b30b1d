/*
 * Moves this particle system's renderer into the "Front" sorting layer at order 2 when it starts.
 */
using UnityEngine; 

public class SortingLayer : MonoBehaviour
{
	
	void Start ()
	{
		GetComponent<ParticleSystem> ().GetComponent<Renderer>().sortingLayerName = "Front";
		GetComponent<ParticleSystem> ().GetComponent<Renderer>().sortingOrder = 2;
	}
}
