/*
 * Lays out a tree of UI elements, sizes its camera and routes mouse input through it, with one
 * UIRoot at the top of each tree. Enabled roots register in a shared static list, and the modal
 * depth calculation, the raycast layer mask and the input pass all walk that list. Update lays the
 * tree out once whenever requiresUpdate is set: it fits the camera, measures and arranges the
 * tree, drains the queued re-measure and re-arrange work, sets up colliders and renders.
 * ProcessInputs runs each active root's input pass, which tracks one pressed control per root from
 * press through drag to release. The static inputRoot lets one non-modal root claim a press.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : UIDecorator
{
	/// <summary>
	/// Layer index for this root; CalculateRootLayers masks it to 0–31 and adds its bit to the
	/// raycast mask.
	/// </summary>
	[SerializeField] protected int			layer						= 0;
	[SerializeField] protected Camera		cameraUI					= null;
	[SerializeField] protected bool			modal						= false;
	/// <summary>
	/// When true and the designed height exceeds the limited screen height, the layout is scaled so
	/// the whole height fits.
	/// </summary>
	[SerializeField] protected bool			verticalScaleToFit			= true;
	/// <summary>
	/// Lower bound on the shorter side of any size passed through LimitSize; for a square size the
	/// width is the one checked.
	/// </summary>
	[SerializeField] protected float		minimumSize					= 640.0f;
	[SerializeField] protected bool			updateOnEnable				= false;
	[SerializeField] protected bool			excludeFromModalDepth		= false;
	[SerializeField] protected bool			viewportClipAdjust			= false;
	/// <summary>
	/// Pointer travel, adjusted for definition, beyond which a held press is handed from its
	/// control to a scroll viewer under the pointer.
	/// </summary>
	[SerializeField] protected float		scrollTolerance				= 25.0f;

	private bool			deactivated					= false;
	/// <summary>
	/// Set by Deactivate; while true, OnEnable skips the relayout even if updateOnEnable is on.
	/// </summary>
	private bool			fastResume					= false;
	
	/// <summary>
	/// Starts true so the first Update lays the tree out.
	/// </summary>
	private bool			requiresUpdate				= true;
	/// <summary>
	/// True from a press until its release, or until a press lands on no control. OnEnable clears
	/// it so a press begun while this root was disabled is ignored.
	/// </summary>
	private bool			processInput				= false;

	/// <summary>
	/// The control that received the current press; drag, leave and release messages go to it.
	/// </summary>
	private UIElement		inputControl				= null;

	/// <summary>
	/// Plane through the pressed control. Drag and leave positions are found by projecting the
	/// pointer ray onto it, so they work even when the ray no longer hits the control.
	/// </summary>
	private Plane			inputPlane					= new Plane();
	/// <summary>
	/// Screen-pixel mouse position at press time, used for the scroll hand-over distance and the
	/// 5-pixel release check.
	/// </summary>
	private Vector3			inputInitialPosition		= Vector3.zero;
	/// <summary>
	/// World hit point at press time, used as the release point when the pointer has barely moved.
	/// </summary>
	private Vector3			inputInitialHitPoint		= Vector3.zero;

	private int				previousLayer				= 0;

	//
	// static
	//

	static private List<UIRoot>		activeUIRoots	= new List<UIRoot>();
	/// <summary>
	/// Non-modal root that owns the current press; while it is set, other non-modal roots start no
	/// new presses. Modal roots ignore it.
	/// </summary>
	static private UIRoot			inputRoot		= null;

	public event Action<UIRoot>	onModalCancelClickEvent;
	public event Action<UIRoot>	onModalCancelReleaseEvent;

	static UIRoot()
	{
		// Ties the Layer and Modal change notifications of a UIRoot to re-applying its layer and
		// recomputing its modal z-index.
		new ZALVATIA.PropertyChangedSubscriber<UIRoot>("Layer").Do(x => x.TraverseApplyLayer());
		new ZALVATIA.PropertyChangedSubscriber<UIRoot>("Modal").Do(x => x.CalculateModalZIndex());
	}

	static public bool IsModalActive()
	{
		for (int i = 0; i < activeUIRoots.Count; ++i)
		{
			if (activeUIRoots[i].Modal)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Builds a new list on each call, in registration order.
	/// </summary>
	static public List<UIRoot> GetActiveModalRoots()
	{
		List<UIRoot> modalRoots = new List<UIRoot>();

		for (int i = 0; i < activeUIRoots.Count; ++i)
		{
			if (activeUIRoots[i].Modal)
			{
				modalRoots.Add(activeUIRoots[i]);
			}
		}

		return modalRoots;
	}
	
	//
	// properties
	//

	public bool Deactivated
	{
		get { return deactivated; }
	}

	public int Layer
	{
		get { return this.layer; }
		set 
		{
			if (this.layer != value)
			{
				// The old layer is saved before the notification so handlers can read both the old
				// and the new layer.
				this.previousLayer = this.layer;
				this.layer = value;
					
				this.NotifyPropertyChanged("Layer");
			}
		}
	}

	public int		PreviousLayer
	{
		get { return this.previousLayer; }
	}

	public Camera	CameraUI
	{ 
		get { return cameraUI; } 
		set 
		{
			if (cameraUI != value)
			{
				cameraUI = value;

				NotifyPropertyChanged("CameraUI");
			}
		}
	}

	public bool		Modal
	{ 
		get { return modal; }
		set
		{
			if (modal != value)
			{
				modal = value;

				NotifyPropertyChanged("Modal");
			}
		}
	}

	public bool VerticalScaleToFit
	{ 
		get { return verticalScaleToFit; }
		set
		{
			if (verticalScaleToFit != value)
			{
				verticalScaleToFit = value;

				NotifyPropertyChanged("VerticalScaleToFit");
			}
		}
	}

	public float MinimumSize
	{ 
		get { return minimumSize; }
		set 
		{
			if (minimumSize != value)
			{
				minimumSize = value;

				NotifyPropertyChanged("MinimumSize");
			}
		}
	}

	public float ScrollTolerance
	{
		get { return scrollTolerance; }
		set
		{
			if (scrollTolerance != value)
			{
				scrollTolerance = value;
				NotifyPropertyChanged("ScrollTolerance");
			}
		}
	}

	public bool UpdateOnEnable
	{
		get { return updateOnEnable; }
		set 
		{
			if (updateOnEnable != value)
			{
				updateOnEnable = value;

				NotifyPropertyChanged("UpdateOnEnable");
			}
		}
	}

	public bool ExcludeFromModalDepth
	{
		get { return excludeFromModalDepth; }
		// Unlike the other setters this sends no notification, so a change only counts at the next
		// modal z-index calculation.
		set { excludeFromModalDepth = value; }
	}

	public bool ViewportClipAdjust
	{
		get { return viewportClipAdjust; }
		set 
		{
			if (viewportClipAdjust != value)
			{
				viewportClipAdjust = value;
				NotifyPropertyChanged("ViewportClipAdjust");
			}
		}
	}
	
	public bool FastResume
	{
		get { return fastResume; }
	}

	public bool RequiresUpdate
	{
		set { requiresUpdate = value; }
	}

	public UIElement InputControl
	{
		get { return inputControl; }
	}

	//
	// public
	//

	public void SwitchInputControl(UIElement newInputControl)
	{
		// Replaces the control only while a press is held, and only when this root is modal or the
		// new control's root holds the input.
		if (modal || newInputControl.Root ==  inputRoot)
		{
			if (inputControl)
			{
				inputControl = newInputControl;
			}
		}
	}

	//
	// Monobehaviour
	//
	
	protected override void Awake()
	{	
		base.Awake();

		// A NaN size falls back to 1024 by 768 before the layer is applied.
		if (float.IsNaN(width))
		{
			width = 1024.0f;
		}

		if (float.IsNaN(height))
		{
			height = 768.0f;
		}

		TraverseApplyLayer();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		// Guards against registering twice when the component is enabled again.
		if (!activeUIRoots.Contains(this))
		{
			activeUIRoots.Add(this);
		}

		   // The set of active roots just changed, so the depth a modal root must sit above is
		   // recomputed.
		   CalculateModalZIndex();

		processInput = false;

		if (updateOnEnable && !fastResume)
		{
			UpdateUI();
		}
	}

	protected override void OnDisable()
	{
		// Releases press ownership and the held control so a disabled root leaves nothing
		// half-pressed.
		activeUIRoots.Remove(this);

		if (inputRoot == this)
		{
			inputRoot = null;
		}
		
		inputControl = null;
		
		if (UIManager.ValidInstance())
		{
			// A queue is destroyed only when it is empty, so layout work still queued for this
			// root survives disabling.
			LinkedList<UIElement> measureQueue = UIManager.Instance.MeasureQueue(this);
			if (measureQueue != null && measureQueue.First == null)
			{
				UIManager.Instance.DestroyMeasureQueue(this);
			}

			LinkedList<UIElement> arrangeQueue = UIManager.Instance.ArrangeQueue(this);
			if (arrangeQueue != null && arrangeQueue.First == null)
			{
				UIManager.Instance.DestroyArrangeQueue(this);
			}
		}
		
		base.OnDisable();
	}

	protected override void OnDestroy()
	{
		if (UIManager.ValidInstance())
		{
			// On destruction both queues are dropped, pending entries or not.
			UIManager.Instance.DestroyMeasureQueue(this);
			UIManager.Instance.DestroyArrangeQueue(this);
		}

		this.ResetAllEvents();

		base.OnDestroy();
	}

	public override void ResetAllEvents()
	{
		base.ResetAllEvents();

		this.onModalCancelClickEvent = null;
		this.onModalCancelReleaseEvent = null;
	}

	//
	// Internal
	//

	protected void CalculateModalZIndex()
	{
		// A modal root is placed above the deepest z-index among the other active roots. Example:
		// another root with ZIndex 0, a child with 3 and a grandchild with 4 gives a depth of 7,
		// so the modal root gets 9. With no other roots it gets 2.
		if (modal)
		{
			int currentDepth = 0;
			foreach (UIRoot uiRoot in activeUIRoots)
			{
				if (uiRoot != this && !uiRoot.ExcludeFromModalDepth)
				{
					CalculateZRange(uiRoot.transform, 0, ref currentDepth);
				}
			}

			zIndex = currentDepth + 2;
		}
		else
		{
			zIndex = 0;
		}

		Invalidate(InvalidateFlags.Render);
	}

	/// <summary>
	/// Adds each element's ZIndex along the path from the root and keeps the largest sum in max.
	/// Descent stops at a transform with no UIElement, so children below it are not counted.
	/// </summary>
	void CalculateZRange(Transform t, int current, ref int max)
	{
		UIElement element = t.GetComponent<UIElement>();

		if (element)
		{
			current += element.ZIndex;
			max = Mathf.Max(current, max);

			for (int e = 0; e < t.childCount; ++e)
			{
				CalculateZRange(t.GetChild(e), current, ref max);
			}
		}	
	}

	public int CalculateRootLayers()
	{
		int layers = 0;
		foreach (UIRoot root in activeUIRoots)
		{
			// Example: active roots on layers 5 and 8 give 32 + 256 = 288. The & 31 keeps the
			// shift in range, so layer 33 maps to bit 1.
			layers |= (1 << (root.Layer & 31));
		}
		return layers;
	}

	//
	// monobehaviour
	//
		
	protected override void Update()
	{
		// Cleared only after the layout, so setting RequiresUpdate again during the layout does
		// not trigger a second pass.
		if (requiresUpdate)
		{
			UpdateUI();
			requiresUpdate = false;
		}
	}

	private void LateUpdate()
	{
		if (Application.isPlaying && viewportClipAdjust && cameraUI)
		{
			Rect rect = cameraUI.rect;
			Vector3 offset = Vector3.zero;

			// Pulls a viewport that overhangs the screen back inside while keeping its width, and
			// moves the camera by the same amount in world units. Example: x from −0.1 to 0.9 on a
			// 1024-wide limited screen becomes 0 to 1, so offset.x = 0.1 × 1024 / 1 = 102.4. On
			// each axis only one edge is corrected.
			if (rect.xMin < 0.0f)
			{
				offset.x = -rect.xMin;
				rect.xMin = 0.0f;
				rect.xMax += offset.x;
			}
			else if (rect.xMax > 1.0f)
			{
				offset.x = 1.0f - rect.xMax;
				rect.xMax = 1.0f;
				rect.xMin += offset.x;
			}

			if (rect.yMin < 0.0f)
			{
				offset.y = -rect.yMin;
				rect.yMin = 0.0f;
				rect.yMax += offset.y;
			}
			else if (rect.yMax > 1.0f)
			{
				offset.y = 1.0f - rect.yMax;
				rect.yMax = 1.0f;
				rect.yMin += offset.y;
			}

			cameraUI.rect = rect;

			Size limitedSize = LimitSize(Screen.width, Screen.height);
			Vector2 rectScalar = new Vector2(1.0f / rect.width, 1.0f / rect.height);
			offset.x *= limitedSize.width * rectScalar.x;
			offset.y *= limitedSize.height * rectScalar.y;
			cameraUI.transform.localPosition += offset;
		}
	}

	private void UpdateUI()
	{
		// Camera fitting applies only when the active camera is this root's own camera.
		Camera camera = ActiveCamera();

		if (camera != null && camera == cameraUI)
		{
			camera.orthographic = true;

			const float cameraOffset = 0.0f;

			if (Application.isPlaying)
			{
				float scale = 1.0f;
				Size limitedSize = LimitSize(Screen.width, Screen.height);

				// Example: a 1536-high design on a 1024×768 screen gives scale 2, orthographic
				// size 768 and a 2048-wide view.
				if (verticalScaleToFit && height > limitedSize.height)
				{
					scale = height / limitedSize.height;
				}

				camera.orthographicSize = limitedSize.height * scale * 0.5f;
				camera.aspect = limitedSize.width / limitedSize.height;
				// The camera is offset by the pivot so that world x grows right and y grows down
				// from the root's top-left corner; z −400 keeps it in front of the UI.
				camera.transform.localPosition = new Vector3(limitedSize.width * scale * renderTransform.pivot.x + cameraOffset, 
															 limitedSize.height * scale * -renderTransform.pivot.y - cameraOffset,
															 -400.0f);
			}
			else if (camera != Camera.main)
			{
				// In the editor the camera frames the designed width and height directly, and
				// Camera.main is left alone.
				camera.orthographicSize = height * 0.5f;
				camera.aspect = width / height;
				camera.transform.localPosition = new Vector3(width * renderTransform.pivot.x + cameraOffset, 
															 height * -renderTransform.pivot.y - cameraOffset,
															 -400.0f);
			}
		}

		Size size;

		if (Application.isPlaying && camera == cameraUI)
		{
			float scale = 1.0f;
			Size limitedSize = LimitSize(Screen.width, Screen.height);
			size = LimitSize(limitedSize.width, limitedSize.height);

			// The same scale, divided by UIManager.DefinitionScalar, also pins the root's minimum
			// and maximum sizes to the scaled screen, so the root fills the screen exactly.
			if (verticalScaleToFit && height > size.height)
			{
				scale = height / size.height;
				scale *= (1.0f / UIManager.DefinitionScalar);

				size.width *= scale;
				size.height *= scale;
			}
			else
			{
				scale *= (1.0f / UIManager.DefinitionScalar);
			}

			minWidth = limitedSize.width * scale;
			minHeight = limitedSize.height * scale;
			maxWidth = limitedSize.width * scale;
			maxHeight = limitedSize.height * scale;
		}
		else
		{
			// In other cases the root is laid out at its own limited size with no bounds.
			size = LimitSize(width, height);

			minWidth = 0.0f;
			minHeight = 0.0f;
			maxWidth = float.PositiveInfinity;
			maxHeight = float.PositiveInfinity;
		}

		Rect rect = new Rect(0.0f, 0.0f, size.width, size.height);

		UIManager.Instance.ClippingStack.Clear();

		// Measure must run before Arrange. The queues drained below hold elements that asked for a
		// later re-measure or re-arrange.
		Measure(size);
		Arrange(rect);

		LinkedList<UIElement> measureQueue = UIManager.Instance.MeasureQueue(this);

		// The loop ends only when the queue is empty, so each pass must take the first node out.
		// Null entries are dropped, and an element's node link is cleared before it is measured
		// again with its previous constraint.
		while (measureQueue.Count > 0)
		{
			UIElement element = measureQueue.First.Value;
			ZALVATIA.LinkedListPool<UIElement>.Push(measureQueue.First);

			if (element != null)
			{
				element.MeasureQueueNode = null;
				element.Measure(element.PreviousConstraint);
			}
		}

		LinkedList<UIElement> arrangeQueue = UIManager.Instance.ArrangeQueue(this);

		while (arrangeQueue.Count > 0)
		{
			UIElement element = arrangeQueue.First.Value;
			ZALVATIA.LinkedListPool<UIElement>.Push(arrangeQueue.First);

			if (element != null)
			{
				element.ArrangeQueueNode = null;
				element.Arrange(element.PreviousArrangeRect);
			}
		}

		BoxCollider colliderBounds = GetComponent<BoxCollider>();

		if (modal)
		{
			if (colliderBounds == null)
			{
				// A modal root gets a collider twice its render size, centred on it, so clicks
				// outside its content still hit the root and reach OnClick and OnRelease as cancel
				// events.
				colliderBounds = base.gameObject.AddComponent<BoxCollider>();
			}

			Vector3 size3d;
			Vector3 center3d;

			if (modal || child == null)
			{
				size3d = new Vector3(_renderSize.width * 2.0f, _renderSize.height * 2.0f, 1.0f);
				center3d = new Vector3(_renderSize.width * (0.5f - renderTransform.pivot.x), _renderSize.height * (0.5f - renderTransform.pivot.y), 1.0f);
			}
			else
			{
				size3d = new Vector3(child.RenderSize.width, child.RenderSize.height, 1.0f);
				center3d = new Vector3(child.RenderSize.width * (0.5f - child.RenderTransform.pivot.x), child.RenderSize.height * (0.5f - child.RenderTransform.pivot.y), 1.0f);
			}

			colliderBounds.size = size3d;
			colliderBounds.center = center3d;
		}
		else if (colliderBounds != null)
		{
			// Destroy is deferred and works in play mode; the editor needs DestroyImmediate.
			if (Application.isPlaying)
			{
				GameObject.Destroy(colliderBounds);
			}
			else
			{
				GameObject.DestroyImmediate(colliderBounds);
			}
		}

		Rigidbody rigidBody = GetComponent<Rigidbody>();

		if (!rigidBody)
		{
			// A hidden kinematic, gravity-free rigidbody is kept on every laid-out root.
			rigidBody = base.gameObject.AddComponent <Rigidbody>();
		}

		if (rigidBody)
		{
			rigidBody.hideFlags = HideFlags.HideInInspector;
			rigidBody.useGravity = false;
			rigidBody.isKinematic = true;
			rigidBody.solverIterationCount = 1;
		}

		Render();
	}

	public static void ProcessInputs()
	{
		// Iterates a copy because a handler called during input may disable a root, which removes
		// it from the list.
		UIRoot[] rootArray = activeUIRoots.ToArray();
		for (int i = 0; i < rootArray.Length; i++)
		{
			rootArray[i].ProcessInput();
		}
	}

	public void ProcessInput()
	{
		Camera camera = ActiveCamera();

		if (camera != null)
		{
			if (Input.GetMouseButtonDown(0))
			{
				processInput = true;
			}

			if (processInput)
			{
				if (Input.GetMouseButton(0))
				{
					Ray ray = camera.ScreenPointToRay(Input.mousePosition);
					RaycastHit[] hits = Physics.RaycastAll(ray, 1000, CalculateRootLayers());

					// Hits are sorted nearest first, so each loop below handles the closest
					// control first.
					Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));

					if (inputControl)
					{
						// When scroll viewer reacquires control, do not send another OnClick event. Some controls like buttons act on the OnClick event and causes
						// the button to twitch as its animating around the press state.
						float distanceToInputPlane = 0;

						// A control that is not a scroll viewer, and that allows raycasts through,
						// can hand the press over. This happens at the first visible owned scroll
						// viewer hit, once the pointer has moved past the tolerance: the old
						// control gets OnLeave and the viewer gets OnClick.
						if (!(inputControl is UIScrollViewer))
						{
							bool allowToUseHit = true;
							var control = inputControl as UIControl;
							if (control)
							{
								allowToUseHit = control.CanRaycastThrough();
							}

							if (allowToUseHit)
							{
								foreach (RaycastHit hit in hits)
								{
									if (hit.collider && hit.collider.gameObject)
									{
										UIElement element = hit.collider.gameObject.GetComponent<UIElement>();
										if (element && element.GetIsVisibleInHierarchy() && UIElementBelongsToUs(element))
										{
											UIScrollViewer scrolView = element as UIScrollViewer;
											if (scrolView)
											{
												Vector3 difference = Input.mousePosition - inputInitialPosition;
												if (ZALVATIA.Math.magnitudeXY(difference) > UIUtility.AdjustForDefinition(scrollTolerance))
												{
													if (inputPlane.Raycast(ray, out distanceToInputPlane))
													{
														inputControl.SendMessage("OnLeave", ConvertWorldPointToControlPoint(inputControl, ray.GetPoint(distanceToInputPlane)), SendMessageOptions.DontRequireReceiver);
													}
													inputPlane.SetNormalAndPosition(element.transform.forward, element.transform.position);

													inputControl = scrolView;
													inputInitialPosition = Input.mousePosition;
													inputInitialHitPoint = hit.point;
													inputControl.SendMessage("OnClick", ConvertWorldPointToControlPoint(inputControl, ray.GetPoint(hit.distance)), SendMessageOptions.DontRequireReceiver);
												}
												// The search ends at the first scroll viewer hit,
												// whether or not the tolerance was reached.
												break;
											}
										}
									}
								}
							}
						}

						// Drag positions come from the input plane, so dragging continues after
						// the pointer leaves the control.
						if (inputPlane.Raycast(ray, out distanceToInputPlane))
						{
							inputControl.SendMessage("OnDrag", ConvertWorldPointToControlPoint(inputControl, ray.GetPoint(distanceToInputPlane)), SendMessageOptions.DontRequireReceiver);
						}
					}
					else
					{
						// Stays false unless a control is found, so a press into empty space is
						// ignored until the next press.
						processInput = false;

						if (modal || inputRoot == null)
						{
							// when there is no input control, its because we clicked into a dead zone. if we find any control, make it the input control.
							foreach (RaycastHit hit in hits)
							{
								if (hit.collider && hit.collider.gameObject)
								{
									UIElement element = hit.collider.gameObject.GetComponent<UIElement>();

									// Only the nearest hit inside its clipped area is considered;
									// if it is hidden or owned by another root, the search still
									// stops.
									if (IsPointInsideClippedControl(new Vector2(hit.point.x, hit.point.y), element))
									{
										if (element.GetIsVisibleInHierarchy() && UIElementBelongsToUs(element))
										{
											inputPlane.SetNormalAndPosition(element.transform.forward, element.transform.position);

											processInput = true;
											inputControl = element;
											inputInitialPosition = Input.mousePosition;
											inputInitialHitPoint = hit.point;							

											if (!modal)
											{
												// grab the input as we live in the same camera space
												inputRoot = this;
											}

											if (UIManager.ProcessControlEvents)
											{
												inputControl.SendMessage("OnClick", ConvertWorldPointToControlPoint(inputControl, hit.point), SendMessageOptions.DontRequireReceiver);
											}
										}
										break;
									}
								}
							}
						}
					}
				}
				else
				{
					if (inputControl)
					{
						bool found = false;
						Vector3 hitPoint = inputInitialHitPoint;
						Ray ray = camera.ScreenPointToRay(Input.mousePosition);

						// A release within 5 pixels of the press counts as on the control, using
						// the original hit point.
						if ((inputInitialPosition - Input.mousePosition).magnitude < 5)
						{
							found = true;
						}

						if (!found)
						{
							RaycastHit[] hits = Physics.RaycastAll(ray, 1000, CalculateRootLayers());
							foreach (RaycastHit hit in hits)
							{
								if (hit.collider && hit.collider.gameObject)
								{
									UIElement element = hit.collider.gameObject.GetComponent<UIElement>();
									
									if (element == inputControl)
									{
										found = true;
										hitPoint = hit.point;
										break;
									}
								}
							}
						}

						if (found)
						{
							if (UIManager.ProcessControlEvents)
							{
								inputControl.SendMessage("OnRelease", ConvertWorldPointToControlPoint(inputControl, hitPoint), SendMessageOptions.DontRequireReceiver);
							}
						}
						else
						{
							float distanceToInputPlane = 0;
							if (inputPlane.Raycast(ray, out distanceToInputPlane))
							{
								if (UIManager.ProcessControlEvents)
								{
									inputControl.SendMessage("OnLeave", ConvertWorldPointToControlPoint(inputControl, ray.GetPoint(distanceToInputPlane)), SendMessageOptions.DontRequireReceiver);
								}
							}
						}

						inputControl = null;

						if (!modal)
						{
							inputRoot = null;
						}
					}

					processInput = false;
				}
			}
		}
	}

	/// <summary>
	/// A modal root treats a click outside its child as a cancel and raises the click-cancel event.
	/// </summary>
	protected virtual void OnClick(Vector2 clickPosition)
	{
		if (modal && child && !IsPointInsideControl(clickPosition, child))
		{
			if (onModalCancelClickEvent != null)
			{
				onModalCancelClickEvent(this);
			}
		}
	}

	protected virtual void OnRelease(Vector2 releasePosition)
	{
		if (modal && child && !IsPointInsideControl(releasePosition, child))
		{
			if (onModalCancelReleaseEvent != null)
			{
				onModalCancelReleaseEvent(this);
			}
		}
	}

	private bool IsPointInsideClippedControl(Vector2 point, UIElement control)
	{
		if (!control)
		{
			return false;
		}

		// Collects the control and every clipping ancestor. Popping then merges clip areas from
		// the outermost ancestor inward, so the result is their intersection, judged by the code
		// of MergeClipAreas.
		Stack<UIElement> clipStack = new Stack<UIElement>();

		UIElement currentControl = control.Parent;
		clipStack.Push(control);

		while (currentControl)
		{
			if (currentControl.ClipContents)
			{
				clipStack.Push(currentControl);
			}

			currentControl = currentControl.Parent;
		}

		Vector2[] clipArea = null;

		while (clipStack.Count != 0)
		{
			clipArea = UIClipper.MergeClipAreas(clipArea, UIClipper.CalculateWorldSpaceClipRect(clipStack.Pop(), true));
		}

		if (clipArea == null || clipArea.Length == 0)
		{
			return false;
		}

		// World y is negated before the polygon test, so the test runs in the clip areas' y-down
		// space.
		if (!UIClipper.PointInPolygon(new Vector2(point.x, -point.y), clipArea))
		{
			return false;
		}

		return true;
	}

	private bool IsPointInsideControl(Vector2 point, UIElement control)
	{
		if (!control)
		{
			return false;
		}

		Vector2 transformedPoint = ConvertWorldPointToControlPoint(control, new Vector3(point.x, -point.y, 0));

		// Inside means 0 ≤ x < width and 0 ≤ y < height in control space.
		if ((transformedPoint.x < 0) || (transformedPoint.x >= control.RenderSize.width) ||
			(transformedPoint.y < 0) || (transformedPoint.y >= control.RenderSize.height))
		{
			return false;
		}

		return true;
	}

	private bool UIElementBelongsToUs(UIElement element)
	{
		if (!element)
		{
			return false;
		}

		UIElement current = element;

		// An explicit override wins. Otherwise any other UIRoot between the element and the top of
		// its tree means the element belongs to that root; with no UIRoot in the chain it counts
		// as ours.
		if (element.UIRootOverride == this) return true;

		while (current)
		{
			if (current is UIRoot && current != this)
			{
				return false;
			}

			current = current.Parent;
		}

		return true;
	}

	private Vector2 ConvertWorldPointToControlPoint(UIElement control, Vector3 worldPoint)
	{
		Vector3 localPoint = control.transform.worldToLocalMatrix.MultiplyPoint(worldPoint);
		// Shifts by the pivot and flips y so the result runs from the top-left corner, y down.
		// Example: pivot (0.5, 0.5) and size 200×100 map local (0, 0) to (100, 50) and local (0,
		// 50) to (100, 0).
		return new Vector2(control.RenderTransform.pivot.x * control.RenderSize.width + localPoint.x, 
						   control.RenderTransform.pivot.y * control.RenderSize.height - localPoint.y);
	}

	private Camera ActiveCamera()
	{
		Camera camera = cameraUI;
		// Falls back to Camera.main when no UI camera is set.
		if (camera == null)
		{
			camera = Camera.main;
		}
		return camera;
	}
	
	public Size LimitSize(float width, float height)
	{
		Size size = new Size(width, height);
		float aspect = size.width / size.height;

		// Scales the shorter side up to minimumSize and keeps the aspect. Example, minimumSize
		// 640: 800×480 becomes 1066.7×640, 480×800 becomes 640×1066.7, and 1024×768 is unchanged.
		if (aspect > 1.0f)
		{
			if (size.height < minimumSize)
			{
				size.width = minimumSize * aspect;
				size.height = minimumSize;
			}
		}
		else
		{
			if (size.width < minimumSize)
			{
				size.width = minimumSize;
				size.height = minimumSize / aspect;
			}
		}
		return size;
	}

	public void Activate(bool setActiveState = true)
	{
		// Does nothing unless Deactivate ran first; fastResume keeps the value last passed to
		// Deactivate.
		if (deactivated)
		{
			deactivated = false;
			if (setActiveState)
				gameObject.SetActive(true);
		}
	}

	public void Deactivate(bool setActiveState = true, bool fastResume = false)
	{
		// Stores fastResume before any SetActive(false), so a later OnEnable sees it and skips the
		// relayout.
		if (!deactivated)
		{
			deactivated = true;
			this.fastResume = fastResume;
			if (setActiveState)
				gameObject.SetActive(false);
		}
	}
}
