/*
 * Event data that pairs an incoming and an outgoing CoverPoint.
 */
using System;

public sealed class CoverPointEventArgs : EventArgs
{
	public CoverPoint coverPointIn;
	public CoverPoint coverPointOut;
}
