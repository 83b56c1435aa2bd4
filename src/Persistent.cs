/*
 * Keeps its game object alive across scene loads.
 */
using UnityEngine;

public class Persistent : MonoBehaviour
{
	private void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}
}
