/*
 * Runs a sentry that, while on, fires a randomly chosen projectile from its ProjectileSpawnPoint
 * child on a repeating schedule. Action toggles it, and Deactivate forces it off with a feedback
 * message. Start restores IsOn from SaveLoad, or from StartsOn when nothing is saved, then starts
 * or stops firing silently. A tap only prints a warning when the player is close enough.
 */
using UnityEngine;

[RequireComponent(typeof(Recordable))]
[RequireComponent(typeof(BoxCollider))]

public class Mask : MonoBehaviour
{
	/// <summary>
	/// Seconds between shots; Start replaces any value below 1 with 3.
	/// </summary>
	public float Interval = 0f;
	/// <summary>
	/// When set, the first shot comes after 2 seconds instead of after Interval.
	/// </summary>
	public bool OneSecondFirstShot = false;
	public bool StartsOn = false;
	public Recordable MyRecordable { get; set; }
	public Transform MyTransform { get; set; }
	public bool IsOn { get; set; }
	private Transform _projectileSpawnPoint = null;
	
	public void Action()
	{
		if (IsOn)
		{
			TurnOff(false);
		}
		else
		{
			TurnOn(false);
		}
	}
	
	public void Deactivate()		
	{
		TurnOff(false);
	}
	
	public void Save()
	{
		SaveLoad.Instance.SaveBool(MyRecordable.GlobalId + ":IsOn", IsOn, string.Empty);
	}

	void Awake()
	{
		MyRecordable = GetComponent<Recordable>();
		MyTransform = transform;
		_projectileSpawnPoint = MyTransform.Find("ProjectileSpawnPoint");
	}
	
	void FireProjectile()
	{
		// The schedule keeps running while the game is paused; this check only skips the shot.
		if (!Global.Instance.GamePaused)
		{
			Transform _newMagicSpell = null;
			// Integer Random.Range excludes its upper bound, so cases 1 to 5 are equally likely.
			switch (UnityEngine.Random.Range(1, 6))
			{
			case 1:
				_newMagicSpell = Instantiate(Resources.Load("Effects/Effect_Projectile_Blindness", typeof(Transform)), _projectileSpawnPoint.position, Quaternion.identity) as Transform;
				Projectile _blindnessProjectile = _newMagicSpell.GetComponent<Projectile>();
				// Blindness, poison and weakness use a fixed base plus the location's power level;
				// for example, power 7 gives 10007 here.
				_blindnessProjectile.Damage = 10000 + Location.Instance.LocationPowerLevel;
				_blindnessProjectile.Effect = "Blindness";
				_blindnessProjectile.Begin(MyTransform);
				break;
			case 2:
				_newMagicSpell = Instantiate(Resources.Load("Effects/Effect_Projectile_Fireball", typeof(Transform)), _projectileSpawnPoint.position, Quaternion.identity) as Transform;
				Projectile _fireballProjectile = _newMagicSpell.GetComponent<Projectile>();
				// Fireball and iceball damage comes from InterfaceResponse, with the location's
				// power level passed for both arguments.
				_fireballProjectile.Damage = InterfaceResponse.Instance.GetFireballDamage(Location.Instance.LocationPowerLevel, Location.Instance.LocationPowerLevel);
				_fireballProjectile.Effect = "Fireball";
				_fireballProjectile.Begin(MyTransform);
				break;
			case 3:
				_newMagicSpell = Instantiate(Resources.Load("Effects/Effect_Projectile_Iceball", typeof(Transform)), _projectileSpawnPoint.position, Quaternion.identity) as Transform;
				Projectile _iceballProjectile = _newMagicSpell.GetComponent<Projectile>();
				_iceballProjectile.Damage = InterfaceResponse.Instance.GetIceballDamage(Location.Instance.LocationPowerLevel, Location.Instance.LocationPowerLevel);
				_iceballProjectile.Effect = "Iceball";
				_iceballProjectile.Begin(MyTransform);
				break;
			case 4:
				_newMagicSpell = Instantiate(Resources.Load("Effects/Effect_Projectile_Poison", typeof(Transform)), _projectileSpawnPoint.position, Quaternion.identity) as Transform;
				Projectile _poisonProjectile = _newMagicSpell.GetComponent<Projectile>();
				_poisonProjectile.Damage = 11000 + Location.Instance.LocationPowerLevel;
				_poisonProjectile.Effect = "Poison";
				_poisonProjectile.Begin(MyTransform);
				break;
			case 5:
				_newMagicSpell = Instantiate(Resources.Load("Effects/Effect_Projectile_Weakness", typeof(Transform)), _projectileSpawnPoint.position, Quaternion.identity) as Transform;
				Projectile _weaknessProjectile = _newMagicSpell.GetComponent<Projectile>();
				_weaknessProjectile.Damage = 12000 + Location.Instance.LocationPowerLevel;
				_weaknessProjectile.Effect = "Weakness";
				_weaknessProjectile.Begin(MyTransform);
				break;
			}
		}
	}

	void OnTap(TapGesture gesture)
	{
		if (!Player.Instance.IsMoving)
		{
			// Reach is measured from the player's position rather than from the tap raycast's hit
			// distance, as the other interactables do.
			if (Vector3.Distance(MyTransform.position, Player.Instance.MyTransform.position) <= Global.TouchDistance)
			{
				Location.Instance.Feedback.Add("The [" + Global.Instance.ColorSecondary + "]Sentry[-] looks extremely threatening.");
			}
		}
	}

	void Start()
	{
		if (SaveLoad.Instance.KeyExistsBool(MyRecordable.GlobalId + ":IsOn")) {
			IsOn = SaveLoad.Instance.LoadBool(MyRecordable.GlobalId + ":IsOn");
		}
		else {
			IsOn = StartsOn;
		}
		
		if (Interval < 1)
		{
			Interval = 3f;
		}
		
		if (IsOn)
		{
			TurnOn(true);
		}
		else
		{
			TurnOff(true);
		}
	}
	
	void TurnOff(bool silent)
	{
		// Cancelling is the only thing that stops the repeating schedule TurnOn created, and it
		// also runs on the silent path from Start.
		CancelInvoke("FireProjectile");
		IsOn = false;
		
		if (!silent)
		{
			Location.Instance.Feedback.Add("A [" + Global.Instance.ColorSecondary + "]Sentry[-] deactivated.");
		}
	}
	
	void TurnOn(bool silent)
	{
		if (OneSecondFirstShot)
		{
			// The first shot comes after 2 seconds, then every Interval seconds; Start has already
			// raised Interval to at least 1.
			InvokeRepeating("FireProjectile", 2, Interval);
		}
		else
		{
			InvokeRepeating("FireProjectile", Interval, Interval);
		}
		IsOn = true;
		
		if (!silent)
		{
			Location.Instance.Feedback.Add("A [" + Global.Instance.ColorSecondary + "]Sentry[-] activated.");
		}
	}
}
