using System.Collections.Generic;
using UnityEngine;

// Runs the UI: keeps each UIRoot's queues of elements waiting to be measured and arranged, the
// stack of clip areas while a root renders, the display definition (SD or HD, from the screen
// size) that UI lengths are scaled by, and each frame hands the pointer to the active roots so
// their controls receive OnClick/OnDrag/OnRelease/OnLeave while ProcessControlEvents is on.
public class UIManager : MonoSingletonAuto<UIManager>
{
	// Screens whose short side is beyond this many pixels use the HD assets and scaling.
	private const int HDMinimumShortSide = 768;

	private static bool processControlEvents = true;
	private static UIDefinition definition = UIDefinition.Invalid;
	private static float scaleAdjust = 1.0f;

	private readonly Dictionary<UIRoot, LinkedList<UIElement>> measureQueues = new Dictionary<UIRoot, LinkedList<UIElement>>();
	private readonly Dictionary<UIRoot, LinkedList<UIElement>> arrangeQueues = new Dictionary<UIRoot, LinkedList<UIElement>>();
	private readonly Stack<Vector2[]> clippingStack = new Stack<Vector2[]>();

	public static bool ProcessControlEvents
	{
		get { return processControlEvents; }
		set { processControlEvents = value; }
	}

	public static UIDefinition Definition
	{
		get
		{
			if (definition == UIDefinition.Invalid)
			{
				definition = Mathf.Min(Screen.width, Screen.height) > HDMinimumShortSide ? UIDefinition.HD : UIDefinition.SD;
			}
			return definition;
		}
		set { definition = value; }
	}

	// UI lengths are authored for SD; HD doubles them.
	public static float DefinitionScalar
	{
		get { return Definition == UIDefinition.HD ? 2.0f : 1.0f; }
	}

	// Extra scale applied to texture and font pixel sizes when they are turned into UI lengths.
	public static float ScaleAdjust
	{
		get { return scaleAdjust; }
		set { scaleAdjust = value; }
	}

	// World-space depth between successive z-indices.
	public static float ZIndexScaling
	{
		get { return 1.0f; }
	}

	public Stack<Vector2[]> ClippingStack
	{
		get { return clippingStack; }
	}

	public LinkedList<UIElement> MeasureQueue(UIRoot root)
	{
		return Queue(measureQueues, root);
	}

	public LinkedList<UIElement> ArrangeQueue(UIRoot root)
	{
		return Queue(arrangeQueues, root);
	}

	public void DestroyMeasureQueue(UIRoot root)
	{
		DestroyQueue(measureQueues, root, true);
	}

	public void DestroyArrangeQueue(UIRoot root)
	{
		DestroyQueue(arrangeQueues, root, false);
	}

	public bool NeedsClipping()
	{
		return clippingStack.Count > 0;
	}

	public Vector2[] GetClipPolygon()
	{
		return clippingStack.Count > 0 ? clippingStack.Peek() : null;
	}

	protected virtual void Update()
	{
		UIRoot.ProcessInputs();
	}

	private static LinkedList<UIElement> Queue(Dictionary<UIRoot, LinkedList<UIElement>> queues, UIRoot root)
	{
		LinkedList<UIElement> queue;
		if (!queues.TryGetValue(root, out queue))
		{
			queue = new LinkedList<UIElement>();
			queues[root] = queue;
		}
		return queue;
	}

	private static void DestroyQueue(Dictionary<UIRoot, LinkedList<UIElement>> queues, UIRoot root, bool measure)
	{
		LinkedList<UIElement> queue;
		if (!queues.TryGetValue(root, out queue))
		{
			return;
		}
		foreach (UIElement element in queue)
		{
			if (element == null)
			{
				continue;
			}
			if (measure)
			{
				element.MeasureQueueNode = null;
			}
			else
			{
				element.ArrangeQueueNode = null;
			}
		}
		queue.Clear();
		queues.Remove(root);
	}
}
