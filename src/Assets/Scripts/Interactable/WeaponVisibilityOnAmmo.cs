/*
 * Shows or hides a list of objects according to whether the sibling WeaponProjectile has clip ammo
 * or has raised its ammoVisible flag, calling SetActive only when the result changes.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class WeaponVisibilityOnAmmo : MonoBehaviour 
{
    public WeaponProjectile weaponOwner;
    public List<GameObject> objectList;

    bool previousVisibility = false;

	// Use this for initialization
	void Start () 
    {
        weaponOwner = GetComponent<WeaponProjectile>();
	}
	
    void Update()
    {
        if (    objectList == null 
            ||  objectList.Count == 0 
            ||  weaponOwner == null 
            )
            return;


        bool visibility = ( 0 < weaponOwner.GetCurrentClipAmmo() );
        
        // ammoVisible forces visibility for this frame only and is cleared here, so the weapon
        // must raise it again to keep the objects shown.
        if ( weaponOwner.ammoVisible )
        {
            visibility |= weaponOwner.ammoVisible;
            weaponOwner.ammoVisible = false;
        }

        if ( this.previousVisibility != visibility )
        {            
            foreach ( GameObject obj in objectList )            
                obj.SetActive( visibility );                                                         
            
            previousVisibility = visibility;
        }
    }
}
