/*
 * Keeps a fixed table of 365 slots that track loaded card and UI graphics by asset path, split
 * into ranges per graphic type, with reference counts. LoadAsset and PreLoadAsset claim a slot, or
 * reuse the one that already holds the path, then start at most one AssetManager load per path.
 * Callers waiting on the same path are queued in cardLoadingAssets, and AssetLoaded or
 * AssetPreLoaded calls them all back when the load completes. Callers then take references with
 * AddAsset and drop them with RemoveAsset. A slot at zero references is unloaded and stamped from
 * a release counter, so FindFreeAssetSlot reuses the least recently released slot first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CardAsset // stores card asset path and ref count
{
    public string 	assetPath;
    /// <summary>
    /// Count of holders added through AddAsset. RemoveAsset clamps it at zero, and a slot is only
    /// free for reuse while it is zero or below.
    /// </summary>
    public int 		refCount;
    /// <summary>
    /// Set when a load claims the slot, so FindFreeAssetSlot will not hand the slot out again
    /// before the requester calls AddAsset, RemoveAsset or ClearLoadingFlag.
    /// </summary>
    public bool		loading;
    /// <summary>
    /// Stamp from the manager's release counter. It is 0 for a slot that has never been released
    /// and 1 or more after a release, and a lower value means the slot was released earlier.
    /// </summary>
    public int		releaseCount;
}

[Serializable]
public class CardLoadingAsset // stores the delegates of cards currently loading
{
    public string				assetPath;
    /// <summary>
    /// Callbacks queued by LoadAsset for this path. The list stays empty for an entry created only
    /// by a preload.
    /// </summary>
    public List<AssetManager.AssetLoadedDelegate> assetLoadedDelegates = new List<AssetManager.AssetLoadedDelegate>();
}

public class CardMaterialManager : MonoSingletonAuto<CardMaterialManager>
{
	/// <summary>
	/// Per-type slot budgets. Each type owns a contiguous range of cardAssets in declaration order,
	/// so changing one budget shifts every later start index.
	/// </summary>
	const int		maxSmallCardAssets 				= 120;
	const int		maxLargeCardAssets 				= 4;
	const int		maxMapIconAssets				= 64; 
	const int		maxBuildingBannerAssets			= 4;
	const int		maxBuildingThumbnailAssets		= 64;
	const int		maxMapModelAssets				= 64;
    const int       maxCharHeadAssets               = 35;
	const int       maxSpinForCashUI                = 10;
	/// <summary>
	/// 120+4+64+4+64+64+35+10 = 365 slots in total.
	/// </summary>
	const int		maxMaterials					= maxSmallCardAssets+maxLargeCardAssets
													+maxMapIconAssets
													+maxBuildingBannerAssets
													+maxBuildingThumbnailAssets
													+maxMapModelAssets
													+maxCharHeadAssets
													+maxSpinForCashUI;
													
	/// <summary>
	/// With the current budgets the ranges are: small 0–119, large 120–123, map icon 124–187,
	/// banner 188–191, thumbnail 192–255, map model 256–319, char head 320–354, spin-for-cash
	/// 355–364.
	/// </summary>
	const int		smallCardStart					= 0;
	const int		largeCardStart					= maxSmallCardAssets;
	const int		mapIconStart					= maxSmallCardAssets+maxLargeCardAssets;
	const int		buildingBannerStart				= maxSmallCardAssets+maxLargeCardAssets+
														maxMapIconAssets;
	const int		buildingThumbnailStart			= maxSmallCardAssets+maxLargeCardAssets+
														maxMapIconAssets+maxBuildingBannerAssets;
	const int		mapModelStart					= maxSmallCardAssets+maxLargeCardAssets+
														maxMapIconAssets+maxBuildingBannerAssets+
														maxBuildingThumbnailAssets;
	const int		charHeadStart					= maxSmallCardAssets+maxLargeCardAssets+
														maxMapIconAssets+maxBuildingBannerAssets+
														maxBuildingThumbnailAssets+maxMapModelAssets;
	const int		spinForCashUIStart				= maxSmallCardAssets+maxLargeCardAssets+
														maxMapIconAssets+maxBuildingBannerAssets+
														maxBuildingThumbnailAssets+maxMapModelAssets+
														maxCharHeadAssets;								
	
	
    public CardAsset[] 				cardAssets = new CardAsset[ maxMaterials ];
    /// <summary>
    /// One entry per path with a load in flight. While an entry exists, further requests for that
    /// path join it instead of starting another AssetManager load.
    /// </summary>
    public List<CardLoadingAsset>	cardLoadingAssets = new List<CardLoadingAsset>();
    /// <summary>
    /// Number of pending entries created by preloads. AssetPreLoaded decrements it when such a load
    /// finishes.
    /// </summary>
    public int						preLoadCount;
	/// <summary>
	/// Next stamp handed to a released slot. It starts at 1 so that released slots always sort
	/// after never-used slots, which hold 0.
	/// </summary>
	int								releaseCount;
	
	public override void OnCreate() 	// initialises the empty card asset slots
    {
        for (int cardIndex = 0; cardIndex < cardAssets.Length; cardIndex++)
        {
            CardAsset newAsset = new CardAsset();
            newAsset.assetPath = string.Empty;
            newAsset.refCount = 0;
			newAsset.loading = false;
			newAsset.releaseCount = 0;
						
            cardAssets[cardIndex] = newAsset;
        }
		
		// Starting the counter at 1 keeps never-used slots (stamp 0) first in line for
		// FindFreeAssetSlot.
		releaseCount = 1;
		
		preLoadCount = 0;
    }
	
	/// <summary>
	/// Claims a slot for the path if no slot holds it, then makes sure a pending entry exists.
	/// Returns false only when the type's range has no free slot. It does not check whether the
	/// asset is already loaded.
	/// </summary>
	public bool PreLoadAsset( string assetPath, CardDefinitionManager.CardGFXType gfxType )
	{
		int cardAssetIndex = cardAssets.FindIndex( 0, x => x.assetPath.ToLower() == assetPath.ToLower() );
		if ( cardAssetIndex == -1 )
		{
			int freeAssetSlot = FindFreeAssetSlot( gfxType );
			if ( freeAssetSlot == -1 )
				return false;
			
			if ( freeAssetSlot != -1 )
			{
				CardAsset cardAsset = cardAssets[freeAssetSlot];
				// The reused slot may still name an asset left at zero references, so that asset
				// is unloaded before the slot is overwritten.
				if ( cardAsset.assetPath != string.Empty )
				{
					AssetManager.UnloadAsset( cardAsset.assetPath );
				}
				
				cardAsset.assetPath = assetPath;
				cardAsset.refCount = 0;
				cardAsset.loading = true;
				
				cardAssets[freeAssetSlot] = cardAsset;
			}
		}
		
		AssetRef assetRef = AssetManager.FindAssetByPartialPath( assetPath );
		
		// is this asset already loading (from a LoadAsset)
		if ( cardLoadingAssets.FindIndex( x => x.assetPath.ToLower() == assetPath.ToLower() ) != -1 )
        {
			// A LoadAsset is already in flight, so only the pending entry is ensured. That entry
			// already exists, so the preload count is not raised here.
			AddAssetPreLoading( assetPath );
		}
        else // not already loading 
        {
			// Creates the pending entry without a callback and starts the load, routing completion
			// to AssetPreLoaded.
			AddAssetPreLoading( assetPath );
			AssetManager.LoadAsset( assetPath, AssetPreLoaded, true );
		}
		
		return true;
	}
	
    /// <summary>
    /// Returns false only when no slot can be claimed. Otherwise the delegate is either called
    /// immediately, if AssetManager already holds the asset, or queued until the load completes.
    /// </summary>
    public bool LoadAsset( string assetPath, AssetManager.AssetLoadedDelegate assetLoadedDelegate, CardDefinitionManager.CardGFXType gfxType )
    {
        int cardAssetIndex = cardAssets.FindIndex( 0, x => x.assetPath.ToLower() == assetPath.ToLower() );
        if ( cardAssetIndex == -1 )
        {
            int freeAssetSlot = FindFreeAssetSlot( gfxType );
			if ( freeAssetSlot == -1 )
				return false;
			
            if ( freeAssetSlot != -1 )
            {
                CardAsset cardAsset = cardAssets[freeAssetSlot];

                // Evicts the previous occupant of a reused slot before the new path takes it over.
                if ( cardAsset.assetPath != string.Empty )
                {
                    AssetManager.UnloadAsset( cardAsset.assetPath );
                }

                cardAsset.assetPath = assetPath;
                cardAsset.refCount = 0;
				cardAsset.loading = true;

                cardAssets[freeAssetSlot] = cardAsset;
            }
        }

        AssetRef assetRef = AssetManager.FindAssetByPartialPath( assetPath );
        // Only the first request for a path starts an AssetManager load. Later requests, including
        // ones joining a preload, append their delegate to the existing entry, and whichever
        // completion callback was registered first delivers them all.
        if ( assetRef == null || assetRef.Asset == null )
        {
			// is this asset already loading (from a preload)
			if ( cardLoadingAssets.FindIndex( x => x.assetPath.ToLower() == assetPath.ToLower() ) != -1 )
	        {
				AddAssetLoading( assetPath, assetLoadedDelegate );
			}
	        else // not already loading 
	        {
		        AddAssetLoading( assetPath, assetLoadedDelegate );
		        AssetManager.LoadAsset( assetPath, AssetLoaded, true );
			}
        }
		else if ( assetRef != null && assetRef.Asset != null )
        {
            // Already loaded, so the callback runs synchronously, before LoadAsset returns.
            assetLoadedDelegate( assetRef );
        }

        return true;
    }

    /// <summary>
    /// Completion callback for loads started by LoadAsset. If Reset has cleared the pending list in
    /// the meantime, no entry matches and nothing is called.
    /// </summary>
    public void AssetLoaded( AssetRef aref )
    {
        int cardLoadingAssetIndex = cardLoadingAssets.FindIndex( x => x.assetPath.ToLower() == aref.AssetPath.ToLower() );
        if ( cardLoadingAssetIndex != -1 )
        {
            CardLoadingAsset loadingAssets  = cardLoadingAssets[cardLoadingAssetIndex];
            
            foreach ( AssetManager.AssetLoadedDelegate del in loadingAssets.assetLoadedDelegates )
            {
                del( aref );
            }
			
			// The entry is removed only after every queued delegate has run, so a delegate that
			// requests the same path again joins this entry rather than starting a new load.
			cardLoadingAssets.RemoveAt( cardLoadingAssetIndex );
        }
    }
	
	/// <summary>
	/// Same as AssetLoaded, but it also counts down preLoadCount. Delegates added by a LoadAsset
	/// that joined the preload are called here too.
	/// </summary>
	public void AssetPreLoaded( AssetRef aref )
    {
		// finished loading 
		
        int cardLoadingAssetIndex = cardLoadingAssets.FindIndex( x => x.assetPath.ToLower() == aref.AssetPath.ToLower() );
        {
			if ( cardLoadingAssetIndex != -1 )
			{
				foreach ( AssetManager.AssetLoadedDelegate del in cardLoadingAssets[cardLoadingAssetIndex].assetLoadedDelegates )
				{
					del( aref );
				}
				
				cardLoadingAssets.RemoveAt( cardLoadingAssetIndex );
				preLoadCount--;
			}
        }
    }

    /// <summary>
    /// Adds the delegate to the path's existing pending entry, or creates the entry. It does not
    /// start a load itself.
    /// </summary>
    private void AddAssetLoading( string assetPath, AssetManager.AssetLoadedDelegate del )
    {
        int cardLoadingAssetIndex = cardLoadingAssets.FindIndex( x => x.assetPath.ToLower() == assetPath.ToLower() );
        if ( cardLoadingAssetIndex != -1 )
        {
            cardLoadingAssets[cardLoadingAssetIndex].assetLoadedDelegates.Add( del );
        }
        else
        {
            CardLoadingAsset newLoadingAsset = new CardLoadingAsset();
            newLoadingAsset.assetPath = assetPath;
            newLoadingAsset.assetLoadedDelegates.Add( del );

            cardLoadingAssets.Add( newLoadingAsset );
        }
    }
	
	/// <summary>
	/// Creates a callback-free entry only if none exists. preLoadCount therefore rises once per
	/// preload that actually starts a load.
	/// </summary>
	private void AddAssetPreLoading( string assetPath )
    {
        int cardLoadingAssetIndex = cardLoadingAssets.FindIndex( x => x.assetPath.ToLower() == assetPath.ToLower() );
        
		if ( cardLoadingAssetIndex == -1 )
        {
            CardLoadingAsset newLoadingAsset = new CardLoadingAsset();
            newLoadingAsset.assetPath = assetPath;

            cardLoadingAssets.Add( newLoadingAsset );
			preLoadCount++;
        }
    }

    /// <summary>
    /// Returns true while any load is pending, whether it was started by a preload or by LoadAsset.
    /// </summary>
    public bool AreAssetsLoading()
    {
		return cardLoadingAssets.Count > 0 ? true : false;
    }
	
	public void UnLoadAsset( string assetPath )
	{
		AssetManager.UnloadAsset( assetPath );
	}

	/// <summary>
	/// Lets a requester release a slot that it claimed but will not AddAsset, so the slot becomes
	/// reusable once its reference count is zero.
	/// </summary>
	public void ClearLoadingFlag( string assetPath )
	{
		int cardAssetIndex = cardAssets.FindIndex( 0, x => x.assetPath.ToLower() == assetPath.ToLower() );
		if ( cardAssetIndex != -1 )
		{
			cardAssets[cardAssetIndex].loading = false;
		}
	}

	/// <summary>
	/// Returns the index within the type's range of a slot with no references, not loading, and the
	/// lowest release stamp, or -1 if there is none. Ties keep the earliest index because the
	/// comparison is strict. For example, free slots stamped 0, 5 and 2 give the slot stamped 0,
	/// while free slots stamped only 5 and 2 give the one stamped 2.
	/// </summary>
	public int FindFreeAssetSlot( CardDefinitionManager.CardGFXType gfxType )
	{
		int maxValue = Int32.MaxValue;
		int foundCard = -1;
		
		int start = 0;
		int len = 0;
		
		switch( gfxType )
		{
		case CardDefinitionManager.CardGFXType.Small:
			start = smallCardStart;
			len = maxSmallCardAssets;
			break;
		case CardDefinitionManager.CardGFXType.Large:
			start = largeCardStart;
			len = maxLargeCardAssets;
			break;
		// HUD requests draw from the same slots as Small.
		case CardDefinitionManager.CardGFXType.HUD:
			start = 0;
			len = maxSmallCardAssets;
			break;
		case CardDefinitionManager.CardGFXType.MapIcon:
			start = mapIconStart;
			len = maxMapIconAssets;
			break;
		case CardDefinitionManager.CardGFXType.BuildingBanner:
			start = buildingBannerStart;
			len = maxBuildingBannerAssets;
			break;
		case CardDefinitionManager.CardGFXType.BuildingThumbnail:
			start = buildingThumbnailStart;
			len = maxBuildingThumbnailAssets;
			break;
		case CardDefinitionManager.CardGFXType.MapModel:
			start = mapModelStart;
			len = maxMapModelAssets;
			break;
		case CardDefinitionManager.CardGFXType.CharHead:
			start = charHeadStart;
			len = maxCharHeadAssets;
			break;
		case CardDefinitionManager.CardGFXType.SpinForCashUI:
			start = spinForCashUIStart;
			len = maxSpinForCashUI;
			break;
		}
		
		// A type not matched by the switch leaves len at 0, so the loop does not run and the
		// method returns -1.
		for( int i = start; i < start + len; ++i )
		{
			if (	cardAssets[i].refCount <= 0
				&& 	!cardAssets[i].loading
				&& 	cardAssets[i].releaseCount < maxValue
			  )
			{
				maxValue = cardAssets[i].releaseCount;
				foundCard = i;
			}
		}

		return foundCard;	
	}
	
	
    /// <summary>
    /// Takes a reference once a load has been delivered, and clears the loading flag. If the path
    /// no longer has a slot, because it was evicted and reused while loading, the asset is unloaded
    /// and false is returned so the caller does not keep it.
    /// </summary>
    public bool AddAsset( string assetPath )
    {
        // search through the assets
        int cardAssetIndex = cardAssets.FindIndex( 0, x => x.assetPath.ToLower() == assetPath.ToLower() );

        // we've found it :)
        if ( cardAssetIndex != -1 )
        {
            cardAssets[cardAssetIndex].refCount++;
			cardAssets[cardAssetIndex].loading = false;
        }
        else // not found - must have been unloaded
        {
            AssetManager.UnloadAsset( assetPath );
            return false;
        }
		
        return true;
    }	
	
    /// <summary>
    /// Drops one reference. At zero the asset is unloaded and the slot emptied and stamped, which
    /// makes it the newest candidate for reuse.
    /// </summary>
    public void RemoveAsset( string assetPath )
    {
        // search through the assets
        int cardAssetIndex = cardAssets.FindIndex( 0, x => x.assetPath.ToLower() == assetPath.ToLower() );

        // we've found it
        if ( cardAssetIndex != -1 )
        {
			cardAssets[cardAssetIndex].loading = false;
            cardAssets[cardAssetIndex].refCount--;

            // fix out of range errors
            if ( cardAssets[cardAssetIndex].refCount < 0 )
            {
                cardAssets[cardAssetIndex].refCount = 0;
            }

            if ( cardAssets[cardAssetIndex].refCount == 0 )
            {
                AssetManager.UnloadAsset( assetPath );
                
                cardAssets[cardAssetIndex].assetPath = string.Empty;
				// The stamp is taken before the counter is incremented, so successive releases get
				// 1, 2, 3 and so on.
				cardAssets[cardAssetIndex].releaseCount = releaseCount;
				releaseCount++;
            }
        }
    }

    /// <summary>
    /// Unloads every slot and forgets all pending loads. Load callbacks that arrive afterwards find
    /// no entry and do nothing.
    /// </summary>
    public void Reset()
    {
        UnloadAllAssets();
        cardLoadingAssets.Clear();
        releaseCount = 1;
		preLoadCount = 0;
    }
	
	/// <summary>
	/// Clears every slot back to its never-used state. A stamp of 0 puts each slot back at the
	/// front of the reuse order.
	/// </summary>
	public void UnloadAllAssets()
    {
        for ( int cardIndex = 0; cardIndex < cardAssets.Length; cardIndex++ )
        {
            UnLoadAsset( cardAssets[ cardIndex ].assetPath );
			
						
            cardAssets[cardIndex].assetPath = string.Empty;
            cardAssets[cardIndex].refCount = 0;
			cardAssets[cardIndex].loading = false;
			cardAssets[cardIndex].releaseCount = 0;
        }
    }
	
}
