/*
 * Rebuilds a linked prefab asset as a child of this component at runtime and replays stored
 * overrides onto the copy. Construction fills shared static string and type pools. Awake, or pool
 * warmup, then calls CreatePrefab, which instantiates the asset, parents it here, recurses into
 * nested links with this link as their parent, and keys every link by a path hash. It then applies
 * GameObject flags, field values and property values and attaches extra GameObjects. Each override
 * finds its target through a link hash plus either a file ID or a name hash. Its value is an int
 * that is used directly or indexes the string pool, the byte stream or the object array.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

using ZALVATIA.PrefabLinkInternals;

namespace ZALVATIA
{
    [PrefabLink.NonSerialized]
	public sealed class PrefabLink : MonoBehaviour, IPoolRecycleable
	{
		/// <summary>
		/// Fills the static pools on the first construction, so GetStringFromStringPool and
		/// GetAssemblyType can resolve references before any Awake runs.
		/// </summary>
		public PrefabLink()
		{
			if (globalStringPool == null)
				InitialiseGlobalStringPool();
		}

		#region IPoolRecycleable Interface
		/// <summary>
		/// Pool warmup builds the prefab exactly as Awake does; the start and destroy hooks do
		/// nothing.
		/// </summary>
		void IPoolRecycleable.PoolObject_Warmup()
		{
			Awake();
		}

		void IPoolRecycleable.PoolObject_Start()
		{
		}

		void IPoolRecycleable.PoolObject_OnDestroy()
		{
		}
		#endregion

		public GameObject PrefabInstance { get { return prefabInstance; } }
		public string PrefabLinkAssetGuid { get { return prefabLinkAssetGuid; } }

		/// <summary>
		/// Prefers the serialized object reference. Only when that is missing, or compares false as
		/// a destroyed Unity object, and a GUID is stored does it ask AssetManager. It returns null
		/// if the lookup fails or the asset is not a GameObject.
		/// </summary>
		public GameObject PrefabLinkObject 
		{
			get
			{
				GameObject result = prefabLink;
				
				if (!result && !string.IsNullOrEmpty(prefabLinkAssetGuid))
				{
					AssetRef assetRef = AssetManager.FindAsset(prefabLinkAssetGuid);
                    if (assetRef != null)
                        result = assetRef.Asset as GameObject;
				}
				
				return result;	
			}
		}
		

		/// <summary>
		/// Clears both sources of the linked asset, so PrefabLinkObject returns null and any later
		/// CreatePrefab stops early.
		/// </summary>
		void InitialisePrefabLinkObject()
		{
			prefabLink = null;
			prefabLinkAssetGuid = null;
		}

		/// <summary>
		/// Builds this link as a top-level link, with no parent and repositioning on, then frees
		/// the override data once it has been applied. Nothing happens when an instance already
		/// exists, for example one created through a parent link's CreatePrefab.
		/// </summary>
		public void Awake()
		{
			if (!prefabInstance)
			{
				CreatePrefab(null, false);
				ReleaseObjectReferences();
			}
		}

		/// <summary>
		/// Destroys the generated copy and the container, then clears the override data and the
		/// asset link, leaving nothing for a later CreatePrefab to build from.
		/// </summary>
		void OnDestroy()
		{
			if (prefabInstance)
			{
				Destroy(prefabInstance);
				prefabInstance = null;
			}

			if (prefabGameObjectContainer)
			{
				Destroy(prefabGameObjectContainer);
				prefabGameObjectContainer = null;
			}
			
			ReleaseObjectReferences();
			InitialisePrefabLinkObject();
		}
		
		/// <summary>
		/// Asks the PrefabRoot on the generated copy to release its references, then nulls every
		/// override table and runtime cache on this component. The PrefabRoot step needs
		/// prefabInstance to be set; OnDestroy clears it first, so there only the field clearing
		/// runs.
		/// </summary>
		void ReleaseObjectReferences()
		{
			GameObject instance = PrefabInstance;
			if (instance)
			{
				PrefabRoot prefabRoot = instance.GetComponent<PrefabRoot>();
				if (prefabRoot)
					prefabRoot.ReleaseObjectReferences();
			}

            prefabComponentInfo = null;
			componentFieldInfo = null;
			componentPropertyInfo = null;
			componentPropertyModificationInfo = null;
			componentGameObjectInfo = null;
			prefabGameObjectInfo = null;
			objectReferenceInfo = null;
			prefabLinkDictionary = null;
			prefabRoot = null;
			parentPrefabLink = null;
			stringPool = null;
			dataStream = null;
		}

		/// <summary>
		/// Order matters here. Nested links are built first, with this link as their parent, so
		/// their instances exist and their hash walks can reach this link when the dictionary is
		/// built. Overrides are applied before the copy's active state is set from the asset's
		/// activeSelf. Repositioning comes last because it resolves transforms inside nested
		/// instances.
		/// </summary>
		internal void CreatePrefab(PrefabLink parentPrefabLink, bool ignoreRepositionGOs)
		{
			if (prefabInstance)
				return;

			GameObject prefabLinkObject = PrefabLinkObject;
			if (!prefabLinkObject)
				return;

			prefabInstance = Helper.InstantiateDisabled(prefabLinkObject, null);
			GameObject instance = prefabInstance;
			// If instantiation produces nothing, the asset link is cleared so later calls return
			// at the PrefabLinkObject check.
			if (!instance)
			{
				InitialisePrefabLinkObject();
				return;
			}

			this.parentPrefabLink = parentPrefabLink;

			instance.name = prefabLinkObject.name;
			Helper.SetParentLocal(instance, transform);
			CacheParentPrefabRoot();

			// Finds nested links inside the new copy, including inactive ones; a nested link that
			// already has an instance returns at once.
			PrefabLink[] prefabLinks = instance.GetComponentsInChildren<PrefabLink>(true);
			for (int i = 0; i < prefabLinks.Length; i++)
				prefabLinks[i].CreatePrefab(this, ignoreRepositionGOs);

			BuildPrefabLinkDictionary();
			ApplyModifications();

			instance.SetActive(prefabLinkObject.activeSelf);

			if (!ignoreRepositionGOs)
				RepositionGameObjects(instance);
		}

		/// <summary>
		/// Walks up from this transform, checking it first and then each ancestor, and caches the
		/// nearest PrefabRoot. The cache stays null when none exists and is searched again only
		/// while it is empty.
		/// </summary>
		void CacheParentPrefabRoot()
		{
			if (!prefabRoot)
			{
				PrefabRoot firstPrefabRoot = null;

				for (Transform aTransform = transform; aTransform != null; aTransform = aTransform.parent)
				{
					firstPrefabRoot = aTransform.GetComponent<PrefabRoot>();
					if (firstPrefabRoot) break;
				}

				prefabRoot = firstPrefabRoot;
			}
		}

		/// <summary>
		/// Keys this link and every link inside the copy by its path hash relative to this link. A
		/// hash of 0, which means the link has no instance, is skipped. Among children, a later
		/// link with the same hash overwrites an earlier one; Add for this link cannot collide
		/// because the dictionary starts empty.
		/// </summary>
		void BuildPrefabLinkDictionary()
		{
			PrefabLink[] prefabLinks = PrefabInstance.GetComponentsInChildren<PrefabLink>(true);
			prefabLinkDictionary = new Dictionary<int, PrefabLink>(1 + prefabLinks.Length);

			int hash = BuildPrefabLinkHash(this, this);
			if (hash != 0)
				prefabLinkDictionary.Add(hash, this);

			for (int i = 0; i < prefabLinks.Length; i++)
			{
				hash = BuildPrefabLinkHash(prefabLinks[i],this);
				
				if (hash != 0)
					prefabLinkDictionary[hash] = prefabLinks[i];
			}
		}

		/// <summary>
		/// Walks from the child link up the parentPrefabLink chain until it reaches thisPrefabLink.
		/// At each step it mixes in the child's file ID within its PrefabRoot and that root's
		/// prefab GUID, counting 8 bytes for finalization. Example: link C inside B inside this
		/// link A mixes C's pair, then B's, with dataSize 16. For thisPrefabLink itself the loop
		/// never runs, so the result depends only on the seed and a zero length.
		/// </summary>
		public int BuildPrefabLinkHash(PrefabLink prefabLinkChild, PrefabLink thisPrefabLink)
		{
			if (prefabLinkVersion < serializedVersionConst)
				return BuildPrefabLinkHash_Deprecated(prefabLinkChild, thisPrefabLink);

			if (prefabLinkChild.PrefabInstance == null) //added for the case when hash value is cached from a previous instance, this will recalculate the hash
			{				
				return 0;
			}

			// The result must equal the prefabLinkHash values stored in the override records, so
			// the seed and mixing order cannot change without them.
			uint hashValue = prefabLinkHashSeed;
			int dataSize = 0;

			while (prefabLinkChild != thisPrefabLink)
			{
				PrefabRoot prefabRoot = prefabLinkChild.prefabRoot;
				if (prefabRoot != null)
				{
					Helper.MM3AddHash((uint)prefabRoot.FindFileID(prefabLinkChild), ref hashValue);
					Helper.MM3AddHash((uint)prefabRoot.PrefabGuid, ref hashValue);
					dataSize += 8;
				}
				
				PrefabLink parentPrefabLink = prefabLinkChild.parentPrefabLink;
				// When the parent chain ends before reaching thisPrefabLink, the walk switches to
				// the transform hierarchy. On each ancestor it looks for a PrefabLink whose
				// generated instance is the current transform and mixes in that link's root data,
				// moving up until it reaches this link's transform.
				if (parentPrefabLink == null)
				{
					// bit of a hack to deal with some unity bugs with relinking prefabs from within prefabs
					Transform thisPLTR = thisPrefabLink.transform;
					Transform childTR = prefabLinkChild.transform;
					Transform aTransform = childTR.parent;
					
					while (childTR != thisPLTR)
					{
						PrefabLink[] prefabLinks = aTransform.GetComponents<PrefabLink>();
						PrefabLink thePrefabLink = 
							System.Array.Find(prefabLinks, 
							delegate(PrefabLink x) 
							{
 							    return x.prefabInstance && x.prefabInstance.transform == childTR; 
							}
							);
						
						if (thePrefabLink)
						{
							// thisPrefabLink itself is never mixed in, matching the parent-chain
							// walk, which stops before adding it.
							if (thePrefabLink == thisPrefabLink)
								break;
							
							prefabRoot = thePrefabLink.prefabRoot;
							if (prefabRoot != null)
							{
								Helper.MM3AddHash((uint)prefabRoot.FindFileID(thePrefabLink), ref hashValue);
								Helper.MM3AddHash((uint)prefabRoot.PrefabGuid, ref hashValue);
								dataSize += 8;
							}
						}
	
						childTR = aTransform;
						aTransform = aTransform.parent;
					}
					
					// Whether or not the hierarchy walk found links, it ends the outer loop.
					break;
				}
				
				prefabLinkChild = parentPrefabLink;
			}

			hashValue = Helper.MM3Finalization(hashValue, dataSize);

			return (int)hashValue;
		}

		/// <summary>
		/// Older scheme, used for data serialized before version 10. Unlike the current scheme it
		/// also mixes in thisPrefabLink's own root data, in the parent chain and in the hierarchy
		/// fallback. When the child is thisPrefabLink, the loop runs only for versions 5 and below;
		/// from 6 to 9 that hash depends only on the seed.
		/// </summary>
		public int BuildPrefabLinkHash_Deprecated(PrefabLink prefabLinkChild, PrefabLink thisPrefabLink)
		{
			if (prefabLinkChild.PrefabInstance == null) //added for the case when hash value is cached from a previous instance, this will recalculate the hash
			{				
				return 0;
			}
			
			uint hashValue = prefabLinkHashSeed;
            int dataSize = 0;
			
			if (prefabLinkChild != thisPrefabLink || prefabLinkVersion <= 5) // patch for a bug fix
			{
				while (true)
				{
					PrefabRoot prefabRoot = prefabLinkChild.prefabRoot;
					if (prefabRoot)
					{
						Helper.MM3AddHash((uint)prefabRoot.FindFileID(prefabLinkChild), ref hashValue);
                        Helper.MM3AddHash((uint)prefabRoot.PrefabGuid, ref hashValue);
                        dataSize += 8;
                    }
					
					if (prefabLinkChild == thisPrefabLink)
						break;
					
					PrefabLink parentPrefabLink = prefabLinkChild.parentPrefabLink;
					if (parentPrefabLink == null)
					{
						// bit of a hack to deal with some unity bugs with relinking prefabs from within prefabs
						Transform thisPLTR = thisPrefabLink.transform;
						Transform childTR = prefabLinkChild.transform;
						Transform aTransform = childTR.parent;
						
						while (childTR != thisPLTR)
						{
							PrefabLink[] prefabLinks = aTransform.GetComponents<PrefabLink>();
							PrefabLink thePrefabLink = 
								System.Array.Find(prefabLinks, 
								delegate(PrefabLink x) 
								{
	 							    return x.prefabInstance && x.prefabInstance.transform == childTR; 
								}
								);
							
							if (thePrefabLink)
							{
								prefabRoot = thePrefabLink.prefabRoot;
								if (prefabRoot != null)
								{
									Helper.MM3AddHash((uint)prefabRoot.FindFileID(thePrefabLink), ref hashValue);
                                    Helper.MM3AddHash((uint)prefabRoot.PrefabGuid, ref hashValue);
                                    dataSize += 8;
                                }
							}
		
							childTR = aTransform;
							aTransform = aTransform.parent;
						}
						
						break;
					}
					
					prefabLinkChild = parentPrefabLink;
				}
			}

            hashValue = Helper.MM3Finalization(hashValue, dataSize);

			return (int)hashValue;
		}


		/// <summary>
		/// Returns the next dot-separated segment from startIndex, sets splitIndex to the dot it
		/// found, or to the length for the last segment, and moves startIndex past it. Example:
		/// "a.b" of length 3 gives "a" with split 1 and start 2, then "b" with split 3 and start 4.
		/// Callers treat splitIndex equal to the length as the leaf segment.
		/// </summary>
		string SplitPropertyPath(string propertyPath, int propertyPathLength, ref int startIndex, ref int splitIndex)
		{
			splitIndex = propertyPath.IndexOf('.', startIndex);
			if (startIndex > 0 || splitIndex >= 0)
			{
				if (splitIndex < 0)
					splitIndex = propertyPathLength;

				string substring = propertyPath.Substring(startIndex, splitIndex - startIndex);
				startIndex = splitIndex + 1;

				return substring;
			}

			splitIndex = propertyPathLength;
			startIndex = splitIndex + 1;

			return propertyPath;
		}

		/// <summary>
		/// Finds a transform inside the nested link's instance whose name hash equals prefabGuid.
		/// Cache keys put the link hash in the upper 32 bits plus a name hash; e.g. link hash 1 and
		/// name hash 5 give 0x100000005. On a miss every transform of that instance is indexed, and
		/// the last match wins. It returns null for an unknown link, a link without an instance, or
		/// no matching name.
		/// </summary>
		Transform GetPrefabModelTransform(int prefabLinkHash, int prefabGuid, Dictionary<long,Transform> transformDictionary)
		{
			Transform gameObject = null;

			if (prefabLinkDictionary != null)
			{
				PrefabLink childPrefabLink = null;
				prefabLinkDictionary.TryGetValue(prefabLinkHash, out childPrefabLink);
                if (childPrefabLink && childPrefabLink.PrefabInstance)
                {
                    long lookup = prefabLinkHash;
                    lookup <<= 32;
					long keyId = lookup + prefabGuid;
                    
                    if (!transformDictionary.TryGetValue(keyId, out gameObject))
                    {
                        Transform[] childTransforms = childPrefabLink.PrefabInstance.GetComponentsInChildren<Transform>(true);

                        for (int i = 0, n = childTransforms.Length; i < n; i++)
                        {
                            Transform child = childTransforms[i];
							int name_hash = child.name.GetHashCode();
                            if (name_hash == prefabGuid)
								gameObject = child;
							
                            keyId = lookup + name_hash;
                            transformDictionary[keyId] = child;
                        }
                    }
                }
            }

            return gameObject;
		}

		/// <summary>
		/// A nonzero fileID is resolved through the PrefabRoot on the nested link's instance;
		/// otherwise the name-hash search is used. prefabLinkDictionary must already be built.
		/// </summary>
		public GameObject GetGameObjectFromPrefabInfo(PrefabReferenceInfo prefabReferenceInfo, Dictionary<long,Transform> transformDictionary)
		{
			GameObject result = null;

			int prefab_link_hash = prefabReferenceInfo.prefabLinkHash;
			int prefab_guid = prefabReferenceInfo.prefabGuid;
			int file_id = prefabReferenceInfo.fileID;

			if (file_id != 0)
			{
				PrefabLink childPrefabLink = null;
				prefabLinkDictionary.TryGetValue(prefab_link_hash, out childPrefabLink);
				PrefabRoot prefabRoot = (childPrefabLink && childPrefabLink.PrefabInstance) ? childPrefabLink.PrefabInstance.GetComponent<PrefabRoot>() : null;
				if (prefabRoot)
				{
					Component aComponent = prefabRoot.FindComponent(file_id);
					if (aComponent)
						result = aComponent.gameObject;
				}
			}
			else
			{
				Transform modelGO = GetPrefabModelTransform(prefab_link_hash, prefab_guid, transformDictionary);
				if (modelGO)
					result = modelGO.gameObject;
			}

			return result;
		}

		/// <summary>
		/// Returns the component cached in the record. Otherwise it resolves the target as
		/// GetGameObjectFromPrefabInfo does and stores the result, where null means the next call
		/// tries again. With a fileID, create adds the recorded type to the GameObject of the
		/// file-ID component, and without create that component itself is returned. Without a
		/// fileID, the type is added to, or fetched from, the name-matched GameObject.
		/// </summary>
		public Component GetComponentFromPrefabInfo(PrefabComponentInfo prefabComponentInfo, Dictionary<long,Transform> transformDictionary)
		{
			Component result = prefabComponentInfo.component;
			if (result == null)
			{
				int prefab_link_hash = prefabComponentInfo.prefabLinkHash;
				int prefab_guid = prefabComponentInfo.prefabGuid;
				int file_id = prefabComponentInfo.fileID;

				if (file_id != 0)
				{			
					PrefabLink childPrefabLink = null;
					prefabLinkDictionary.TryGetValue(prefab_link_hash, out childPrefabLink);
					PrefabRoot prefabRoot = (childPrefabLink && childPrefabLink.PrefabInstance) ? childPrefabLink.PrefabInstance.GetComponent<PrefabRoot>() : null;
					if (prefabRoot)
					{					
						if (prefabComponentInfo.create)
						{
							Component aComponent = prefabRoot.FindComponent(file_id);
							if (aComponent)
							{					
								PrefabLinkAssemblyType assemblyType = GetAssemblyType(prefabComponentInfo.typeReference);
								if (assemblyType != null)
								{
									Type aType = assemblyType.assemblyType;
									result = aComponent.gameObject.AddComponent(aType);
								}
							}
						}
						else
						{
							result = prefabRoot.FindComponent(prefabComponentInfo.fileID);
						}
					}
				}
				else
				{
					Transform modelTransform = GetPrefabModelTransform(prefab_link_hash, prefab_guid, transformDictionary);
					if (modelTransform)
					{
						PrefabLinkAssemblyType assemblyType = GetAssemblyType(prefabComponentInfo.typeReference);
						if (assemblyType != null)
						{
							Type aType = assemblyType.assemblyType;
							if (prefabComponentInfo.create)
							{
								result = modelTransform.gameObject.AddComponent(aType);
							}
							else
							{
								result = modelTransform.gameObject.GetComponent(aType);
							}
						}
					}
				}

				prefabComponentInfo.component = result;
			}

			return result;
		}

		/// <summary>
		/// Iterates backwards so RemoveAt does not shift entries still to be visited. Records whose
		/// source GameObject is gone lose their live copy and are removed. The others get a live
		/// copy, made once and kept across calls, parented to the resolved transform with the
		/// source's local position, rotation and scale; an unresolved target leaves the copy where
		/// it is.
		/// </summary>
		void RepositionGameObjects(GameObject instance)
		{
			Dictionary<long,Transform> transformDictionary = new Dictionary<long, Transform>();

			for (int i = prefabGameObjectInfo.Length - 1; i >= 0; i--)
			{
				PrefabGameObjectInfo aPrefabGameObjectInfo = prefabGameObjectInfo[i];

				if (aPrefabGameObjectInfo.gameObject == null)
				{
					if (aPrefabGameObjectInfo.activeGameObject)
					{
						Destroy(aPrefabGameObjectInfo.activeGameObject);
						aPrefabGameObjectInfo.activeGameObject = null;
					}
					ArrayHelper.RemoveAt(ref prefabGameObjectInfo, i);
				}
				else
				{
					Transform gameObject = null;

					int prefab_link_hash = aPrefabGameObjectInfo.prefabLinkHash;
					int prefab_guid = aPrefabGameObjectInfo.prefabGuid;
					int file_id = aPrefabGameObjectInfo.fileID;

					if (file_id != 0)
					{				
						PrefabLink childPrefabLink = null;
						prefabLinkDictionary.TryGetValue(prefab_link_hash, out childPrefabLink);
						PrefabRoot prefabRoot = (childPrefabLink && childPrefabLink.PrefabInstance) ? childPrefabLink.PrefabInstance.GetComponent<PrefabRoot>() : null;
						if (prefabRoot)
						{
							Component aComponent = prefabRoot.FindComponent(file_id);
							if (aComponent)
								gameObject = aComponent.transform;
						}
					}
					else
					{
						gameObject = GetPrefabModelTransform(prefab_link_hash, prefab_guid, transformDictionary);
					}

					if (gameObject != null)
					{
						if (aPrefabGameObjectInfo.activeGameObject == null)
						{
							aPrefabGameObjectInfo.activeGameObject = Instantiate(aPrefabGameObjectInfo.gameObject) as GameObject;
							aPrefabGameObjectInfo.activeGameObject.name = aPrefabGameObjectInfo.gameObject.name;
						}

						aPrefabGameObjectInfo.activeGameObject.transform.parent = gameObject;
						aPrefabGameObjectInfo.activeGameObject.transform.localPosition = aPrefabGameObjectInfo.gameObject.transform.localPosition;
						aPrefabGameObjectInfo.activeGameObject.transform.localRotation = aPrefabGameObjectInfo.gameObject.transform.localRotation;
						aPrefabGameObjectInfo.activeGameObject.transform.localScale = aPrefabGameObjectInfo.gameObject.transform.localScale;
					}	
				}
			}
		}

		/// <summary>
		/// Applies overrides in three passes: GameObject tag, layer and active flags; field paths;
		/// and property paths. The field and property tables must be grouped by componentIndex in
		/// prefabComponentInfo order, because fieldIndex and propertyIndex only move forward and
		/// each stops at the first entry for another component.
		/// </summary>
		void ApplyModifications()
		{
			// Clears cached components so each record is resolved against the new copy rather than
			// a previous one.
			int componentInfoLength = prefabComponentInfo.Length;
			
			for (int i = 0; i < componentInfoLength; i++)
				prefabComponentInfo[i].component = null;
			
			Dictionary<long,Transform> transformDictionary = new Dictionary<long, Transform>();
			CultureInfo cultureInfo = Thread.CurrentThread.CurrentCulture;

			// Records with none of these flags are skipped without resolving their GameObject.
			ComponentGameObjectFlags visibilityMask = ComponentGameObjectFlags.hasActiveEnabled 
				| ComponentGameObjectFlags.hasActiveDisabled 
				| ComponentGameObjectFlags.hasLayer 
				| ComponentGameObjectFlags.hasTag;

			for (int i = 0, n = componentGameObjectInfo.Length; i < n; i++)
			{
				ComponentGameObjectInfo aComponentGameObjectInfo = componentGameObjectInfo[i];
				ComponentGameObjectFlags componentGameObjectFlags = aComponentGameObjectInfo.componentGameObjectFlags;
				if ((componentGameObjectFlags & visibilityMask) != 0)
				{
					GameObject gameObject = GetGameObjectFromPrefabInfo(aComponentGameObjectInfo, transformDictionary);
					if (gameObject)
					{
						if ((componentGameObjectFlags & ComponentGameObjectFlags.hasTag) == ComponentGameObjectFlags.hasTag)
						{
							gameObject.tag = GetStringFromStringPool(aComponentGameObjectInfo.tagStringReference);
						}						
						if ((componentGameObjectFlags & ComponentGameObjectFlags.hasLayer) == ComponentGameObjectFlags.hasLayer)
						{
							Helper.SetLayer(gameObject, aComponentGameObjectInfo.layer, false);
						}
						// hasActiveEnabled takes precedence when both active flags are set.
						if ((componentGameObjectFlags & ComponentGameObjectFlags.hasActiveEnabled) == ComponentGameObjectFlags.hasActiveEnabled)
						{
							gameObject.SetActive(true);
						}
						else if ((componentGameObjectFlags & ComponentGameObjectFlags.hasActiveDisabled) == ComponentGameObjectFlags.hasActiveDisabled)
						{
							gameObject.SetActive(false);
						}
					}
				}
				
			}
			
			BindingFlags bindingFlags;

			// Data at version 8 or below match property and field names case-insensitively.
			bool oldMemberVisibility = prefabLinkVersion <= 8;
			if (oldMemberVisibility)
				bindingFlags = BindingFlags.IgnoreCase;
			else
				bindingFlags = 0;

			int fieldIndex = 0;
			int propertyIndex = 0;

			for (int i = 0, n = prefabComponentInfo.Length; i < n; i++)
			{
				PrefabComponentInfo aPrefabComponentInfo = prefabComponentInfo[i];

				// getting and creating components
				Component component = GetComponentFromPrefabInfo(aPrefabComponentInfo, transformDictionary);
                // When the component cannot be resolved, its field and property entries are
                // skipped so both indices line up with the next component.
                if (component == null)
				{
					while (fieldIndex < componentFieldInfo.Length && componentFieldInfo[fieldIndex].componentIndex == i)
						fieldIndex++;
					
					while (propertyIndex < componentPropertyInfo.Length && componentPropertyInfo[propertyIndex].componentIndex == i)
						propertyIndex++;
				}
				else
				{
					// Walks the dotted path through fields, public or not. GetValue returns boxed
					// copies of structs, so after the leaf is set the chain is written back from
					// the innermost level outward. Each struct-typed field receives the modified
					// copy, and target steps up to its owner. Example: for "pos.x" on a Vector3
					// field, x is set on the boxed copy and pos is then assigned that copy.
					for (; fieldIndex < componentFieldInfo.Length; fieldIndex++)
					{
						ComponentFieldInfo aComponentFieldInfo = componentFieldInfo[fieldIndex];
						if (aComponentFieldInfo.componentIndex != i)
							break;
						
						string aPropertyPath = GetStringFromStringPool(aComponentFieldInfo.propertyPathReference);
														
						int startIndex = 0;
						int splitIndex = 0;
						int propertyPathLength = aPropertyPath.Length;
						
						object target = component;
						Type targetType = GetAssemblyType(aPrefabComponentInfo.typeReference).assemblyType;
						List<FieldInfo> fieldChain = new List<FieldInfo>();
						List<object> targetChain = new List<object>();
						
						try
						{
							while (startIndex < propertyPathLength)
							{
								string propertyName = SplitPropertyPath(aPropertyPath, propertyPathLength, ref startIndex, ref splitIndex);
								FieldInfo propertyInfo = targetType.GetField(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
								
								// An unknown segment abandons this entry without applying
								// anything.
								if (propertyInfo == null)
									break;
								
								targetType = propertyInfo.FieldType;
								
								if (splitIndex == propertyPathLength)
								{
									object convertedValue = ConvertToValueObject(targetType, aComponentFieldInfo.valueData, cultureInfo);
									if (convertedValue != null)
									{
										propertyInfo.SetValue(target, convertedValue);
										for (int k = fieldChain.Count - 1; k >= 0; k--)
										{
											if (fieldChain[k].FieldType.IsValueType)
												fieldChain[k].SetValue(targetChain[k], target);
											target = targetChain[k];
										}
									}
									break;
								}
								
								fieldChain.Add(propertyInfo);
								targetChain.Add(target);
								target = propertyInfo.GetValue(target);
							}
						}
						catch (Exception)
						{
							continue;
						}
					}
					// Each entry is first tried through a setter delegate cached statically under
					// the path reference XOR the component type's hash. On a miss, or when the
					// cached type yields no converted value, the path is walked segment by
					// segment.
					for (; propertyIndex < componentPropertyInfo.Length; propertyIndex++)
					{
						ComponentPropertyInfo aComponentPropertyInfo = componentPropertyInfo[propertyIndex];
						if (aComponentPropertyInfo.componentIndex != i)
							break;
						
						object target = component;
						Type targetType = target.GetType();
						
						int hash = aComponentPropertyInfo.propertyPathReference ^ targetType.GetHashCode();
						FastInvokeFunc fastInvokeFunc;
						if (fastInvokeFuncDictionary.TryGetValue(hash, out fastInvokeFunc))
						{
							object convertedValue = ConvertToValueObject(fastInvokeFunc.valueType, aComponentPropertyInfo.valueData, cultureInfo);
							if (convertedValue != null)
							{
								fastInvokeFunc.func(target, new object[] { convertedValue });
								continue;
							}
						}
						
						PropertyInfo pObject = null;
						object pTarget = null;
						FieldInfo fObject = null;
						object fParent = null;
						
						string aPropertyPath = GetStringFromStringPool(aComponentPropertyInfo.propertyPathReference);
						
						int startIndex = 0;
						int splitIndex = 0;
						int propertyPathLength = aPropertyPath.Length;
						
						while (startIndex < propertyPathLength)
						{
							string propertyName = SplitPropertyPath(aPropertyPath, propertyPathLength, ref startIndex, ref splitIndex);
							
							try
							{
								int elementIndex = -1;
								
								// A trailing "$" marks an array length change (elementIndex -2),
								// and "[n]" selects element n; plain names keep -1. Example:
								// "items[3]" becomes name "items" with index 3. An empty segment
								// throws here and ends the walk through the catch.
								char last_char = propertyName[propertyName.Length - 1];
								
								if (last_char == '$')
								{
									elementIndex = -2;
									propertyName = propertyName.Substring(0, propertyName.Length - 1);
								}
								else if (propertyName[propertyName.Length - 1] == ']')
								{
									int open_p = propertyName.IndexOf("[");
									elementIndex = Convert.ToInt32(propertyName.Substring(open_p + 1, propertyName.Length - open_p - 2));
									propertyName = propertyName.Substring(0, open_p);
								}
								
								// Writable public properties take priority over fields of the same
								// name.
								PropertyInfo property = targetType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | bindingFlags);

								if (property != null && property.CanWrite)
								{
									targetType = property.PropertyType;
									pObject = property;
									pTarget = target;
									
									// At the leaf the setter runs through a fast delegate when one
									// can be built, otherwise through plain reflection; a null
									// conversion leaves the walk running.
									if (splitIndex == propertyPathLength)
									{
										object convertedValue = ConvertToValueObject(targetType, aComponentPropertyInfo.valueData, cultureInfo);
										if (convertedValue != null)
										{
											MethodInfo methodInfo = property.GetSetMethod();
											Func<object, object[], object> fastCreator = DelegateSupport.FastInvokeFunc(methodInfo);
											if (fastCreator != null)
											{
												if (component == target) // we do not want to cache misses
													fastInvokeFuncDictionary[hash] = new FastInvokeFunc(fastCreator, targetType);
												
												fastCreator(target, new object[] { convertedValue });
											}
											else
											{
												methodInfo.Invoke(target, new object[] { convertedValue });	
											}		
											
											break;
										}
								
									}
									else
									{
										// Reads the intermediate property value and continues on
										// it; the field branch later writes a changed value back
										// through pObject.
										target = property.GetValue(target, null);
									}
								}
								else
								{
									// Falls back to fields, public or not, when no writable
									// property matches.
									FieldInfo field = targetType.GetField(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | bindingFlags);
									if (field != null)
									{
										targetType = field.FieldType;
										
										if (splitIndex == propertyPathLength)
										{					
											if (elementIndex != -1)
											{
												object fieldValue = field.GetValue(target);
												
												if (fieldValue is Array)
												{
													Array fieldArray = (Array)fieldValue;
													
													// Copies the overlapping elements into a new array
													// of the stored length. New slots get a
													// default-constructed element when the element
													// type's direct base is not UnityEngine.Object and
													// it has a parameterless constructor. Example:
													// growing 2 elements to 4 copies 2 and constructs 2.
													if (elementIndex == -2) /// array length modification
													{
														object convertedValue = ConvertToValueObject(typeof(int), aComponentPropertyInfo.valueData, cultureInfo);
														
														if (convertedValue != null)
														{
															int newArraySize = (int)convertedValue;
															Type elementType = fieldArray.GetType().GetElementType();
															Array newArray = Array.CreateInstance(elementType, newArraySize);
															Array.Copy(fieldArray, newArray, Math.Min(fieldArray.Length, newArray.Length));
															
															if (elementType.BaseType != typeof(UnityEngine.Object))
															{															
																ConstructorInfo elementTypeConstructor = elementType.GetConstructor(new Type[] {});
																if (elementTypeConstructor != null)
																{
																	for (int j = fieldArray.Length, n2 = newArray.Length; j < n2; j++)
																	{
																		newArray.SetValue(elementTypeConstructor.Invoke(new object[] { }), j);
																	}
																}
															}

															field.SetValue(target, newArray);
														}
													}
													else
													{
														targetType = fieldArray.GetType().GetElementType();
														
														object convertedValue = ConvertToValueObject(targetType, aComponentPropertyInfo.valueData, cultureInfo);
														if (convertedValue != null)
														{
															// Indices at or past the end are ignored; only
															// existing elements are replaced.
															if (elementIndex  < fieldArray.Length) /// modification of existing array element
															{
																fieldArray.SetValue(convertedValue, elementIndex);
															}
														}
													}
												}
											}
											else
											{
												object convertedValue = ConvertToValueObject(targetType, aComponentPropertyInfo.valueData, cultureInfo);
												if (convertedValue != null)
												{
													field.SetValue(target, convertedValue); // field modification
													// After setting a field on an intermediate value,
													// stores that value back one level up, through the
													// last property setter or remembered field, so
													// changes to struct copies reach their owner.
													if (pObject != null && pTarget != null)
													{
														DelegateSupport.FastInvoke(pObject.GetSetMethod(), pTarget, new object[] {target});
													}
													else if (fObject != null && fParent != null)
													{
														fObject.SetValue(fParent, target);
													}
												}
											}
											break;
										}
										else
										{
											// Steps into element n by calling MoveNext n+1 times;
											// e.g. index 2 moves three times. A null element is
											// replaced, for the rest of the walk, by a new
											// instance of the array element type. fObject is
											// cleared so no field write-back goes through the
											// collection.
											if (elementIndex >= 0)
											{	
												target = field.GetValue(target);
												
												System.Collections.IEnumerable enumerable = target as System.Collections.IEnumerable;
												System.Collections.IEnumerator enumerator = enumerable.GetEnumerator();
												while (elementIndex-- >= 0)
													enumerator.MoveNext();
												if (enumerator.Current == null)
												{
													Type elementType = target.GetType().GetElementType();
													
													ConstructorInfo elementTypeConstructor = elementType.GetConstructor(new Type[] {});
													if (elementTypeConstructor != null)
													{
														target = elementTypeConstructor.Invoke(new object[] { });
													}
												}
												else
												{
													target = enumerator.Current;
												}
												targetType = target.GetType();
												fObject = null;
											}
											else
											{
												// Remembers the field and its owner for the
												// write-back after a leaf field is set.
												fObject = field;
												fParent = target;
												target = field.GetValue(target);
											}
										}
									}
								}
							}
							catch (Exception)
							{
								// Any failure ends the walk for this entry.
								break;
							}
						}
					}
				}
			}
		}
		
        /// <summary>
        /// True when go is one of the live copies made by RepositionGameObjects.
        /// </summary>
        public bool ContainsGameObject(GameObject go)
        {
            return Array.FindIndex(prefabGameObjectInfo, delegate(PrefabLinkInternals.PrefabGameObjectInfo x) 
            { 
                return x.activeGameObject == go; 
            }) >= 0;
        }	

		/// <summary>
		/// Caches resolved types statically by string reference. The type name comes from the
		/// string pool and goes through Type.GetType, so a name that cannot be resolved is cached
		/// with a null assemblyType. References with no pooled string return null and are not
		/// cached.
		/// </summary>
		internal PrefabLinkAssemblyType GetAssemblyType(int reference)
		{
			PrefabLinkAssemblyType prefabLinkAssemblyType = null;

			if (!globalAssemblyTypePool.TryGetValue(reference, out prefabLinkAssemblyType))
			{
				string assemblyString = GetStringFromStringPool(reference);
				if (assemblyString != null)
				{
					prefabLinkAssemblyType = new PrefabLinkInternals.PrefabLinkAssemblyType();
					prefabLinkAssemblyType.assemblyString = assemblyString;
					prefabLinkAssemblyType.assemblyType = Type.GetType(assemblyString);
					globalAssemblyTypePool.Add(reference, prefabLinkAssemblyType);
				}
			}

			return prefabLinkAssemblyType;
		}

		/// <summary>
		/// Strings are keyed by their GetHashCode value. On a miss, this component's serialized
		/// stringPool is merged into the static pool first; the result is null if no string
		/// matches.
		/// </summary>
		public string GetStringFromStringPool(int reference)
		{
			string result = null;

			if (!globalStringPool.TryGetValue(reference, out result))
			{
				result = AddSerializedStringsToGlobalStringPool(reference);
			}

			return result;
		}

		/// <summary>
		/// Scans every serialized string. It returns the one whose hash equals reference, the last
		/// one when several match. Unseen strings are added to the static pool, and strings already
		/// pooled are replaced with the pooled instance so equal entries share one object.
		/// </summary>
		string AddSerializedStringsToGlobalStringPool(int reference)
		{
			string result = null;
			
			if (stringPool != null)
			{
				for (int i = 0, n = stringPool.Length; i < n; i++)
				{
					string str = stringPool[i];
					
					int hash = str.GetHashCode();
					if (hash == reference)
						result = str;
					
					string rstr = null;
					if (globalStringPool.TryGetValue(hash, out rstr))
						stringPool[i] = rstr;
					else
						globalStringPool[hash] = str;
				}
			}
			
			return result;
		}


		/// <summary>
		/// Add throws on a repeated hash, so each list must not repeat a hash already in the pool;
		/// a null list adds nothing.
		/// </summary>
		void InitialiseAddStringsToGlobalStringPool(string[] stringToPools)
		{
			if (stringToPools == null)
				return;
			
			foreach (string str in stringToPools)
			{
				int hash = str.GetHashCode();
				globalStringPool.Add(hash, str);
			}			
		}

		/// <summary>
		/// The pool is rebuilt when absent or empty. Assembly names and global strings are added
		/// with Add. Legacy strings use assignment, so they overwrite entries with the same hash.
		/// Project strings are added last with Add and must not repeat any earlier hash.
		/// </summary>
		void InitialiseGlobalStringPool()
		{
			if (globalAssemblyTypePool == null)
				globalAssemblyTypePool = new Dictionary<int, PrefabLinkAssemblyType>();

			if (globalStringPool == null || globalStringPool.Count == 0)
			{
				globalStringPool = new Dictionary<int, string>();

				InitialiseAddStringsToGlobalStringPool(PrefabLinkGlobals.PrefabLinkGlobalAssemblies);
				InitialiseAddStringsToGlobalStringPool(PrefabLinkGlobals.PrefabLinkGlobalStrings);

                foreach (string str in PrefabLinkGlobals.PrefabLinkGlobalStrings_Legacy) // legacy support
				{
					globalStringPool[str.GetHashCode()] = str;
				}

                InitialiseAddStringsToGlobalStringPool(ProjectGlobals.PrefabLinkGlobalStrings);
			}
		}

		/// <summary>
		/// Decodes a stored int by target type. float reinterprets the int's bits; int is used
		/// directly, and bool is true for nonzero. For strings, enum names, vectors and quaternions
		/// it is a byte offset into dataStream. Strings are a 16-bit length then UTF-8 bytes, so
		/// offset 10 with length 3 reads bytes 12 to 14; vectors are consecutive 4-byte floats.
		/// Unity object types index objectReferenceInfo. PhysicMaterial and arrays give null, which
		/// callers treat as nothing to apply.
		/// </summary>
		public object ConvertToValueObject(Type valueType, int propertyValue, CultureInfo cultureInfo)
		{
			if (valueType == typeof(float))
			{
				Byte[] data = BitConverter.GetBytes(propertyValue);
				return BitConverter.ToSingle(data, 0);
			}
			if (valueType == typeof(int))
			{
				return propertyValue;
			}
			if (valueType == typeof(bool))
			{
				return propertyValue != 0;
			}
			if (valueType == typeof(string))
			{
				Int16 length = BitConverter.ToInt16(dataStream, propertyValue);	
				string result = length > 0 ? System.Text.Encoding.UTF8.GetString(dataStream, propertyValue + 2, length) : string.Empty;
				return result;
			}
			if (valueType == typeof(Vector2))
			{
				float x = BitConverter.ToSingle(dataStream, propertyValue);
				float y = BitConverter.ToSingle(dataStream, propertyValue + 4);
				return new Vector2(x, y);
			}
			if (valueType == typeof(Vector3))
			{
				float x = BitConverter.ToSingle(dataStream, propertyValue);
				float y = BitConverter.ToSingle(dataStream, propertyValue + 4);
				float z = BitConverter.ToSingle(dataStream, propertyValue + 8);
				return new Vector3(x, y, z);
			}
			if (valueType == typeof(Vector4))
			{
				float x = BitConverter.ToSingle(dataStream, propertyValue);
				float y = BitConverter.ToSingle(dataStream, propertyValue + 4);
				float z = BitConverter.ToSingle(dataStream, propertyValue + 8);
				float w = BitConverter.ToSingle(dataStream, propertyValue + 12);
				return new Vector4(x, y, z, w);
			}
			if (valueType == typeof(Quaternion))
			{
				float x = BitConverter.ToSingle(dataStream, propertyValue);
				float y = BitConverter.ToSingle(dataStream, propertyValue + 4);
				float z = BitConverter.ToSingle(dataStream, propertyValue + 8);
				float w = BitConverter.ToSingle(dataStream, propertyValue + 12);
				return new Quaternion(x, y, z, w);
			}
			if (valueType == typeof(PhysicMaterial))
			{
				return null;
			}
			if (valueType.IsSubclassOf(typeof(System.Enum)))
			{	
				Int16 length = BitConverter.ToInt16(dataStream, propertyValue);	
				string str = length > 0 ? System.Text.Encoding.UTF8.GetString(dataStream, propertyValue + 2, length) : string.Empty;
				return Enum.Parse(valueType, str);
			}
			if (valueType.IsClass && valueType.IsSubclassOf(typeof(UnityEngine.Object)))
			{
				// Negative indices, null entries and objects with instance ID 0 all give null.
				if (propertyValue >= 0)
				{
					UnityEngine.Object result = objectReferenceInfo[propertyValue];
					if (result != null && result.GetInstanceID() != 0)
					{
						return result;
					}
				}

				return null;
			}
			if (valueType.IsArray)
			{
				return null;
			}
			
			// Any other type goes through Convert.ChangeType with the current thread's culture; a
			// failed conversion throws into the caller's catch.
			return Convert.ChangeType(propertyValue, valueType, cultureInfo);
		}

		// Marker attribute for members that PrefabLink itself must not serialize; the plain
		// System.NonSerialized attribute is used where the member should be skipped by Unity.
		[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field)]
		public sealed class NonSerializedAttribute : Attribute
		{
			/// <summary>
			/// Looks only at attributes declared on the member itself, since inherit is false.
			/// </summary>
			public static bool DontSerialize(MemberInfo info)
			{
				return info.GetCustomAttributes(typeof(PrefabLink.NonSerializedAttribute), false).Length > 0;
			}
		}
		 
		/// <summary>
		/// Pairs a setter delegate with the property type that values must be converted to before
		/// calling it.
		/// </summary>
		internal struct FastInvokeFunc
		{
			internal Func<System.Object, System.Object[], System.Object> func;
			internal Type valueType;
			
			internal FastInvokeFunc(Func<System.Object, System.Object[], System.Object> fnc, Type vtype)
			{
				func = fnc;
				valueType = vtype;
			}
		}
		/// <summary>
		/// Static caches shared by every PrefabLink: setters keyed by path reference XOR component
		/// type hash, strings keyed by string hash, and resolved types keyed by string reference.
		/// </summary>
		static Dictionary<int, FastInvokeFunc> fastInvokeFuncDictionary = new Dictionary<int, FastInvokeFunc>();
		static Dictionary<int, string> globalStringPool = null;
		static Dictionary<int, PrefabLinkAssemblyType> globalAssemblyTypePool = null;

		#region New Shim

		/// <summary>
		/// Data serialized with a lower version use BuildPrefabLinkHash_Deprecated.
		/// </summary>
		private const int serializedVersionConst = 10;
		/// <summary>
		/// Starting value of every link hash; changing it changes all hashes.
		/// </summary>
		private const uint prefabLinkHashSeed = 1444728091;
		/// <summary>
		/// Selects the hash scheme, and at 8 or below turns on case-insensitive member lookup.
		/// </summary>
		[SerializeField] int prefabLinkVersion;
		[SerializeField] GameObject prefabLink;
		
		[SerializeField][HideInInspector] string prefabLinkAssetGuid;

		/// <summary>
		/// Destroyed together with the generated copy in OnDestroy.
		/// </summary>
		[SerializeField] public GameObject prefabGameObjectContainer;
		
		/// <summary>
		/// Serialized strings that are merged into the static pool on demand; entries may be
		/// swapped for pooled instances.
		/// </summary>
		[SerializeField] public string[] stringPool;
		/// <summary>
		/// Byte store that string, enum and vector values point into by offset.
		/// </summary>
		[SerializeField] public byte[] dataStream;

		/// <summary>
		/// Override targets; field and property entries refer to them by componentIndex.
		/// </summary>
		[SerializeField] public PrefabComponentInfo[] prefabComponentInfo;
		[SerializeField] public ComponentFieldInfo[] componentFieldInfo;
		[SerializeField] public ComponentPropertyInfo[] componentPropertyInfo;
		[SerializeField] public ComponentPropertyModificationInfo[] componentPropertyModificationInfo;
		[SerializeField] public ComponentGameObjectInfo[] componentGameObjectInfo;
		[SerializeField] public PrefabGameObjectInfo[] prefabGameObjectInfo;
		/// <summary>
		/// Unity objects that object-typed values index into.
		/// </summary>
		[SerializeField] public UnityEngine.Object[] objectReferenceInfo;

        /// <summary>
        /// Runtime state built by CreatePrefab and not saved by Unity: the generated copy, the
        /// nearest PrefabRoot, the link that created this one, and the hash-to-link map used to
        /// resolve override targets.
        /// </summary>
        [System.NonSerialized] internal GameObject prefabInstance;
        [System.NonSerialized] internal PrefabRoot prefabRoot;
        [System.NonSerialized] public PrefabLink parentPrefabLink;
        [System.NonSerialized] public Dictionary<int, PrefabLink> prefabLinkDictionary;

		#endregion
	}
}
