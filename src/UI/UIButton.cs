/*
 * Button control that forwards press, release and leave input to UIControl and raises its own
 * click, release and leave events, unless it is disabled without operateDisabled. When
 * updateBorder is set, pressing appends " down" to the child border's atlas sprite name, and
 * releasing or leaving removes it.
 */
using System;
using UnityEngine;

public sealed class UIButton : UIControl
{
	public event Action<UIControl> onClickEvent;
	public event Action<UIControl> onReleaseEvent;
	public event Action<UIControl> onLeaveEvent;
	
	[SerializeField] protected bool updateBorder;
	[SerializeField] protected bool disabled;
	[SerializeField] protected bool operateDisabled;
	
	public int UserData {get; set;}
	
	public bool UpdateBorder
	{
		get {return updateBorder;}
		set {updateBorder = value;}
	}
	
	public bool Disabled
	{
		get {return disabled;}
		set 
		{
			// The change notification fires only when the value actually changes.
			if(disabled != value)
			{
				disabled = value;
				NotifyPropertyChanged("Disabled");
			}
		}
	}
	
	public bool OperateDisabled
	{
		get {return operateDisabled;}
		set 
		{
			if(operateDisabled != value)
			{
				operateDisabled = value;
				NotifyPropertyChanged("OperateDisabled");
			}
		}
	}
	
	public void OnDestroy()
	{
		// Clears this button's handlers together with the base ones before the base teardown runs.
		ResetAllEvents();
		base.OnDestroy();
	}
	
	public override void ResetAllEvents()
	{
		base.ResetAllEvents();
		
		onClickEvent = null;
		onReleaseEvent = null;
		onLeaveEvent = null;
	}

	protected override void OnClick(Vector2 clickPosition)
	{
		// A disabled button ignores input entirely, base handling included, unless operateDisabled
		// is set.
		if(!disabled || operateDisabled) {
			base.OnClick(clickPosition);
			
			UpdateDisplayState(true);
			
			if(onClickEvent != null)
		 		onClickEvent(this);
		}
	}
	
	protected override void OnRelease(Vector2 releasePosition)
	{
		if(!disabled || operateDisabled) {
			base.OnRelease(releasePosition);
			
			UpdateDisplayState(false);
			
			if(onReleaseEvent != null)
		 		onReleaseEvent(this);
		}
	}
	
	protected override void OnLeave(Vector2 releasePosition)
	{
		if(!disabled || operateDisabled) {
			base.OnLeave(releasePosition);
			
			UpdateDisplayState(false);
			
			if(onLeaveEvent != null)
		 		onLeaveEvent(this);
		}
	}
	
	private void UpdateDisplayState(bool pressed)
	{
		if(updateBorder)
		{
			UIBorder border = GetComponentInChildren<UIBorder>();
			if(border)
			{
				string suffix = " down";
				string sprite = border.AtlasSprite;
				// The suffix is checked first so that repeated presses or releases never stack it
				// or strip it twice: "ok" becomes "ok down" on press and "ok" again on release.
				bool hasSuffix = sprite.EndsWith(suffix);
				
	            if (pressed)
	            {
					if(!hasSuffix)
						border.AtlasSprite = sprite + suffix;
	            }
	            else
	            {
					if(hasSuffix)
						border.AtlasSprite = sprite.Remove(sprite.Length - suffix.Length, suffix.Length);
	            }
			}
			
		}
	}
	
	public void ForceReleaseEvent() 
	{
		// Simulates a release at the centre of FinalRect, so the same disabled check, sprite reset
		// and release event apply.
		OnRelease( FinalRect.center );
	}
}
