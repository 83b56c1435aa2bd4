/*
 * Holds public GameObject references that Unity serializes and assigns in the inspector. They
 * cover level root objects and the prefabs for environment pieces, props, decals, colliders,
 * spawners and the player spawn point. The class has no methods, so it only stores references. Any
 * field left unassigned in the inspector stays null.
 */
using UnityEngine;

public class DpBuilderSource : MonoBehaviour {

	// Builder
	public GameObject Env_Root;
		/// <summary>
		/// The extra indentation of these four roots has no meaning to the compiler. Each is a
		/// separate field, as independent of Env_Root as any other.
		/// </summary>
		public GameObject Env_Handplaced_Root;
		public GameObject Env_Occlusion_Areas_Root;
		public GameObject Env_Reflection_Probes_Root;
		public GameObject Map_Root;
	
	// Prefabs
	public GameObject Env_Set_1_Collapse;
	public GameObject Env_Set_1_Doorframe;
	public GameObject Env_Set_1_Floor;
	public GameObject Env_Set_1_Floor_Raised;
	public GameObject Env_Set_1_Pillar;
	public GameObject Env_Set_1_Roof;
	public GameObject Env_Set_1_Roof_Shaft;
	public GameObject Env_Set_1_Shaft;
	public GameObject Env_Set_1_Wall_1;
	public GameObject Env_Set_1_Wall_2;
	public GameObject Env_Set_1_Wall_3;
	public GameObject Env_Set_1_Wall_Secret;
	public GameObject Env_Set_1_Stairs_Down;
	public GameObject Env_Set_1_Stairs_Up;
	public GameObject Env_Orn_IronRing;
	public GameObject Env_Orn_IronRingChain;
	public GameObject Env_FloorDecal1;
	public GameObject Env_FloorDecal2;
	public GameObject Env_FloorDecal3;
	public GameObject Env_FloorDecal4;
	public GameObject Env_FloorDecal5;
	public GameObject Env_RubbleDust;
	/// <summary>
	/// These are single prefabs, distinct from the Env_Occlusion_Areas_Root and
	/// Env_Reflection_Probes_Root fields among the roots.
	/// </summary>
	public GameObject Env_Occlusion_Area;
	public GameObject Env_Reflection_Probe;
	public GameObject Env_Water;
	public GameObject Env_Set_1_Niche;
		
	public GameObject Prop_Chain;
	public GameObject Prop_Chest_Metal;
	public GameObject Prop_Chest_Wood;
	public GameObject Prop_Door_1;
	public GameObject Prop_Door_2;
	public GameObject Prop_Door_3;
	public GameObject Prop_Gate;
	public GameObject Prop_Grate;
	public GameObject Prop_Ladder;
	public GameObject Prop_Ladder_Up;
	public GameObject Prop_Lever;
	public GameObject Prop_Mask;
	public GameObject Prop_Rubble;
	public GameObject Prop_Spears;
	public GameObject Prop_Tapestry;
	public GameObject Env_Gizmo_Compass;
	public GameObject Prop_Map;
	public GameObject Prop_Crate;
	public GameObject Prop_Sign;
	public GameObject Prop_Trapdoor;
	public GameObject Prop_Torch;
	public GameObject Prop_Books_1;
	public GameObject Prop_Books_2;
	public GameObject Prop_Books_3;
	public GameObject Prop_Bookshelf;
	public GameObject Prop_Totem_Shelf;
	public GameObject Prop_PushButton;
	public GameObject Prop_PushButtonTimed;
	public GameObject Prop_Pedestal;
	public GameObject Prop_Secret_Button;
	/// <summary>
	/// Grouped props come as a parent prefab and a member prefab. The same pairing repeats for
	/// floor switches and push buttons below.
	/// </summary>
	public GameObject Prop_LeverGroupMember;
	public GameObject Prop_LeverGroupParent;

	public GameObject Prop_Block;
	public GameObject Prop_Bullseye;
	public GameObject Prop_Floorswitch;

	public GameObject Prop_FloorswitchGroupMember;
	public GameObject Prop_FloorswitchGroupParent;

	public GameObject Prop_PushButtonGroupMember;
	public GameObject Prop_PushButtonGroupParent;

	public GameObject Prop_ChainTimed;
	public GameObject Prop_CoinSlot;

	public GameObject Prop_Keyhole_1;
	public GameObject Prop_Keyhole_2;
	public GameObject Prop_Keyhole_3;

	/// <summary>
	/// Ladders, shafts and stairs each get a separate collider prefab, kept apart from their
	/// Env_Set_1 and Prop_ visual prefabs.
	/// </summary>
	public GameObject Env_Ladder_Collider;
	public GameObject Env_Shaft_Collider;
	public GameObject Env_Stairs_Collider;
	public GameObject Env_Teleporter;

	public GameObject Env_Tripwire;

	/// <summary>
	/// Items, gold and monsters each have their own spawner prefab.
	/// </summary>
	public GameObject Env_ItemSpawner;
	public GameObject Env_GoldSpawner;

	public GameObject Env_MonsterSpawner;

	public GameObject Env_PlayerSpawnPoint;

}
