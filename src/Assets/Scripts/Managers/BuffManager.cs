/*
 * Stores one float per buff in an array indexed by the Buffs enum. Reset must run before any
 * UpdateBuff or GetBuff call, because only Reset creates that array. UpdatePlotBuff turns a text
 * buff name into one of the five plot slots, and ResetPlots sets those five slots back to zero.
 */
using System;
using UnityEngine;

public class BuffManager
{
	public enum Buffs
	{
		PlotHealthRestoreRate = 0,
		PlotDiscountWeaponPrice,
		PlotReduceBuildingTime,
		PlotSkipBuildingTime,
		PlotDiscountBuildingCost,
		
		/// <summary>
		/// NumberOfBuffs is not a buff; it sets the array length in Reset, so new buffs must be
		/// added above it.
		/// </summary>
		NumberOfBuffs
	};
	
	private float[]		buffs;
	
	private float		plotHealthRestoreRate;
	private float		plotDiscountWeaponPrice;
	private float		plotReduceBuildingTime;
	private float		plotSkipBuildingTime;
	private float		plotDiscountBuildingCost;
	
	public BuffManager()
	{
	}
	
	public void Reset()
	{
		// Creates a new array with every slot at 0. Until the first call, buffs is null and
		// indexing it throws NullReferenceException.
		buffs = new float[(int)Buffs.NumberOfBuffs];
	}
	
	public void ResetPlots()
	{
		UpdateBuff( Buffs.PlotHealthRestoreRate, 0.0f );
		UpdateBuff( Buffs.PlotDiscountWeaponPrice, 0.0f );
		UpdateBuff( Buffs.PlotReduceBuildingTime, 0.0f );
		UpdateBuff( Buffs.PlotSkipBuildingTime, 0.0f );
		UpdateBuff( Buffs.PlotDiscountBuildingCost, 0.0f );
	}
	
	public void UpdateBuff( Buffs buffIndex, float value )
	{
		buffs[(int)buffIndex] = value;
	}
	
	public void UpdatePlotBuff( String buffType, float value )
	{
		switch( buffType )
		{
		// An empty buff type is accepted and changes nothing.
		case "":
			break;
		case "HealthRestoreRate":
			UpdateBuff( Buffs.PlotHealthRestoreRate, value );
			break;
		case "DiscountWeaponPrice":
			UpdateBuff( Buffs.PlotDiscountWeaponPrice, value );
			break;			
		case "ReduceBuildingTime":
			UpdateBuff( Buffs.PlotReduceBuildingTime, value );
			break;			
		case "SkipBuildingTime":
			UpdateBuff( Buffs.PlotSkipBuildingTime, value );
			break;						
		case "DiscountBuildingCost":
			UpdateBuff( Buffs.PlotDiscountBuildingCost, value );
			break;
		default:
			// Any other unrecognised name throws rather than being ignored.
			throw new NotImplementedException( buffType + " not handled" );
		}
	}
	
	public float	GetBuff( Buffs buffIndex )
	{
		return buffs[(int)buffIndex];
	}
	
}
