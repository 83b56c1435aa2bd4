/*
 * Drives a first-person party that steps one unit at a time and turns in quarter or half turns.
 * Move, Turn, AboutFace and ToggleLook are coroutines that set IsMoving while they animate over
 * frames, and each refuses to start while it is set. Facing holds N, E, S or W; the turns update
 * it and push it to the compass sprite. Rays of one unit against the Obstacle and Monster layers
 * decide whether a step is possible. Projectile hits apply damage or statuses to the Party, and
 * Save writes the facing, position and scene name.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(CapsuleCollider))]
public class Player : MonoBehaviour
{
	/// <summary>
	/// This is progress per second in the step loop. The loop runs until the counter passes 1.4,
	/// about 0.56 s at 2.5, and SmoothStep clamps values past 1, so the last frames hold the end
	/// position.
	/// </summary>
	private const float _moveSpeed = 2.5f;
	private const float _stepPauseDuration = 0.4f;
	/// <summary>
	/// Plays the same role for Turn, AboutFace and ToggleLook: 1.4 / 4 gives about 0.35 s per
	/// animation.
	/// </summary>
	private const float _turnSpeed = 4f;

	/// <summary>
	/// Set by ToggleLook; Move refuses to step while it is true.
	/// </summary>
	private bool _isLookingDown;
	private CapsuleCollider _myCapsuleCollider;
	private Light _myLight;
	private Transform _playerProbe;
	private Torch[] _torches;

	private static Player _privateInstance = null;
	
	/// <summary>
	/// Looks the Player up with FindObjectOfType on first use and caches it. While none exists,
	/// each access returns null and searches again.
	/// </summary>
	public static Player Instance
	{
		get
		{
			if(_privateInstance == null)
			{
				_privateInstance = (Player)FindObjectOfType(typeof(Player));
			}
			
			return _privateInstance;
		}
	}

	public int ActiveItemIndex
	{
		get;
		set;
	}

	public Block CarriedBlock
	{
		get;
		set;
	}

	public string Facing
	{
		get;
		set;
	}

	public bool IsInCombat
	{
		get;
		set;
	}

	public bool IsMoving
	{
		get;
		set;
	}

	public bool LanternOn
	{
		get;
		set;
	}

	public Transform MyTransform
	{
		get;
		set;
	}

	public Transform ProjectileSpawnPointLeft
	{
		get;
		set;
	}

	public Transform ProjectileSpawnPointRight
	{
		get;
		set;
	}

	public Transform WeaponSlashSpawnPoint
	{
		get;
		set;
	}

	public IEnumerator AboutFace()
	{
		// The -180 and +180 branches below cover both values of turnRight, so the spin direction is
		// random and the heading ends up the same.
		if(IsMoving == false && Global.Instance.LockForwardMovementOnly == false)
		{
			IsMoving = true;
			
			// Angles are lerped as plain Euler numbers. From a yaw of 90 the end is -90 or 270, so
			// the view swings through 180 degrees one way or the other.
			Vector3 startRotation = MyTransform.localEulerAngles;
			Vector3 endRotation = Vector3.zero;
			
			bool turnRight = Utility.FiftyFifty();

			if(turnRight == false)
			{
				endRotation = new Vector3(MyTransform.localEulerAngles.x, MyTransform.localEulerAngles.y - 180f, MyTransform.localEulerAngles.z);
			}
			else if(turnRight == true)
			{
				endRotation = new Vector3(MyTransform.localEulerAngles.x, MyTransform.localEulerAngles.y + 180f, MyTransform.localEulerAngles.z);
			}

			// Facing flips to the opposite heading; any other value is left as it is.
			switch(Facing)
			{
				case "N":
					Facing = "S";
					break;
				case "E":
					Facing = "W";
					break;
				case "S":
					Facing = "N";
					break;
				case "W":
					Facing = "E";
					break;
			}

			InterfaceResponse.Instance.UpdateCompassSprite(Facing);
			
			float movementDuration = 0f;

			while(movementDuration <= 1.4f)
			{
				movementDuration += Time.deltaTime * _turnSpeed;
				MyTransform.localEulerAngles = Vector3.Lerp(startRotation, endRotation, Mathf.SmoothStep(0f, 1f, movementDuration));
				
				yield return null;
			}
			
			IsMoving = false;
		}
		
		yield return 0;
	}

	/// <summary>
	/// The light is only shaken while the lantern is on. Either punch ends by calling
	/// ResetTorchPosition on this object, which puts the light back at its resting local position.
	/// </summary>
	public void BumpTorch()
	{
		if(LanternOn)
		{
			if(Utility.FiftyFifty())
			{
				iTween.PunchPosition(_myLight.gameObject, iTween.Hash("x", -0.3f, "time", 2f, "oncomplete", "ResetTorchPosition", "oncompletetarget", gameObject));
			}
			else
			{
				iTween.PunchPosition(_myLight.gameObject, iTween.Hash("y", -0.2f, "time", 1.5f, "oncomplete", "ResetTorchPosition", "oncompletetarget", gameObject));
			}
		}
	}

	/// <summary>
	/// Turn and AboutFace change Facing when they run; the heading set here after them is the same.
	/// Nothing turns, and the heading stays, while the party moves or may only move forward.
	/// </summary>
	public void FaceEast()
	{
		if(Facing != "E" && IsMoving == false && Global.Instance.LockForwardMovementOnly == false)
		{
			switch(Facing)
			{
				case "N":
					StartCoroutine(Turn("Right"));
					break;
				case "S":
					StartCoroutine(Turn("Left"));
					break;
				case "W":
					StartCoroutine(AboutFace());
					break;
			}

			Facing = "E";
		}
	}
	
	/// <summary>
	/// Uses the same guards as FaceEast: a neighbouring heading gets a quarter turn and the
	/// opposite heading gets an AboutFace.
	/// </summary>
	public void FaceNorth()
	{
		if(Facing != "N" && IsMoving == false && Global.Instance.LockForwardMovementOnly == false)
		{
			switch(Facing)
			{
				case "E":
					StartCoroutine(Turn("Left"));
					break;
				case "S":
					StartCoroutine(AboutFace());
					break;
				case "W":
					StartCoroutine(Turn("Right"));
					break;
			}
			
			Facing = "N";
		}
	}
	
	public void FaceSouth()
	{
		if(Facing != "S" && IsMoving == false && Global.Instance.LockForwardMovementOnly == false)
		{
			switch(Facing)
			{
				case "N":
					StartCoroutine(AboutFace());
					break;
				case "E":
					StartCoroutine(Turn("Right"));
					break;
				case "W":
					StartCoroutine(Turn("Left"));
					break;
			}
			
			Facing = "S";
		}
	}
	
	public void FaceWest()
	{
		if(Facing != "W" && IsMoving == false && Global.Instance.LockForwardMovementOnly == false)
		{
			switch(Facing)
			{
				case "N":
					StartCoroutine(Turn("Left"));
					break;
				case "E":
					StartCoroutine(AboutFace());
					break;
				case "S":
					StartCoroutine(Turn("Right"));
					break;
			}
			
			Facing = "W";
		}
	}

	public void Fall()
	{
		// Tweens this object down to a y of -0.5 over half a second and deals Global.FallingDamage
		// to the Party at once, without waiting for the tween.
		iTween.MoveTo(gameObject, iTween.Hash("y", -0.5f, "time", 0.5f, "easetype", iTween.EaseType.easeInOutQuad));
		Party.Instance.LoseHP(Global.FallingDamage, "Falling", -1);
	}

	public void ForceLookingUp()
	{
		// ToggleLook only flips the view when nothing is moving, so this call has no effect while
		// a step or turn runs.
		if(_isLookingDown)
		{
			StartCoroutine(ToggleLook());
		}
	}

	public void FovReset()
	{
		// Both methods tween the main camera's field of view over 0.25 s; FovReset returns it to
		// 75 and FovZoom defaults to 95.
		TweenFOV.Begin(Camera.main.gameObject, 0.25f, 75f);
	}

	public void FovZoom(float newFov = 95f)
	{
		TweenFOV.Begin(Camera.main.gameObject, 0.25f, newFov);
	}

	public IEnumerator Move(string direction)
	{
		// Guards: no other motion, not looking down, and the Party allowing movement. Otherwise
		// the coroutine just yields once.
		if(IsMoving == false && _isLookingDown == false && Party.Instance.PartyCanMove())
		{
			IsMoving = true;
			
			// Bit mask of the two named layers, used by the one-unit obstacle rays below.
			LayerMask maskObstacleOrMonster = (1 << LayerMask.NameToLayer("Obstacle")) | (1 << LayerMask.NameToLayer("Monster"));
			
			Vector3 startPosition = MyTransform.position;
			Vector3 endPosition = Vector3.zero;
			
			bool movementPossible = false;
			
			if(direction == "Forward")
			{
				bool cantDo = false;
				
				// While a block is carried, a ray over all layers from the player's own position
				// rejects the step if anything named Stairs, Ladder or Teleporter lies within one
				// unit. Each such hit plays the sound and adds its own message.
				if(Instance.CarriedBlock != null)
				{
					RaycastHit[] allHits = Physics.RaycastAll(Instance.MyTransform.position, MyTransform.forward, 1);
					
					if(allHits.Length > 0)
					{
						for(int i = 0; i < allHits.Length; i++)
						{
							if(allHits[i].collider.name.Contains("Stairs") || allHits[i].collider.name.Contains("Ladder") || allHits[i].collider.name.Contains("Teleporter"))
							{
								SoundManager.PlaySFX("Negative", false, 0, 1, 1, Instance.MyTransform.position);
								Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] cannot do that while carrying a [{1}]Block[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
								
								cantDo = true;
							}
						}
					}
				}
				
				if(cantDo == false)
				{
					RaycastHit hit;
					
					// The ray is cast at a height of 0.5 toward the neighbouring cell. With no
					// obstacle or monster in the way, the target is one unit forward; a stairs hit
					// triggers its Action instead of a step.
					if(!Physics.Raycast(new Vector3(MyTransform.position.x, 0.5f, MyTransform.position.z), MyTransform.forward, out hit, 1, maskObstacleOrMonster))
					{
						endPosition = MyTransform.position + MyTransform.forward * 1;
						movementPossible = true;
					}
					else if(hit.collider.name.Contains("Stairs"))
					{
						// No step follows, so IsMoving is cleared at the end of Move as usual.
						hit.collider.gameObject.GetComponent<Stairs>().Action();
					}
				}
			}
			else if(direction == "Backward")
			{
				bool cantDo = false;
				
				if(Instance.CarriedBlock != null)
				{
					RaycastHit[] allHits = Physics.RaycastAll(Instance.MyTransform.position, -MyTransform.forward, 1);
					
					if(allHits.Length > 0)
					{
						for(int i = 0; i < allHits.Length; i++)
						{
							if(allHits[i].collider.name.Contains("Stairs") || allHits[i].collider.name.Contains("Ladder") || allHits[i].collider.name.Contains("Teleporter"))
							{
								SoundManager.PlaySFX("Negative", false, 0, 1, 1, Instance.MyTransform.position);
								Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] cannot do that while carrying a [{1}]Block[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
								
								cantDo = true;
							}
						}
					}
				}
				
				if(cantDo == false)
				{
					RaycastHit hit;
					
					if(!Physics.Raycast(new Vector3(MyTransform.position.x, 0.5f, MyTransform.position.z), -MyTransform.forward, out hit, 1, maskObstacleOrMonster))
					{
						endPosition = MyTransform.position - MyTransform.forward * 1;
						movementPossible = true;
					}
					else if(hit.collider.name.Contains("Stairs"))
					{
						// Cleared first because AboutFace does nothing while IsMoving is true.
						IsMoving = false;
						StartCoroutine(Instance.AboutFace());
						hit.collider.gameObject.GetComponent<Stairs>().Action();
						// The turn clears IsMoving when it ends.
						yield break;
					}
				}
			}
			else if(direction == "Left")
			{
				bool cantDo = false;
				
				if(Instance.CarriedBlock != null)
				{
					RaycastHit[] allHits = Physics.RaycastAll(Instance.MyTransform.position, -MyTransform.right, 1);
					
					if(allHits.Length > 0)
					{
						for(int i = 0; i < allHits.Length; i++)
						{
							if(allHits[i].collider.name.Contains("Stairs") || allHits[i].collider.name.Contains("Ladder") || allHits[i].collider.name.Contains("Teleporter"))
							{
								SoundManager.PlaySFX("Negative", false, 0, 1, 1, Instance.MyTransform.position);
								Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] cannot do that while carrying a [{1}]Block[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
								
								cantDo = true;
							}
						}
					}
				}
				
				if(cantDo == false)
				{
					RaycastHit hit;
					
					if(!Physics.Raycast(new Vector3(MyTransform.position.x, 0.5f, MyTransform.position.z), -MyTransform.right, out hit, 1, maskObstacleOrMonster))
					{
						endPosition = MyTransform.position - MyTransform.right * 1;
						movementPossible = true;
					}
					else if(hit.collider.name.Contains("Stairs"))
					{
						// Cleared so Turn can start; a blocked left step onto stairs turns the
						// party left before the stairs act.
						IsMoving = false;
						StartCoroutine(Instance.Turn("Left"));
						hit.collider.gameObject.GetComponent<Stairs>().Action();
						// The turn clears IsMoving when it ends.
						yield break;
					}
				}
			}
			else if(direction == "Right")
			{
				bool cantDo = false;
				
				if(Instance.CarriedBlock != null)
				{
					RaycastHit[] allHits = Physics.RaycastAll(Instance.MyTransform.position, MyTransform.right, 1);
					
					if(allHits.Length > 0)
					{
						for(int i = 0; i < allHits.Length; i++)
						{
							if(allHits[i].collider.name.Contains("Stairs") || allHits[i].collider.name.Contains("Ladder") || allHits[i].collider.name.Contains("Teleporter"))
							{
								SoundManager.PlaySFX("Negative", false, 0, 1, 1, Instance.MyTransform.position);
								Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] cannot do that while carrying a [{1}]Block[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
								
								cantDo = true;
							}
						}
					}
				}
				
				if(cantDo == false)
				{
					RaycastHit hit;
					
					if(!Physics.Raycast(new Vector3(MyTransform.position.x, 0.5f, MyTransform.position.z), MyTransform.right, out hit, 1, maskObstacleOrMonster))
					{
						endPosition = MyTransform.position + MyTransform.right * 1;
						movementPossible = true;
					}
					else if(hit.collider.name.Contains("Stairs"))
					{
						// Same as the left case, turning right.
						IsMoving = false;
						StartCoroutine(Instance.Turn("Right"));
						hit.collider.gameObject.GetComponent<Stairs>().Action();
						// The turn clears IsMoving when it ends.
						yield break;
					}
				}
			}

			if(movementPossible)
			{
				// With LockForwardMovementOnly set, only Forward animates; other directions fall
				// through and just clear IsMoving.
				if(!Global.Instance.LockForwardMovementOnly || (Global.Instance.LockForwardMovementOnly && direction == "Forward"))
				{
					// The concatenation gives the clip name Footstep1.
					SoundManager.PlaySFX("Footstep" + 1, false, 0, 1, 1, MyTransform.position);
					
					float movementDuration = 0;
					
					while(movementDuration <= 1.4f)
					{
						movementDuration += Time.deltaTime * _moveSpeed;
						MyTransform.position = Vector3.Lerp(startPosition, endPosition, Mathf.SmoothStep(0f, 1f, movementDuration));

						if(direction == "Forward")
						{
							// The collider starts one unit (0.25 * 4) toward the target in local
							// space and slides back to center as the counter reaches 1. At a
							// counter of 0.5 the transform is halfway, and the collider still sits
							// over the destination cell.
							_myCapsuleCollider.center = Vector3.Lerp(new Vector3(0, 0, .25f * 4), Vector3.zero, movementDuration);
						}
						else if(direction == "Backward")
						{
							_myCapsuleCollider.center = Vector3.Lerp(new Vector3(0, 0, -.25f * 4), Vector3.zero, movementDuration);
						}
						else if(direction == "Left")
						{
							_myCapsuleCollider.center = Vector3.Lerp(new Vector3(-.25f * 4, 0, 0), Vector3.zero, movementDuration);
						}
						else if(direction == "Right")
						{
							_myCapsuleCollider.center = Vector3.Lerp(new Vector3(.25f * 4, 0, 0), Vector3.zero, movementDuration);
						}
						
						yield return null;
					}
				}
			}
			
			IsMoving = false;
		}
		
		yield return 0;
	}

	public void PlayerLanternOff(bool silent)
	{
		// Silent calls only switch the light and the flag; Start uses them when a debug level is
		// set.
		_myLight.enabled = false;
		LanternOn = false;

		if(silent == false)
		{
			SoundManager.PlaySFX("LanternExtinguish", false, 0, 1, 1, MyTransform.position);
			Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] extinguished the [{1}]Lantern[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
		}
	}
	
	public void PlayerLanternOn(bool silent)
	{
		_myLight.enabled = true;
		LanternOn = true;

		if(silent == false)
		{
			SoundManager.PlaySFX("LanternLight", false, 0, 1, 1, MyTransform.position);
			Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] ignited the [{1}]Lantern[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
		}
	}

	public void PlayerLanternToggle()
	{
		// Needs Itm_Lantern among the Party's items; otherwise only a feedback line is added and
		// the light is untouched.
		if(Party.Instance.HasItem("Itm_Lantern"))
		{
			if(LanternOn)
			{
				PlayerLanternOff(false);
			}
			else
			{
				PlayerLanternOn(false);
			}
		}
		else
		{
			Location.Instance.Feedback.Add(string.Format("The [{0}]Party[-] does not have the [{1}]Lantern[-].", Global.Instance.ColorPrimary, Global.Instance.ColorSecondary));
		}
	}

	public void PlayWeaponSlashEffect()
	{
		if(Utility.FiftyFifty())
		{
			Instantiate(Resources.Load("Effects/Effect_WeaponSwing", typeof(Transform)), WeaponSlashSpawnPoint.position, WeaponSlashSpawnPoint.rotation);
		}
		else
		{
			// Negates the quaternion's y component, which for a rotation purely about the y axis
			// reverses the yaw, so the swing turns the other way.
			Instantiate(Resources.Load("Effects/Effect_WeaponSwing", typeof(Transform)), WeaponSlashSpawnPoint.position, new Quaternion(WeaponSlashSpawnPoint.rotation.x, -WeaponSlashSpawnPoint.rotation.y, WeaponSlashSpawnPoint.rotation.z, WeaponSlashSpawnPoint.rotation.w));
		}
	}

	public void ResetCamera()
	{
		// Resting local position of the main camera, restored when ShakeCamera's shake completes.
		Camera.main.transform.localPosition = new Vector3(0f, -0.05f, -0.25f);
	}
	
	public void Save()
	{
		// Position is stored as three floats beside the facing and the active scene name, under
		// global keys not tied to any id.
		SaveLoad.Instance.SaveString("PlayerFacing", Facing, string.Empty);
		SaveLoad.Instance.SaveFloat("PlayerX", MyTransform.position.x, string.Empty);
		SaveLoad.Instance.SaveFloat("PlayerY", MyTransform.position.y, string.Empty);
		SaveLoad.Instance.SaveFloat("PlayerZ", MyTransform.position.z, string.Empty);
		SaveLoad.Instance.SaveString("PlayerLocation", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, string.Empty);
	}

	public void ShakeCamera()
	{
		// iTween calls ResetCamera on this object by name when the half-second shake ends.
		iTween.ShakePosition(Camera.main.gameObject, iTween.Hash("amount", new Vector3(0.025f, 0.025f, 0.025f), "time", 0.5f, "oncomplete", "ResetCamera", "oncompletetarget", gameObject));
	}

	public IEnumerator ToggleLook()
	{
		// Only IsMoving guards this, so looking up or down still works while
		// LockForwardMovementOnly is set.
		if(IsMoving == false)
		{
			IsMoving = true;

			Vector3 startRotation = MyTransform.localEulerAngles;
			Vector3 endRotation = Vector3.zero;

			if(_isLookingDown)
			{
				endRotation = new Vector3(MyTransform.localEulerAngles.x - 45f, MyTransform.localEulerAngles.y, transform.localEulerAngles.z);
				// The flag flips before the animation, so Move sees the new state at once.
				_isLookingDown = false;
			}
			else
			{
				endRotation = new Vector3(MyTransform.localEulerAngles.x + 45f, MyTransform.localEulerAngles.y, transform.localEulerAngles.z);
				_isLookingDown = true;
			}

			float movementDuration = 0f;

			while(movementDuration <= 1.4f)
			{
				movementDuration += Time.deltaTime * _turnSpeed;
				MyTransform.localEulerAngles = Vector3.Lerp(startRotation, endRotation, Mathf.SmoothStep(0f, 1f, movementDuration));
				
				yield return null;
			}

			// Afterwards, a carried block is put at the player's x and z, at a height of 0.2, with
			// zero rotation.
			if(CarriedBlock != null)
			{
				CarriedBlock.MyTransform.position = new Vector3(Instance.MyTransform.position.x, 0.2f, Instance.MyTransform.position.z);
				CarriedBlock.MyTransform.eulerAngles = Vector3.zero;
			}

			IsMoving = false;
		}
		
		yield return 0;
	}
	
	public IEnumerator Turn(string direction)
	{
		// Facing changes and the compass updates before the rotation animates. Any direction other
		// than Left or Right leaves endRotation at zero angles and Facing unchanged.
		if(IsMoving == false && Global.Instance.LockForwardMovementOnly == false)
		{
			IsMoving = true;
			
			Vector3 startRotation = MyTransform.localEulerAngles;
			Vector3 endRotation = Vector3.zero;
			
			switch(direction)
			{
				case "Left":
				{
					// Yaw minus 90 for a left turn; Facing steps counterclockwise, N to W to S to
					// E.
					endRotation = new Vector3(MyTransform.localEulerAngles.x, MyTransform.localEulerAngles.y - 90, MyTransform.localEulerAngles.z);
					
					switch(Facing)
					{
						case "N":
							Facing = "W";
							break;
						case "E":
							Facing = "N";
							break;
						case "S":
							Facing = "E";
							break;
						case "W":
							Facing = "S";
							break;
					}
				}
				break;
				case "Right":
				{
					// Yaw plus 90; Facing steps clockwise, N to E to S to W.
					endRotation = new Vector3(MyTransform.localEulerAngles.x, MyTransform.localEulerAngles.y + 90, MyTransform.localEulerAngles.z);
					
					switch(Facing)
					{
						case "N":
							Facing = "E";
							break;
						case "E":
							Facing = "S";
							break;
						case "S":
							Facing = "W";
							break;
						case "W":
							Facing = "N";
							break;
					}
				}
				break;
			}

			InterfaceResponse.Instance.UpdateCompassSprite(Facing);

			float movementDuration = 0f;
			
			while(movementDuration <= 1.4f)
			{
				movementDuration += Time.deltaTime * _turnSpeed;
				MyTransform.localEulerAngles = Vector3.Lerp(startRotation, endRotation, Mathf.SmoothStep(0f, 1f, movementDuration));
				
				yield return null;
			}
			
			IsMoving = false;
		}
		
		yield return 0;
	}

	public void TurnPassed()
	{
		// Regeneration runs before status effects are processed on each passed turn.
		Party.Instance.RegenerateHPMP();
		Party.Instance.ProcessStatusEffects();
	}

	private void Awake()
	{
		MyTransform = transform;
		// The light is the first one among the children, and the three spawn points must be
		// children with these exact names. ActiveItemIndex starts at -1.
		_myLight = GetComponentInChildren <Light>();
		_myCapsuleCollider = GetComponent<CapsuleCollider>();
		ProjectileSpawnPointLeft = MyTransform.Find("ProjectileSpawnPointLeft").transform;
		ProjectileSpawnPointRight = MyTransform.Find("ProjectileSpawnPointRight").transform;
		WeaponSlashSpawnPoint = MyTransform.Find("WeaponSlashSpawnPoint").transform;
		ActiveItemIndex = -1;
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Only colliders whose name contains Projectile count; all others are ignored.
		if(collision.collider.name.Contains("Projectile"))
		{
			ShakeCamera();

			Projectile projectile = collision.collider.GetComponent<Projectile>();

			// Damage doubles as a code: 10000-10999 blinds, 11000-11999 poisons, and 12000 and up
			// weakens, each passing the amount above the base for indices 0 to 3. For example,
			// 11030 poisons with 30, and lower values are plain HP loss.
			if(projectile.Damage >= 10000 && projectile.Damage < 11000)
			{
				Party.Instance.AddStatusEffect(Global.Statuses.Blind, projectile.Damage - 10000, 0);
				Party.Instance.AddStatusEffect(Global.Statuses.Blind, projectile.Damage - 10000, 1);
				Party.Instance.AddStatusEffect(Global.Statuses.Blind, projectile.Damage - 10000, 2);
				Party.Instance.AddStatusEffect(Global.Statuses.Blind, projectile.Damage - 10000, 3);
			}
			else if(projectile.Damage >= 11000 && projectile.Damage < 12000)
			{
				Party.Instance.AddStatusEffect(Global.Statuses.Poisoned, projectile.Damage - 11000, 0);
				Party.Instance.AddStatusEffect(Global.Statuses.Poisoned, projectile.Damage - 11000, 1);
				Party.Instance.AddStatusEffect(Global.Statuses.Poisoned, projectile.Damage - 11000, 2);
				Party.Instance.AddStatusEffect(Global.Statuses.Poisoned, projectile.Damage - 11000, 3);
			}
			else if(projectile.Damage >= 12000)
			{
				Party.Instance.AddStatusEffect(Global.Statuses.Weakened, projectile.Damage - 12000, 0);
				Party.Instance.AddStatusEffect(Global.Statuses.Weakened, projectile.Damage - 12000, 1);
				Party.Instance.AddStatusEffect(Global.Statuses.Weakened, projectile.Damage - 12000, 2);
				Party.Instance.AddStatusEffect(Global.Statuses.Weakened, projectile.Damage - 12000, 3);
			}
			else
			{
				Party.Instance.LoseHP(projectile.Damage, "Spell", -1);
			}

			// The projectile is destroyed after its effect, on every branch.
			projectile.SelfDestruct();
		}
	}

	/// <summary>
	/// Called by iTween by name when a BumpTorch punch completes.
	/// </summary>
	private void ResetTorchPosition()
	{
		_myLight.transform.localPosition = new Vector3(0.15f, 0.25f, 0);
	}

	private void Start()
	{
		MyTransform.parent = TurnManager.Instance.MyTransform;
		_torches = FindObjectsOfType <Torch>();

		// Any non-empty DebugLevel lights the lantern silently at start.
		if(Global.Instance.DebugLevel.Length > 0)
		{
			PlayerLanternOn(true);
		}

		// One slash effect is spawned at the slash point with its SpriteRenderer disabled, so
		// nothing of it shows.
		Transform swordHit = Instantiate(Resources.Load("Effects/Effect_WeaponSwing", typeof(Transform)), WeaponSlashSpawnPoint.position, WeaponSlashSpawnPoint.rotation) as Transform;
		swordHit.GetComponent <SpriteRenderer>().enabled = false;
	}
}
