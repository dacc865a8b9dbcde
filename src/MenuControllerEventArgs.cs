using UnityEngine;
using System;

/**
 * Event for menu mode changes.
 */
public sealed class MenuModeChangedEventArgs : EventArgs
{
    /// <summary>
    /// OldMode is the mode being left and NewMode the mode being entered.
    /// </summary>
    public MenuController.MenuModes OldMode;
	public MenuController.MenuModes NewMode;
}

/**
 * Return data for new menu state.
 */
public sealed class MenuModeData
{
	public MenuController.MenuModes mode;

	public MetaID userMetaID;

	public int userInt1;
	
	public int userInt2;
}
