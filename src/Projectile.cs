/*
 * A physics projectile that Begin launches and that calls SelfDestruct on its first hit against a
 * collider outside its ignored tags. At launch and at impact it plays a sound, but only when the
 * player is within Global.AudioOcclusionMedium, with two values drawn between
 * Global.AudioVariationLowThreshold and 1. SelfDestruct spawns the explosion named by Effect,
 * turns off any child light and particles, and destroys the object. Awake must run before Begin,
 * because Begin reads the cached rigidbody and transform.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(SphereCollider))]

public class Projectile : MonoBehaviour
{
	// Declarations
	public int ProjectileForce = 100;
	
	private Rigidbody _myRigidbody;
	private Transform _myTransform;
	
	public string SoundEnd = "FireballBurst";
	public string SoundStart = "FireballFire";
	
	// Accessors
	public int Damage
	{
		get;
		set;
	}
	
	public string Effect
	{
		get;
		set;
	}
	
	//  Methods
	public void Begin (Transform forceDirection)
	{
		if (Vector3.Distance(Player.Instance.MyTransform.position, _myTransform.position) <= Global.AudioOcclusionMedium)
			SoundManager.PlaySFX(SoundStart, false, 0, Random.Range(Global.AudioVariationLowThreshold, 1.0f), Random.Range(Global.AudioVariationLowThreshold, 1.0f), _myTransform.position);
	
		// The force is the launcher's forward vector times ProjectileForce, so a unit forward and
		// the default 100 give a force of magnitude 100 in AddForce's default mode.
		_myRigidbody.AddForce (forceDirection.forward * ProjectileForce);
	}
	
	public void SelfDestruct ()
	{
		if (Vector3.Distance(Player.Instance.MyTransform.position, _myTransform.position) <= Global.AudioOcclusionMedium)
			SoundManager.PlaySFX(SoundEnd, false, 0, Random.Range(Global.AudioVariationLowThreshold, 1.0f), Random.Range(Global.AudioVariationLowThreshold, 1.0f), _myTransform.position);
	
		// The prefab path is "Effects/Effect_Explosion_" followed by Effect, so an Effect of
		// "Fire" loads "Effects/Effect_Explosion_Fire".
		Transform explosion = Instantiate(Resources.Load(string.Format("{0}{1}", "Effects/Effect_Explosion_", Effect), typeof(Transform)), _myTransform.position, Quaternion.identity) as Transform;
		explosion.position = _myTransform.position;
		
		// GetComponentInChildren also searches this object itself, and a missing light is skipped.
		Light bombLight = _myTransform.GetComponentInChildren<Light>();
		if (bombLight)
			bombLight.enabled = false;
	
		Global.Instance.ParticlesOff(_myTransform);
		
		Destroy (this.gameObject);
	}
	
	//  Messages
	void Awake ()
	{
		_myTransform = transform;
		_myRigidbody = GetComponent(typeof(Rigidbody)) as Rigidbody;
	}
	
	void OnCollisionEnter (Collision collision)
	{
		// A hit on any of these five tags leaves the projectile alive and flying; a hit on
		// anything else destroys it.
		if (collision.collider.tag != "Player" &&
		    collision.collider.tag != "Monster" &&
		    collision.collider.tag != "Spears" &&
		    collision.collider.tag != "Shaft" &&
		    collision.collider.tag != "Barrier")
		{
			SelfDestruct ();
		}
	}
}
