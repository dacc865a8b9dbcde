using System.Collections.Generic;
using UnityEngine;

// Base of the layout panels (stack panel, grid, dock panel, canvas, uniform grid): keeps the
// ordered list of child elements found under its transform, renders them, and by default lays
// them all over each other in its own rectangle.
public class UIPanel : UIElement
{
	[SerializeField]
	protected List<UIElement> children = new List<UIElement>();

	[SerializeField]
	protected bool clipContents = false;

	public List<UIElement> Children
	{
		get { return children; }
	}

	public override bool ClipContents
	{
		get { return clipContents; }
		set
		{
			if (clipContents != value)
			{
				clipContents = value;
				Invalidate(InvalidateFlags.RenderRecursive);
			}
		}
	}

	public override void AddChild(UIElement childToAdd)
	{
		if (childToAdd != null)
		{
			childToAdd.transform.parent = transform;
			if (!children.Contains(childToAdd))
			{
				children.Add(childToAdd);
			}
			childToAdd.Invalidate(InvalidateFlags.Measure);
			Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange);
		}
		base.AddChild(childToAdd);
	}

	public void InsertChild(int index, UIElement childToInsert)
	{
		if (childToInsert != null)
		{
			children.Remove(childToInsert);
			childToInsert.transform.parent = transform;
			children.Insert(Mathf.Clamp(index, 0, children.Count), childToInsert);
			childToInsert.Invalidate(InvalidateFlags.Measure);
			Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange);
		}
		base.AddChild(childToInsert);
	}

	public override void RemoveChild(UIElement childToRemove)
	{
		if (childToRemove != null && children.Remove(childToRemove))
		{
			Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange);
		}
		base.RemoveChild(childToRemove);
	}

	public override void DestroyChild(UIElement childToDestroy)
	{
		if (childToDestroy != null && children.Remove(childToDestroy))
		{
			Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange);
		}
		base.DestroyChild(childToDestroy);
	}

	// Destroys every child element; they are detached first so that the relationship refresh
	// before the end-of-frame destruction does not find them again.
	public void DestroyChildElements()
	{
		List<UIElement> toDestroy = new List<UIElement>(children);
		children.Clear();
		foreach (UIElement element in toDestroy)
		{
			if (element != null)
			{
				element.Parent = null;
				element.transform.parent = null;
				Destroy(element.gameObject);
			}
		}
		Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange);
	}

	// order[i] is the new position of the child that is now at position i.
	public override void ReOrderChildren(int[] order)
	{
		UIElement[] reordered = new UIElement[children.Count];
		for (int i = 0; i < children.Count && i < order.Length; ++i)
		{
			if (order[i] >= 0 && order[i] < reordered.Length)
			{
				reordered[order[i]] = children[i];
			}
		}
		List<UIElement> remaining = new List<UIElement>(children);
		children.Clear();
		foreach (UIElement element in reordered)
		{
			if (element != null)
			{
				children.Add(element);
				remaining.Remove(element);
			}
		}
		children.AddRange(remaining);
		InvalidateMeasure();
		base.ReOrderChildren(order);
	}

	// Keeps the current order of the known children, drops those that left the transform or
	// were switched off, and appends new active child elements in transform order.
	public override void RefreshParentChildRelationships()
	{
		base.RefreshParentChildRelationships();
		List<UIElement> found = new List<UIElement>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			UIElement element = transform.GetChild(i).GetComponent<UIElement>();
			if (element != null && element.gameObject.activeSelf)
			{
				found.Add(element);
			}
		}
		children.RemoveAll(x => x == null || !found.Contains(x));
		foreach (UIElement element in found)
		{
			if (!children.Contains(element))
			{
				children.Add(element);
			}
		}
	}

	protected override bool HasChild(UIElement element)
	{
		return children.Contains(element);
	}

	// The children that take part in layout: present and switched on.
	protected bool IsLaidOut(UIElement element)
	{
		return element != null && element.gameObject.activeSelf;
	}

	protected override Size MeasureOverride(Size constraint)
	{
		Size size = new Size();
		foreach (UIElement element in children)
		{
			if (!IsLaidOut(element))
			{
				continue;
			}
			element.Measure(constraint);
			if (element.ContributeToMeasure)
			{
				size.width = Mathf.Max(size.width, element.DesiredSize.width);
				size.height = Mathf.Max(size.height, element.DesiredSize.height);
			}
		}
		return size;
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		foreach (UIElement element in children)
		{
			if (IsLaidOut(element))
			{
				element.Arrange(new Rect(0, 0, arrangeSize.width, arrangeSize.height));
			}
		}
		return arrangeSize;
	}

	protected override void RenderOverride()
	{
		if (clipContents)
		{
			UIManager.Instance.ClippingStack.Push(UIClipper.MergeClipAreas(UIManager.Instance.GetClipPolygon(), UIClipper.CalculateWorldSpaceClipRect(this, true)));
		}
		for (int i = 0; i < children.Count; ++i)
		{
			if (children[i] != null)
			{
				children[i].Render(false);
			}
		}
		if (clipContents)
		{
			UIManager.Instance.ClippingStack.Pop();
		}
	}
}
