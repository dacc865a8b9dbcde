using UnityEngine;

namespace ZALVATIA
{
	// A template of a character's hit colliders: each collider under it sits on an object named after the bone it belongs to.
	// CopyCollisionComponentsToCharacter gives each such bone of a character the same collider, a CharacterBoneCollider
	// and a DamageHandlerCarrier whose receiving handler is the template part's string plus the character's receive string and armour.
	public class CharacterColliderSetup : MonoBehaviour
	{
		public void CopyCollisionComponentsToCharacter(GameObject character, float armour, bool setLayers, WeaponDatabase.WeaponType weaponType, string receiveDamageString, DamageHandler damageHandler)
		{
			string receiveString = (receiveDamageString ?? string.Empty) + (armour > 0.0f ? " BASE#-" + armour + " armour_ON" : string.Empty);
			if (damageHandler != null)
			{
				damageHandler.ParseReceiver(receiveString.Trim().Length > 0 ? receiveString : "BASE%100");
				CharController charController = character.GetComponent<CharController>();
				if (charController != null)
				{
					charController.damageHandlerRef = damageHandler;
				}
			}

			foreach (Collider source in GetComponentsInChildren<Collider>(true))
			{
				Transform bone = FindBone(character.transform, source.name);
				if (bone == null)
				{
					continue;
				}
				Collider copy = CopyCollider(source, bone.gameObject);
				if (copy == null)
				{
					continue;
				}
				if (setLayers)
				{
					bone.gameObject.layer = source.gameObject.layer;
				}
				if (bone.GetComponent<CharacterBoneCollider>() == null)
				{
					bone.gameObject.AddComponent<CharacterBoneCollider>();
				}

				DamageHandlerCarrier sourceCarrier = source.GetComponent<DamageHandlerCarrier>();
				DamageHandlerCarrier carrier = bone.GetComponent<DamageHandlerCarrier>();
				if (carrier == null)
				{
					carrier = bone.gameObject.AddComponent<DamageHandlerCarrier>();
				}
				carrier.damageHandler = new DamageHandler();
				string partString = sourceCarrier != null && sourceCarrier.damageHandler != null ? sourceCarrier.damageHandler.damageString : string.Empty;
				carrier.damageHandler.ParseReceiver((partString + " " + receiveString).Trim());
				bone.GetComponent<CharacterBoneCollider>().SetDamageCarrierHandler(carrier);
			}
		}

		static Transform FindBone(Transform root, string boneName)
		{
			if (root.name == boneName)
			{
				return root;
			}
			for (int i = 0; i < root.childCount; ++i)
			{
				Transform found = FindBone(root.GetChild(i), boneName);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		static Collider CopyCollider(Collider source, GameObject target)
		{
			Collider copy = target.GetComponent(source.GetType()) as Collider;
			if (copy == null)
			{
				copy = target.AddComponent(source.GetType()) as Collider;
			}
			BoxCollider box = source as BoxCollider;
			SphereCollider sphere = source as SphereCollider;
			CapsuleCollider capsule = source as CapsuleCollider;
			if (box != null)
			{
				((BoxCollider)copy).center = box.center;
				((BoxCollider)copy).size = box.size;
			}
			else if (sphere != null)
			{
				((SphereCollider)copy).center = sphere.center;
				((SphereCollider)copy).radius = sphere.radius;
			}
			else if (capsule != null)
			{
				((CapsuleCollider)copy).center = capsule.center;
				((CapsuleCollider)copy).radius = capsule.radius;
				((CapsuleCollider)copy).height = capsule.height;
				((CapsuleCollider)copy).direction = capsule.direction;
			}
			if (copy != null)
			{
				copy.isTrigger = source.isTrigger;
				copy.enabled = true;
			}
			return copy;
		}
	}
}
