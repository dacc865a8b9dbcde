#region

using System;
using System.Collections.Generic;
using ZALVATIA;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using Rect = UnityEngine.Rect;
using RectOffset = UnityEngine.RectOffset;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

#endregion

/// <summary>
/// Base UI element that provides alignment, margin, layout, render transform and clipping
/// features. The UI element is measured and arranged by its parent layout container and
/// then rendered.
/// </summary>
[ExecuteInEditMode]
public class UIElement : MonoBehaviour {
    #region Public Type Members

    /// <summary>
    /// One dispatcher shared by every UIElement. Handlers are keyed by property name and receive
    /// the changed element as sender.
    /// </summary>
    public static PropertyChangedEventSet PropertyChanged;

    /// <summary>
    /// The collection of property changed handlers, keyed by property name
    /// </summary>
    public sealed class PropertyChangedEventSet {
        private readonly Dictionary<string, Func<object, object>> m_events = new Dictionary<string, Func<object, object>>();

        /// <summary>
        /// Handlers for the same key are combined into one multicast delegate.
        /// </summary>
        public void Add(string eventKey, Func<object, object> handler) {
            Func<object, object> eventHandler;
            m_events.TryGetValue(eventKey, out eventHandler);
            if (eventHandler == null) {
                m_events[eventKey] = handler;
            } else {
                m_events[eventKey] = eventHandler + handler;
            }
        }

        public void Remove(string eventKey, Func<object, object> handler) {
            Func<object, object> eventHandler;
            if (m_events.TryGetValue(eventKey, out eventHandler)) {
                // Removing the last handler leaves a null entry. Add and CallFunc treat it the
                // same as a missing key.
                eventHandler -= handler;
                m_events[eventKey] = eventHandler;
            }
        }

        /// <summary>
        /// A missing key or null entry does nothing. Handler return values are discarded.
        /// </summary>
        public void CallFunc(string eventKey, Object sender) {
            Func<object, object> handler;
            m_events.TryGetValue(eventKey, out handler);
            if (handler != null) {
                handler(sender);
            }
        }
    }

    #endregion

    #region Enums

    /// <summary>
    /// Bit flags packed into _coreFlags. Each value must stay a distinct single bit.
    /// </summary>
    public enum CoreFlags {
        None = 0x00,
        MeasureDirty = 0x01,
        ArrangeDirty = 0x02,
        RenderDirty = 0x04,
        MeshDirty = 0x08,
        NeverMeasured = 0x10,
        NeverArranged = 0x20,
        MeasureInProgress = 0x40,
        ArrangeInProgress = 0x80
    } // CoreFlags

    /// <summary>
    /// Flags indicating specific ui element dirty types
    /// </summary>
    public enum InvalidateFlags {
        Measure = 0x01,
        Arrange = 0x02,
        Render = 0x04,
        RenderRecursive = 0x08,
        Mesh = 0x10,
        ParentMeasure = 0x20,
        ParentArrange = 0x40,
        ParentRender = 0x80,
        /// <summary>
        /// All excludes the Parent bits. Parent invalidation must always be requested explicitly.
        /// </summary>
        Size = Measure, Layout = Measure | Arrange, Visual = Render | Mesh, All = Measure | Arrange | Render | RenderRecursive | Mesh,
        Reset = All, Init = All, Refresh = Render | RenderRecursive, Arrange_Self = Arrange, UpdateMeasure = Measure, UpdateLayout = Layout, UpdateVisibility = Render, Alignment = Arrange, Texture = Visual
    } // InvalidateFlags

    /// <summary>
    /// The visibility type of a UI element
    /// </summary>
    public enum VisibilityType {
        Visible,
        Hidden,
        Collapsed,
        /// <summary>
        /// Hidden keeps its layout space. Collapsed reports zero desired and render size and skips
        /// measure and arrange.
        /// </summary>
        Outside = Hidden, Invisible = Hidden
    } // VisibilityType

    /// <summary>
    /// The horizontal alignment type of a UI element
    /// </summary>
    public enum HorizontalAlignmentType {
        Left,
        Center,
        Right,
        Stretch
    } // HorizontalAlignmentType

    /// <summary>
    /// The vertical alignment type of a UI element
    /// </summary>
    public enum VerticalAlignmentType {
        Top,
        Center,
        Bottom,
        Stretch
    } // VerticalAlignmentType

    /// <summary>
    /// The margin mode type of a UI element
    /// </summary>
    public enum MarginModeType {
        Integer,
        FloatingPoint
    } // MarginModeType

    /// <summary>
    /// The horizontal offset type of a UI element
    /// </summary>
    public enum HorizontalOffsetType {
        Left,
        Right
    } // OffsetType

    /// <summary>
    /// The vertical offset type of a UI element
    /// </summary>
    public enum VerticalOffsetType {
        Top,
        Bottom
    } // OffsetType

    /// <summary>
    /// The clip method type of a UI element
    /// </summary>
    public enum ClipMethodType {
        Total,
        Partial
    } // ClipMethodType

    /// <summary>
    /// The fill direction type of a UI element
    /// </summary>
    public enum FillDirectionType {
        Solid, Normal = Solid,
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop,
        Radial,
        RadialReverse
    };
    #endregion

    #region PublicPropertyAccessors

    public UIRoot UIRootOverride {
        get;
        set;
    }

    /// <summary>
    /// The empty default name reaches only handlers registered under the empty key.
    /// </summary>
    public void NotifyPropertyChanged(string propertyName = "") {
        if (PropertyChanged != null) {
            PropertyChanged.CallFunc(propertyName, this);
        }
    }

    public bool PropertyChangedIsValid {
        get {
            return (PropertyChanged != null);
        }
    }
    #endregion

    #region CoreFlags

    /// <summary>
    /// Reads a core flag
    /// </summary>
    /// <param name="field">Core flag</param>
    /// <returns>Value of the flag</returns>
    protected bool ReadFlag(CoreFlags field) {
        // For a multi-bit field, this is true if any of its bits is set.
        return ((_coreFlags & field) != CoreFlags.None);
    }

    /// <summary>
    /// Writes a core flag
    /// </summary>
    /// <param name="field">Core flag</param>
    /// <param name="value">New value of the flag</param>
    protected void WriteFlag(CoreFlags field, bool value) {
        if (value) {
            _coreFlags |= field;
        } else {
            _coreFlags &= ~field;
        }
    }

    /// <summary>
    /// Protected flags accessors
    /// </summary>
    protected bool MeasureDirty {
        get {
            return ReadFlag(CoreFlags.MeasureDirty);
        }
        set {
            WriteFlag(CoreFlags.MeasureDirty, value);
        }
    } // MeasureDirty

    protected bool ArrangeDirty {
        get {
            return ReadFlag(CoreFlags.ArrangeDirty);
        }
        set {
            WriteFlag(CoreFlags.ArrangeDirty, value);
        }
    } // ArrangeDirty

    protected bool RenderDirty {
        get {
            return ReadFlag(CoreFlags.RenderDirty);
        }
        set {
            WriteFlag(CoreFlags.RenderDirty, value);
        }
    } // RenderDirty

    protected bool MeshDirty {
        get {
            return ReadFlag(CoreFlags.MeshDirty);
        }
        set {
            WriteFlag(CoreFlags.MeshDirty, value);
        }
    } // MeshDirty;

    protected bool NeverMeasured {
        get {
            return ReadFlag(CoreFlags.NeverMeasured);
        }
        set {
            WriteFlag(CoreFlags.NeverMeasured, value);
        }
    } // NeverMeasured

    protected bool NeverArranged {
        get {
            return ReadFlag(CoreFlags.NeverArranged);
        }
        set {
            WriteFlag(CoreFlags.NeverArranged, value);
        }
    } // NeverArranged

    protected bool MeasureInProgress {
        get {
            return ReadFlag(CoreFlags.MeasureInProgress);
        }
        set {
            WriteFlag(CoreFlags.MeasureInProgress, value);
        }
    } // MeasureInProgress

    protected bool ArrangeInProgress {
        get {
            return ReadFlag(CoreFlags.ArrangeInProgress);
        }
        set {
            WriteFlag(CoreFlags.ArrangeInProgress, value);
        }
    } // ArrangeInProgress
    #endregion

    #region QueueManagement

    /// <summary>
    /// Management node of the measure queue node
    /// </summary>
    public LinkedListNode<UIElement> MeasureQueueNode {
        get {
            return measureQueueNode;
        }
        set {
            measureQueueNode = value;
        }
    } // MeasureQueueNode

    /// <summary>
    /// Management node of the arrange queue node
    /// </summary>
    public LinkedListNode<UIElement> ArrangeQueueNode {
        get {
            return arrangeQueueNode;
        }
        set {
            arrangeQueueNode = value;
        }
    } // ArrangeQueueNode

    /// <summary>
    /// Reports if the UI element is valid for being measured
    /// </summary>
    public bool IsMeasureValid {
        get {
            return (!MeasureDirty);
        }
    } // IsMeasureValid

    /// <summary>
    /// Reports if the UI element is valid for being arranged
    /// </summary>
    public bool IsArrangeValid {
        get {
            return (!ArrangeDirty);
        }
    } // IsArrangeValid

    /// <summary>
    /// Reports if the UI element is valid for rendering
    /// </summary>
    public bool IsRenderValid {
        get {
            return (!RenderDirty);
        }
    } // IsRenderValid

    #endregion

    #region InvalidateMethods

    /// <summary>
    /// Elements that were never measured are only flagged, not queued. Their first Measure runs
    /// regardless of the flag. The null node check keeps the element from entering the queue twice,
    /// and inactive objects are not queued.
    /// </summary>
    public void InvalidateMeasure() {
        if (!NeverMeasured && root) {
            if ((MeasureQueueNode == null) && gameObject && gameObject.activeInHierarchy) {
                MeasureQueueNode = LinkedListPool<UIElement>.Pop(this);
                MonoSingletonAuto<UIManager>.Instance.MeasureQueue(root).AddLast(MeasureQueueNode);
            }
            root.RequiresUpdate = true;
        }
        // The dirty flag is set even without a root or queue entry, so a later Measure call
        // recomputes.
        MeasureDirty = true;
    } // InvalidateMeasure

    public void InvalidateArrange() {
        if (!NeverArranged && root) {
            if ((ArrangeQueueNode == null) && gameObject && gameObject.activeInHierarchy) {
                ArrangeQueueNode = LinkedListPool<UIElement>.Pop(this);
                MonoSingletonAuto<UIManager>.Instance.ArrangeQueue(root).AddLast(ArrangeQueueNode);
            }
            root.RequiresUpdate = true;
        }
        ArrangeDirty = true;
    } // InvalidateArrange

    public void InvalidateRender() {
        RenderDirty = true;
        if (root) {
            root.RequiresUpdate = true;
        }
    } // InvalidateRender

    public void InvalidateMesh() {
        MeshDirty = true;
        if (root) {
            root.RequiresUpdate = true;
        }
    } // InvalidateMesh

    public void Invalidate(InvalidateFlags flags) {
        if ((flags & InvalidateFlags.Measure) != 0) {
            InvalidateMeasure();
        }
        if ((flags & InvalidateFlags.Arrange) != 0) {
            InvalidateArrange();
        }
        if ((flags & InvalidateFlags.Render) != 0) {
            InvalidateRender();
        }
        if ((flags & InvalidateFlags.RenderRecursive) != 0) {
            InvalidateRenderRecursive();
        }
        if ((flags & InvalidateFlags.Mesh) != 0) {
            InvalidateMesh();
        }
        // The parent bits are ignored on an element with no parent.
        if (parent) {
            if ((flags & InvalidateFlags.ParentMeasure) != 0) {
                parent.InvalidateMeasure();
            }
            if ((flags & InvalidateFlags.ParentArrange) != 0) {
                parent.InvalidateArrange();
            }
            if ((flags & InvalidateFlags.ParentRender) != 0) {
                parent.InvalidateRender();
            }
        }
        // RequiresUpdate is raised whenever there is a root, even when flags is zero.
        if (root) {
            root.RequiresUpdate = true;
        }
    } // Invalidate

    /// <summary>
    /// Walks up to the first clipping ancestor, stopping at the UIRoot. Without a clipping
    /// ancestor, only the Render and RenderRecursive bits survive. Example: Offset passes Render |
    /// ParentMeasure, and ParentMeasure is dropped when nothing clips.
    /// </summary>
    public void InvalidateIfClipped(InvalidateFlags flags) {
        var parentTransform = transform.parent;
        var parentIsClipping = false;
        while (parentTransform) {
            var parentEl = parentTransform.GetComponent<UIElement>();
            if (parentEl) {
                if (parentEl.ClipContents) {
                    parentIsClipping = true;
                    break;
                } else {
                    if (parentEl is UIRoot) {
                        break;
                    }
                }
            }
            parentTransform = parentTransform.parent;
        }
        if (!parentIsClipping) {
            flags &= (InvalidateFlags.Render | InvalidateFlags.RenderRecursive);
        }
        if (flags != 0) {
            Invalidate(flags);
        }
    }

    public void InvalidateRecursive(InvalidateFlags flags = InvalidateFlags.All, bool refreshRelationships = false) {
        Invalidate(flags);
        if (refreshRelationships) {
            RefreshParentChildRelationships();
        }
        // The array includes this element itself and inactive descendants, so this element is
        // invalidated a second time.
        var elements = GetComponentsInChildren<UIElement>(true);
        foreach (var element in elements) {
            element.Invalidate(flags);
            if (refreshRelationships) {
                element.RefreshParentChildRelationships();
            }
        }
    }

    #endregion

    #region ArrangeProperties

    /// <summary>
    /// A reference to the UI element's transform. Transform lookups are expensive
    /// so we store a reference rather than calling them every frame
    /// </summary>
    public Transform CachedTransform {
        get {
            return _transform;
        }
    } // CachedTransform

    /// <summary>
    /// The clip rect stored as an array of Vector2s - (left, bottom), (right, bottom),
    /// (right, top), (left, top)
    /// </summary>
    public Vector2[] ClipRect {
        get {
            // Created on first access and holds four corners: (left, bottom), (right, bottom),
            // (right, top), (left, top).
            if (_clipRect == null) {
                _clipRect = new Vector2[4];
            }
            return _clipRect;
        }
    } // ClipRect

    /// <summary>
    /// The desired size of the UI element including margins and padding
    /// </summary>
    public Size DesiredSize {
        get {
            // A collapsed element keeps its last measured size in _desiredSize but reports zero.
            if (visibility == VisibilityType.Collapsed) {
                return (Size.Zero);
            }
            return (_desiredSize);
        }
    } // DesiredSize

    /// <summary>
    /// The local transformation object for angle, pivot, offset and scale
    /// </summary>
    public UITransform RenderTransform {
        get {
            return (renderTransform);
        }
    } // RenderTransform

    /// <summary>
    /// Rectangle that represents the last valid ArrangeOverride
    /// </summary>
    public Rect FinalRect {
        get {
            return (_finalRect);
        }
    } // FinalRect

    /// <summary>
    /// The size passed to the last invocation of Measure that successfully updated
    /// layout state.
    /// </summary>
    public Size PreviousConstraint {
        get {
            return (_previousAvailableSize);
        }
    } // PreviousConstraint

    /// <summary>
    /// Rectangle that represents the last valid ArrangeOverride
    /// </summary>
    public Rect PreviousArrangeRect {
        // Returns the same stored rect as FinalRect.
        get {
            return (_finalRect);
        }
    } // PreviousArrangeRect

    /// <summary>
    /// The size that was output by the the most recent ArrangeOverride.
    /// </summary>
    public Size RenderSize {
        get {
            if (Visibility == VisibilityType.Collapsed) {
                return (Size.Zero);
            }
            return (_renderSize);
        }
    } // RenderSize

    /// <summary>
    /// A vector that is used to translate the UI element relative
    /// to its parent
    /// </summary>
    public Vector2 RenderOffset {
        get {
            return (_renderOffset);
        }
    } // RenderOffset

    /// <summary>
    /// The clip border of the UI element
    /// </summary>
    public RectOffset ClipBorder {
        get {
            return (_clipBorder);
        }
    } // ClipBorder

    #endregion

    #region RelationshipProperties

    /// <summary>
    /// The structural parent of the UI element
    /// </summary>
    public UIElement Parent {
        get {
            return (parent);
        }
        set {
            parent = value;
        }
    } // Parent

    /// <summary>
    /// The root ancestor of the UI element. The root
    /// UI element determines the render queue to which
    /// this element will be rendered.
    /// </summary>
    public UIRoot Root {
        get {
            return (root);
        }
    } // Root

    #endregion

    #region LayoutProperties

    /// <summary>
    /// The visibility type of a UI element
    /// </summary>
    public VisibilityType Visibility {
        get {
            return (visibility);
        }
        set {
            if (visibility != value) {
                visibility = value;
                NotifyPropertyChanged("Visibility");
            }
        }
    } // Visibility

    /// <summary>
    /// The horizontal alignment type of a UI element
    /// </summary>
    public HorizontalAlignmentType HorizontalAlignment {
        get {
            return (horizontalAlignment);
        }
        set {
            if (horizontalAlignment != value) {
                horizontalAlignment = value;
                NotifyPropertyChanged("HorizontalAlignment");
            }
        }
    } // HorizontalAlignment

    /// <summary>
    /// The vertical alignment type of a UI element
    /// </summary>
    public VerticalAlignmentType VerticalAlignment {
        get {
            return (verticalAlignment);
        }
        set {
            if (verticalAlignment != value) {
                verticalAlignment = value;
                NotifyPropertyChanged("VerticalAlignment");
            }
        }
    } // VerticalAlignment

    /// <summary>
    /// The Z-position ordering of a UI element
    /// </summary>
    public int ZIndex {
        get {
            return (zIndex);
        }
        set {
            if (zIndex != value) {
                zIndex = value;
                NotifyPropertyChanged("ZIndex");
            }
        }
    } // ZIndex

    /// <summary>
    /// The width of the UI element
    /// </summary>
    public float Width {
        get {
            return (width);
        }
        set {
            if (width != value) {
                width = value;
                NotifyPropertyChanged("Width");
            }
        }
    } // Width

    /// <summary>
    /// The height of the UI element
    /// </summary>
    public float Height {
        get {
            return (height);
        }
        set {
            if (height != value) {
                height = value;
                NotifyPropertyChanged("Height");
            }
        }
    } // Height

    /// <summary>
    /// The minimum width of the UI element
    /// </summary>
    public float MinWidth {
        get {
            return (minWidth);
        }
        set {
            if (minWidth != value) {
                minWidth = value;
                NotifyPropertyChanged("MinWidth");
            }
        }
    } // MinWidth

    /// <summary>
    /// The minimum height of the UI element
    /// </summary>
    public float MinHeight {
        get {
            return (minHeight);
        }
        set {
            if (minHeight != value) {
                minHeight = value;
                NotifyPropertyChanged("MinHeight");
            }
        }
    } // MinHeight

    /// <summary>
    /// The maximum width of the UI element
    /// </summary>
    public float MaxWidth {
        get {
            return (maxWidth);
        }
        set {
            if (maxWidth != value) {
                maxWidth = value;
                NotifyPropertyChanged("MaxWidth");
            }
        }
    } // MaxWidth

    /// <summary>
    /// The maximum height of the UI element
    /// </summary>
    public float MaxHeight {
        get {
            return (maxHeight);
        }
        set {
            if (maxHeight != value) {
                maxHeight = value;
                NotifyPropertyChanged("MaxHeight");
            }
        }
    } // MaxHeight

    /// <summary> 
    /// The mode in which the margin exists in layout, as an integer (default) or a floating point
    /// </summary>
    public MarginModeType MarginMode {
        get {
            return (marginMode);
        }
        set {
            if (marginMode != value) {
                marginMode = value;
                NotifyPropertyChanged("MarginMode");
            }
        }
    } // MarginMode

    /// <summary>
    /// The margables border thickness of the UI element. Margins added to Width and Height.
    /// Margins are added when calculating the width and height of this element so the
    /// desired size includes this margin. Use Margin to get a single element with spacing
    /// in layout.
    /// </summary>
    public RectOffset Margin {
        // The returned RectOffset is the live instance. Changing its fields in place raises no
        // notification.
        get {
            return (margin);
        }
        set {
            // The change check compares the fields, but the assignment stores the caller's
            // instance, so later edits to it change this margin silently.
            if (margin.left != value.left ||
                margin.right != value.right ||
                margin.top != value.top ||
                margin.bottom != value.bottom) {
                margin = value;
                NotifyPropertyChanged("Margin");
            }
        }
    } // Margin

    /// <summary>
    /// The margables border thickness of the UI element as a floating point. Margins 
    /// added to Width and Height.
    /// Margins are added when calculating the width and height of this element so the
    /// desired size includes this margin. Use Margin to get a single element with spacing
    /// in layout.
    /// </summary>
    public Rect MarginFloat {

        get {
            return (marginFloat);
        }
        set {
            if (marginFloat.xMin != value.xMin ||
                marginFloat.xMax != value.xMax ||
                marginFloat.yMin != value.yMin ||
                marginFloat.yMax != value.yMax) {
                marginFloat = value;
                NotifyPropertyChanged("MarginFloat");
            }
        }
    } // MarginFloat

    /// <summary>
    /// The dock location in a DockPanel
    /// </summary>
    public UIDockPanel.DockType Dock {
        get {
            return (dock);
        }
        set {
            if (dock != value) {
                dock = value;
                NotifyPropertyChanged("Dock");
            }
        }
    } // Dock

    /// <summary>
    /// The zero based row index in a Grid
    /// </summary>
    public int Row {
        get {
            return (row);
        }
        set {
            if (row != value) {
                row = value;
                NotifyPropertyChanged("Row");
            }
        }
    } // Row

    /// <summary>
    /// The zero based cell index in a Grid
    /// </summary>
    public int Column {
        get {
            return (column);
        }
        set {
            if (column != value) {
                column = value;
                NotifyPropertyChanged("Column");
            }
        }
    } // Column

    /// <summary>
    /// The number of rows a Grid element will span
    /// </summary>
    public int RowSpan {
        get {
            return (rowSpan);
        }
        set {
            if (rowSpan != value) {
                // The equality check uses the raw value, but values below 1 are stored as 1. A
                // write of 0 on a span of 1 therefore still raises RowSpan.
                rowSpan = Mathf.Max(1, value);
                NotifyPropertyChanged("RowSpan");
            }
        }
    } // RowSpan

    /// <summary>
    /// The number of cells a Grid element will span
    /// </summary>
    public int ColumnSpan {
        get {
            return (columnSpan);
        }
        set {
            if (columnSpan != value) {
                columnSpan = Mathf.Max(1, value);
                NotifyPropertyChanged("ColumnSpan");
            }
        }
    } // ColumnSpan

    /// <summary>
    /// The contributeToMeasure boolean is used to indicate whether the UI element's
    /// desired size will be taken into account when calculating its parent's desired size
    /// </summary>
    public bool ContributeToMeasure {
        get {
            return (contributeToMeasure);
        }
        set {
            if (contributeToMeasure != value) {
                contributeToMeasure = value;
                NotifyPropertyChanged("ContributeToMeasure");
            }
        }
    } // ContributeToMeasure

    /// <summary>
    /// The horizontal offset type of a UI element
    /// </summary>
    public HorizontalOffsetType HorizontalOffset {
        get {
            return (horizontalOffset);
        }
        set {
            if (horizontalOffset != value) {
                horizontalOffset = value;
                NotifyPropertyChanged("HorizontalOffset");
            }
        }
    } // HorizontalOffset

    /// <summary>
    /// The vertical offset type of a UI element
    /// </summary>
    public VerticalOffsetType VerticalOffset {
        get {
            return (verticalOffset);
        }
        set {
            if (verticalOffset != value) {
                verticalOffset = value;
                NotifyPropertyChanged("VerticalOffset");
            }
        }
    } // VerticalOffset

    /// <summary>
    /// The horizontal offset to be applied when using relative alignment
    /// </summary>
    public float OffsetX {
        get {
            return (offsetX);
        }
        set {
            if (offsetX != value) {
                offsetX = value;
                NotifyPropertyChanged("OffsetX");
            }
        }
    } // OffsetX

    /// <summary>
    /// The vertical offset to be applied when using relative alignment
    /// </summary>
    public float OffsetY {
        get {
            return (offsetY);
        }
        set {
            if (offsetY != value) {
                offsetY = value;
                NotifyPropertyChanged("OffsetY");
            }
        }
    } // OffsetY

    #endregion

    #region RenderTransformProperties

    /// <summary>
    /// The UI element's angle of rotation
    /// </summary>
    public float Angle {
        get {
            return (RenderTransform.angle);
        }
        set {
            if (RenderTransform.angle != value) {
                RenderTransform.angle = value;
                NotifyPropertyChanged("Angle");
            }
        }
    } // Angle

    /// <summary>
    /// The UI element's rotation (degree)
    /// </summary>
    public Vector3 Rotation {
        get {
            return RenderTransform.rotation;
        }
        set {
            if (RenderTransform.rotation != value) {
                RenderTransform.rotation = value;
                NotifyPropertyChanged("Rotation");
            }
        }
    } // Rotation

    /// <summary>
    /// The UI element's pivot point
    /// </summary>
    public Vector2 Pivot {
        get {
            return RenderTransform.pivot;
        }
        set {
            if (RenderTransform.pivot != value) {
                RenderTransform.pivot = value;
                NotifyPropertyChanged("Pivot");
            }
        }
    } // Pivot

    /// <summary>
    /// The UI element's scale
    /// </summary>
    public Vector2 Scale {
        get {
            return RenderTransform.scale;
        }
        set {
            if (RenderTransform.scale != value) {
                RenderTransform.scale = value;
                NotifyPropertyChanged("Scale");
            }
        }
    } // Scale

    /// <summary>
    /// The pre-pivot translation offset of this UI element
    /// </summary>
    public Vector2 Offset {
        get {
            return RenderTransform.offset;
        }
        set {
            if (RenderTransform.offset != value) {
                RenderTransform.offset = value;
                NotifyPropertyChanged("Offset");
            }
        }
    } // Offset

    #endregion

    #region ClippingProperties

    /// <summary>
    /// Dictates whether or not the UI element will be clipped during rendering
    /// </summary>
    public virtual bool ClipContents {
        // The base element never clips, and its setter discards the value. InvalidateIfClipped
        // looks only for ancestors whose override returns true.
        get {
            return (false);
        }
        set { }
    } // ClipContents

    /// <summary>
    /// Specificies how the UI element will be clipped by an external clipper
    /// </summary>
    public ClipMethodType ClipMethod {
        get {
            return (clipMethod);
        }
        set {
            if (clipMethod != value) {
                clipMethod = value;
                NotifyPropertyChanged("ClipMethod");
            }
        }
    } // ClipMethod

    #endregion

    #region InstanceMethods

    public void ResetPrevPosition() {
        _prevPosition = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
    }

    /// <summary>
    /// Only sets RenderDirty on this element and every descendant, including inactive ones.
    /// RequiresUpdate on the root is not raised here.
    /// </summary>
    private void InvalidateRenderRecursive() {
        RenderDirty = true;
        var elements = GetComponentsInChildren<UIElement>(true);
        foreach (var element in elements) {
            element.RenderDirty = true;
        }
    } // InvalidateRenderRecursive

    /// <summary>
    /// Both Never flags are set before invalidating, so these calls only set dirty flags and do not
    /// queue. The angle and scale calls also fill the Transform cache used by CachedTransform.
    /// </summary>
    protected virtual void Awake() {
        NeverMeasured = true;
        NeverArranged = true;
        InvalidateMeasure();
        InvalidateArrange();
        InvalidateRender();
        InvalidateMesh();
        OnAngleChanged();
        OnScaleChanged();
    } // Overrideable.Awake

    protected virtual void OnEnable() {
        // Re-initialisation is skipped while the root is deactivated or in fast resume, so cached
        // positions and clip status survive the re-enable.
        if (!root || (!root.Deactivated && !root.FastResume)) {
            _prevClipStatus = UIClipper.ClipStatus.Invalid;
            _prevPosition = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            RefreshParentChildRelationships();
            if (parent) {
                // The never-measured and never-arranged state is inherited from the parent. A
                // child enabled under a never-laid-out parent is therefore flagged rather than
                // queued.
                NeverMeasured = parent.NeverMeasured;
                NeverArranged = parent.NeverArranged;
                // If the parent does not list this element, the parent rebuilds its relationships.
                if (!parent.HasChild(this)) {
                    parent.RefreshParentChildRelationships();
                }
            }
            var rencomp = GetComponent<Renderer>();
            var collid = GetComponent<Collider>();
            // The Renderer and Collider follow visibility over the whole ancestor chain, not just
            // this element.
            var draw = GetIsVisibleInHierarchy();
            if (rencomp) {
                rencomp.enabled = draw;
            }
            if (collid) {
                collid.enabled = draw;
            }
            Invalidate(InvalidateFlags.Measure |
                InvalidateFlags.Arrange |
                InvalidateFlags.Render |
                InvalidateFlags.Mesh |
                InvalidateFlags.ParentMeasure |
                InvalidateFlags.ParentArrange);
            OnAngleChanged();
            OnScaleChanged();
        }
    } // Overrideable.OnEnable

    protected virtual void OnDisable() {
        // Queue nodes go back to the pool only while the root is live and not deactivated and a
        // UIManager instance exists.
        if (root && !root.Deactivated && MonoSingletonAuto<UIManager>.ValidInstance()) {
            if (MeasureQueueNode != null) {
                LinkedListPool<UIElement>.Push(MeasureQueueNode);
                MeasureQueueNode = null;
            }
            if (ArrangeQueueNode != null) {
                LinkedListPool<UIElement>.Push(ArrangeQueueNode);
                ArrangeQueueNode = null;
            }
        }
    } // Overrideable.OnDisable

    protected virtual void OnDestroy() {

    } // Overrideable.OnDestroy

    /// <summary>
    /// Only objects still on the root's previous layer are moved to its current layer. Objects on
    /// any other layer keep theirs.
    /// </summary>
    protected void TraverseApplyLayer() {
        if (Root) {
            var lyr = Root.Layer;
            var playr = Root.PreviousLayer;
            Hierarchy.TraverseApplyFunctor(gameObject, delegate(GameObject x) {
                if (x.layer == playr) {
                    x.layer = lyr;
                }
                return true;
            });
        }
    }

    /// <summary>
    /// A virtual routine for automatically setting the parent and root of this
    /// UIElement
    /// </summary>
    public virtual void RefreshParentChildRelationships() {
        // The nearest UIElement ancestor becomes the parent. The walk then continues up to the
        // first UIRoot, which becomes the root.
        var parentTransform = transform.parent;
        var foundParent = true;

        // Marks measure dirty without queuing. Any change of parent or root needs a new measure.
        MeasureDirty = true;

        while (parentTransform) {
            var parentEl = parentTransform.GetComponent<UIElement>();
            if (parentEl) {
                if (foundParent) {
                    if (parent != parentEl) {
                        parent = parentEl;
                    }
                    foundParent = false;
                }
                if (parentEl is UIRoot) {
                    root = parentEl as UIRoot;
                    return;
                }
            }
            parentTransform = parentTransform.parent;
        }
        // With no UIElement ancestor, the parent is cleared. Without a UIRoot ancestor, the root
        // is this element if it is a UIRoot, otherwise null.
        if (foundParent) {
            parent = null;
        }
        root = this as UIRoot;

    } // RefreshParentChildRelationships

    protected virtual bool HasChild(UIElement element) { return (false); }

    /// <summary>
    /// Resets all external events
    /// </summary>
    public virtual void ResetAllEvents() {
    } // ResetAllEvents


    /// <summary>
    /// Internal routine to notify the element that a child's desired size has
    /// changed (DesiredSize property).
    /// </summary>
    /// <param name="child"></param>
    protected virtual void OnChildDesiredSizeChanged(UIElement child) {
        // The parent is queued only if its measure is currently valid. An already dirty parent is
        // not queued again.
        if (IsMeasureValid) {
            InvalidateMeasure();
        }
    } // OnChildDesiredSizeChanged

    // Internal method that checks to see if this UI element, and all of its ancestors
    // are visible.
    public bool GetIsVisibleInHierarchy() {
        // Hidden or Collapsed on this element or any ancestor makes it invisible.
        if (visibility != VisibilityType.Visible) {
            return (false);
        }
        var ancestor = parent;
        while (ancestor) {
            if (ancestor.Visibility != VisibilityType.Visible) {
                return (false);
            }
            ancestor = ancestor.parent;
        }
        return (true);
    } // IsVisibleInHierarchy

    // Called when the visibility of the UI element changes
    protected void OnVisibilityChanged() {
        // Becoming visible propagates only when every ancestor is Visible. Becoming Hidden or
        // Collapsed always propagates. The parent is then remeasured, since a collapsed child
        // reports zero size.
        if (visibility == VisibilityType.Visible) {
            var ancestor = parent;
            var isVisible = true;
            while (ancestor) {
                if (ancestor.Visibility != VisibilityType.Visible) {
                    isVisible = false;
                    break;
                }
                ancestor = ancestor.parent;
            }
            if (isVisible) {
                OnVisibilityChangedRecursive(true);
            }
        } else {
            OnVisibilityChangedRecursive(false);
        }
        if (parent) {
            parent.OnChildDesiredSizeChanged(this);
        }
        Invalidate(InvalidateFlags.Render | InvalidateFlags.ParentMeasure);
    } // OnIsVisibleChanged

    // Called when a visibility change occurs
    protected void OnVisibilityChangedRecursive(bool state) {
        // A true pass stops at a descendant that is not itself Visible, so its subtree stays off.
        // A false pass reaches every level. Only direct child transforms with a UIElement are
        // visited, so an element below a plain GameObject is not reached.
        if (state && visibility != VisibilityType.Visible) {
            return;
        }
        if (state) {
            Invalidate(InvalidateFlags.Render | InvalidateFlags.Mesh);
        }
        for (var i = 0; i < transform.childCount; ++i) {
            var element = transform.GetChild(i).GetComponent<UIElement>();
            if (element) {
                element.OnVisibilityChangedRecursive(state);
            }
        }
        var rencomp = GetComponent<Renderer>();
        var collid = GetComponent<Collider>();
        if (rencomp) {
            rencomp.enabled = state;
        }
        if (collid) {
            collid.enabled = state;
        }
    } // OnVisibilityChangedRecursive

    // Called when a common dependency property in Grid is changed
    protected void OnGridPropertyChanged() {
        // Only an element inside a UIGrid reacts. The grid rebuilds its cells and remeasures.
        var grid = parent as UIGrid;
        if (grid) {
            grid.CellsStructureDirty = true;
            grid.Invalidate(InvalidateFlags.Measure);
        }
    } // OnGridPropertyChanged

    protected void OnAngleChanged() {
        if (_transform == null) {
            _transform = transform;
        }
        // Rotation and angle are both negated into the Euler angles. Example: rotation.z 10 with
        // angle 30 gives a local z of -40.
        _sV3.Set(-renderTransform.rotation.x, -renderTransform.rotation.y, -renderTransform.rotation.z - renderTransform.angle);
        _transform.localEulerAngles = _sV3;
    }

    protected void OnRotationChanged() {
        if (_transform == null) {
            _transform = transform;
        }
        _sV3.Set(-renderTransform.rotation.x, -renderTransform.rotation.y, -renderTransform.rotation.z - renderTransform.angle);
        _transform.localEulerAngles = _sV3;
    }

    protected void OnScaleChanged() {
        if (_transform == null) {
            _transform = transform;
        }
        // The z scale is always 1. Only x and y come from the render transform.
        _sV3.Set(renderTransform.scale.x, renderTransform.scale.y, 1);
        _transform.localScale = _sV3;
        Invalidate(InvalidateFlags.Render);
    }

    protected void OnCastShadowsChanged(bool cast) {
        var rencomp = GetComponent<Renderer>();
        if (rencomp) {
            rencomp.castShadows = cast;
        }
    }

    protected void OnReceiveShadowsChanged(bool receive) {
        var rencomp = GetComponent<Renderer>();
        if (rencomp) {
            rencomp.receiveShadows = receive;
        }
    }

    protected virtual void Update() {

    }

    public void ForceUpdate() {
        if (gameObject) {
            Update();
        }
    }

    /// <summary>
    /// An instance routine that will invoke the internal MeasureCore and MeasureOverride
    /// routines if the element is valid for measuring. After calling MeasureCore, the
    /// IsMeasureValid will be set to 'true'.
    /// </summary>
    /// <param name="availableSize">Size that is passed by the parent layout container</param>
    public void Measure(Size availableSize) {
        // A change in the constraint alone forces a remeasure, even when the element is not dirty.
        bool sizeChanged = (availableSize.width != _previousAvailableSize.width || availableSize.height != _previousAvailableSize.height);
        // A collapsed element is not measured. It returns its queue node and records the new
        // constraint. It stays MeasureDirty, so it is measured once it becomes visible again.
        if (visibility == VisibilityType.Collapsed) {
            if (root && MeasureQueueNode != null) {
                LinkedListPool<UIElement>.Push(MeasureQueueNode);
                MeasureQueueNode = null;
            }
            if (sizeChanged) {
                MeasureDirty = true;
                _previousAvailableSize = availableSize;
            }
            return;
        }
        // Measurement is skipped only if the element is not dirty, has been measured before, and
        // gets the same constraint.
        if (IsMeasureValid && !NeverMeasured && !sizeChanged) { // Measure results are still valid
            return;
        }
        // Every real remeasure also invalidates arrange, so a new desired size is always followed
        // by a new arrange.
        InvalidateArrange();
        NeverMeasured = false;
        MeasureInProgress = true;
        var previouslyMeasured = _desiredSize;
        MeasureCore(availableSize);
        _previousAvailableSize = availableSize;
        MeasureInProgress = false;
        MeasureDirty = false;
        if (root && MeasureQueueNode != null) {
            LinkedListPool<UIElement>.Push(MeasureQueueNode);
            MeasureQueueNode = null;
        }
        // The parent is notified only when the desired size actually changed. This stops a stable
        // child from dirtying its parent.
        if (_desiredSize != previouslyMeasured && parent) {
            parent.OnChildDesiredSizeChanged(this);
        }
    } // Measure

    /// <summary>
    /// An overrideable routine that applies the margin and the min/max constraints and
    /// calls MeasureOverride to compute the desired size. Called by the instance method Measure.
    /// </summary>
    /// <param name="availableSize">Size that is passed by the parent layout container</param>
    protected virtual void MeasureCore(Size availableSize) {

        if (marginMode == MarginModeType.Integer) {
            UIUtility.AdjustForDefinition(RectOffsetToSize(margin), ref _sMarginSize);
        } else {
            UIUtility.AdjustForDefinition(RectToSize(marginFloat), ref _sMarginSize);
        }

        // The margin is removed from the constraint, clamped at zero, and then forced into the
        // min/max limits before MeasureOverride sees it.
        var margined = new Size(Mathf.Max(0, availableSize.width - _sMarginSize.width),
                                Mathf.Max(0, availableSize.height - _sMarginSize.height));

        _sMM.Calculate(this);

        margined.width = Mathf.Max(_sMM.minWidth, Mathf.Min(margined.width, _sMM.maxWidth));
        margined.height = Mathf.Max(_sMM.minHeight, Mathf.Min(margined.height, _sMM.maxHeight));

        var childSize = MeasureOverride(margined);

        // The child result is raised to the min limits. It is kept as _unclippedDesiredSize before
        // the max clamp, so ArrangeCore can still use the full content size.
        childSize.width = Mathf.Max(childSize.width, _sMM.minWidth);
        childSize.height = Mathf.Max(childSize.height, _sMM.minHeight);

        _clipped = false;
        _unclippedDesiredSize = childSize;

        if (childSize.width > _sMM.maxWidth) {
            childSize.width = _sMM.maxWidth;
            _clipped = true;
        }
        if (childSize.height > _sMM.maxHeight) {
            childSize.height = _sMM.maxHeight;
            _clipped = true;
        }

        // Margin is added back, and the total is capped at the available size. Each cap sets
        // _clipped. Example: available 100, margin total 20, MeasureOverride returning 150 with no
        // max. Unclipped is 150, desired would be 170, and it is capped to 100 with _clipped true.
        var clampedDesiredSize = new Size(childSize.width + _sMarginSize.width, childSize.height + _sMarginSize.height);

        if (clampedDesiredSize.width > availableSize.width) {
            clampedDesiredSize.width = availableSize.width;
            _clipped = true;
        }
        if (clampedDesiredSize.height > availableSize.height) {
            clampedDesiredSize.height = availableSize.height;
            _clipped = true;
        }

        _desiredSize.width = Mathf.Max(0, clampedDesiredSize.width);
        _desiredSize.height = Mathf.Max(0, clampedDesiredSize.height);
    } // Measure

    /// <summary>
    /// An overrideable empty Size (0, 0)
    /// </summary>
    /// <param name="constrainedSize">Size that is passed by the parent layout container</param>
    /// <returns>Empty size 0, 0</returns>
    protected virtual Size MeasureOverride(Size constrainedSize) {
        return (Size.Zero);
    } // MeasureOverride

    /// <summary>
    /// An instance routine that will invoke the internal ArrangeCore and ArrangeOverride
    /// routines if the element is valid for arranging. After calling ArrangeCore, the
    /// IsArrangeValid will be set to *true*
    /// </summary>
    /// <param name="finalRect">Rectangle finalized by the parent layout container</param>
    public void Arrange(Rect finalRect) {
        // A collapsed element is not arranged, but its rect is recorded. When it is shown again in
        // the same rect, it is rearranged only if ArrangeDirty is set.
        if (visibility == VisibilityType.Collapsed) {
            if (root && ArrangeQueueNode != null) {
                LinkedListPool<UIElement>.Push(ArrangeQueueNode);
                ArrangeQueueNode = null;
            }
            _finalRect = finalRect;
            return;
        }
        // Any change of position or size of the slot forces a rearrange, even when ArrangeDirty is
        // clear.
        var arrangeDirty = (finalRect.width != _finalRect.width || finalRect.height != _finalRect.height ||
                            finalRect.x != _finalRect.x || finalRect.y != _finalRect.y);
        if (IsArrangeValid && !NeverArranged && !arrangeDirty) {
            return;
        }
        NeverArranged = false;
        ArrangeInProgress = true;
        var prevSize = _renderSize;
        ArrangeCore(ref finalRect);
        ArrangeInProgress = false;
        ArrangeDirty = false;
        if (root && ArrangeQueueNode != null) {
            LinkedListPool<UIElement>.Push(ArrangeQueueNode);
            ArrangeQueueNode = null;
        }
        if (NeverArranged || prevSize.width != _renderSize.width || prevSize.height != _renderSize.height) {
            Invalidate(InvalidateFlags.Render);
        }
        // ArrangeCore takes the rect by ref, so the stored rect is the one it may have adjusted.
        _finalRect = finalRect;
    } // Arrange

    /// <summary>
    /// An protected virtual routine that calls the ArrangeOverride routine to get the
    /// desired size out from the UI element. Called by the instance method Arrange.
    /// </summary>
    /// <param name="finalRect">Rectangle finalized by the parent layout container</param>
    protected virtual void ArrangeCore(ref Rect finalRect) {

        if (marginMode == MarginModeType.Integer) {
            UIUtility.AdjustForDefinition(RectOffsetToSize(margin), ref _sMarginSize);
        } else {
            UIUtility.AdjustForDefinition(RectToSize(marginFloat), ref _sMarginSize);
        }

        _sArrangeSize.width = Mathf.Max(0, finalRect.width - _sMarginSize.width);
        _sArrangeSize.height = Mathf.Max(0, finalRect.height - _sMarginSize.height);

        // When measure did not clip, the content size is rebuilt from _desiredSize minus the
        // margin. When it clipped, the stored unclipped size is used so arrange still gets the
        // full content size.
        if (!_clipped) {
            _sUnclippedDesiredSize.width = Mathf.Max(0, _desiredSize.width - _sMarginSize.width);
            _sUnclippedDesiredSize.height = Mathf.Max(0, _desiredSize.height - _sMarginSize.height);
        } else {
            _sUnclippedDesiredSize = _unclippedDesiredSize;
        }

        // The arrange size is never smaller than the content's unclipped desired size. Only
        // Stretch keeps the larger slot size. Other alignments use exactly the desired size.
        if (_sArrangeSize.width < _sUnclippedDesiredSize.width) {
            _sArrangeSize.width = _sUnclippedDesiredSize.width;
        }

        if (_sArrangeSize.height < _sUnclippedDesiredSize.height) {
            _sArrangeSize.height = _sUnclippedDesiredSize.height;
        }

        if (horizontalAlignment != HorizontalAlignmentType.Stretch) {
            _sArrangeSize.width = _sUnclippedDesiredSize.width;
        }

        if (verticalAlignment != VerticalAlignmentType.Stretch) {
            _sArrangeSize.height = _sUnclippedDesiredSize.height;
        }

        _sMM.Calculate(this);

        // The max limit cannot shrink the arrange size below the unclipped desired size. Example:
        // desired 150 with MaxWidth 100 keeps 150.
        var effMaxWidth1 = Mathf.Max(_sUnclippedDesiredSize.width, _sMM.maxWidth);
        if (effMaxWidth1 < _sArrangeSize.width) {
            _sArrangeSize.width = effMaxWidth1;
        }

        var effMaxHeight1 = Mathf.Max(_sUnclippedDesiredSize.height, _sMM.maxHeight);
        if (effMaxHeight1 < _sArrangeSize.height) {
            _sArrangeSize.height = effMaxHeight1;
        }

        var prevInkSize = _renderSize;
        var prevRenderOffset = _renderOffset;

        var arrange = ArrangeOverride(_sArrangeSize);

        _renderSize = arrange;

        // The client area is not raised to the content size. Content larger than the slot
        // therefore gets a zero or negative alignment offset.
        _sClientSize.width = Mathf.Max(0, finalRect.width - _sMarginSize.width);
        _sClientSize.height = Mathf.Max(0, finalRect.height - _sMarginSize.height);

        var clientOffset = ComputeAlignmentOffset(_sClientSize, arrange);

        // The leading margin is added to the slot origin: left/top in Integer mode, xMin/yMin in
        // FloatingPoint mode.
        if (marginMode == MarginModeType.Integer) {
            clientOffset.x += finalRect.x + UIUtility.AdjustForDefinition(margin.left);
            clientOffset.y += finalRect.y + UIUtility.AdjustForDefinition(margin.top);
        } else {
            clientOffset.x += finalRect.x + UIUtility.AdjustForDefinition(marginFloat.xMin);
            clientOffset.y += finalRect.y + UIUtility.AdjustForDefinition(marginFloat.yMin);
        }

        _renderOffset = clientOffset;

        // Render is always invalidated after arranging. The mesh is invalidated only when the
        // arranged size or offset actually changed.
        InvalidateRender();

        if (_renderSize != prevInkSize || _renderOffset != prevRenderOffset) {
            InvalidateMesh();
        }
    } // ArrangeCore

    /// <summary>
    /// An protected virtual routine that returns the existing final size. For internal use only,
    /// called by ArrangeCore().
    /// </summary>
    /// <param name="finalSize">Size finalized by the parent layout container</param>
    /// <returns>The finalized existing size</returns>
    protected virtual Size ArrangeOverride(Size finalSize) {
        return (finalSize);
    } // ArrangeOverride

    /// <summary>
    /// Converts a RectOffset object into a Size
    /// </summary>
    /// <param name="rect">Existing RectOffset object</param>
    /// <returns>Converted Size object</returns>
    protected Size RectOffsetToSize(RectOffset rect) {
        return (new Size(rect.left + rect.right, rect.top + rect.bottom));
    } // RectOffsetToSize

    /// <summary>
    /// Converts a Rect object into a Size
    /// </summary>
    /// <param name="rect">Existing Rect object</param>
    /// <returns>Converted Size object</returns>
    protected Size RectToSize(Rect rect) {
        // marginFloat holds four edge thicknesses in the Rect fields: xMin left, xMax right, yMin
        // top, yMax bottom. It is not a rectangle, so the sums give the horizontal and vertical
        // totals.
        return (new Size(rect.xMin + rect.xMax, rect.yMin + rect.yMax));
    } // RectToSize

    private Vector2 ComputeAlignmentOffset(Size clientSize, Size inkSize) {
        var vec = Vector2.zero;

        var hAlign = horizontalAlignment;
        var vAlign = verticalAlignment;

        // Stretched content larger than the client area falls back to Left/Top, so it starts at
        // the origin instead of being centred off both sides.
        if ((hAlign == HorizontalAlignmentType.Stretch) && (inkSize.width > clientSize.width)) {
            hAlign = HorizontalAlignmentType.Left;
        }

        if ((vAlign == VerticalAlignmentType.Stretch) && (inkSize.height > clientSize.height)) {
            vAlign = VerticalAlignmentType.Top;
        }

        // Stretch that fits is centred, which matters when a max limit made the content smaller
        // than the slot. Example: client 100 and ink 60 give 20 for Center or Stretch, and 40 for
        // Right.
        if ((hAlign == HorizontalAlignmentType.Center) || (hAlign == HorizontalAlignmentType.Stretch)) {
            vec.x = (clientSize.width - inkSize.width) * 0.5f;
        } else {
            if (hAlign == HorizontalAlignmentType.Right) {
                vec.x = clientSize.width - inkSize.width;
            } else {
                vec.x = 0;
            }
        }

        if ((vAlign == VerticalAlignmentType.Center) || (vAlign == VerticalAlignmentType.Stretch)) {
            vec.y = (clientSize.height - inkSize.height) * 0.5f;
        } else {
            if (vAlign == VerticalAlignmentType.Bottom) {
                vec.y = clientSize.height - inkSize.height;
            } else {
                vec.y = 0;
            }
        }

        return (vec);
    } // ComputeAlignmentOffset

    /// <summary>
    /// An instance routine that invokes RenderOverride and BuildMesh when the element
    /// is ready to be rendered.
    /// </summary>
    public void Render(bool allowInactive = false) {
        // allowInactive lets an inactive object be rendered.
        if (gameObject.activeInHierarchy || allowInactive) {
            var clipStatus = _prevClipStatus;
            if (RenderDirty) {
                // Local position is the layout offset, moved to this element's pivot, then made
                // relative to the parent's pivot, since the parent's own origin sits at its pivot.
                // Ignoring renderTransform.offset, take offset (10,20), size 100x40, pivot
                // (0.5,0.5) and a 200x100 parent with the same pivot. That gives (60,40), then
                // (-40,-10), and after the y flip (-40,10).
                _sV3.Set(_renderOffset.x, _renderOffset.y, 0);
                _sV3.x += renderTransform.pivot.x * _renderSize.width;
                _sV3.y += renderTransform.pivot.y * _renderSize.height;
                if (parent) {
                    _sV3.x -= parent.renderTransform.pivot.x * parent._renderSize.width;
                    _sV3.y -= parent.renderTransform.pivot.y * parent._renderSize.height;
                }
                _sV3.x += UIUtility.AdjustForDefinition(renderTransform.offset.x);
                _sV3.y += UIUtility.AdjustForDefinition(renderTransform.offset.y);
                if (_transform == null) {
                    _transform = transform;
                }
                // Layout y grows downward, so it is negated for the Transform. A higher ZIndex
                // gives a more negative local z.
                _sV3.y = -_sV3.y;
                _sV3.z = -zIndex * UIManager.ZIndexScaling;
                // _prevPosition starts at infinity and is reset by ResetPrevPosition and OnEnable,
                // so the first Render after those always writes localPosition.
                if (_sV3 != _prevPosition) { // Small optimization - only reset if changed
                    _transform.localPosition = _sV3;
                    _prevPosition = _sV3;
                }
                // Clip status is recomputed only while RenderDirty. Otherwise the status from the
                // last dirty pass is reused.
                if (MonoSingletonAuto<UIManager>.Instance.NeedsClipping()) {
                    clipStatus = UIClipper.CalculateClipStatus(this, MonoSingletonAuto<UIManager>.Instance.GetClipPolygon());
                } else {
                    clipStatus = UIClipper.ClipStatus.None;
                }

            }
            // RenderOverride is skipped only when the element is totally clipped now and was
            // already totally clipped on the previous dirty pass.
            if (clipStatus != UIClipper.ClipStatus.Total || clipStatus != _prevClipStatus) {
                RenderOverride();
            }

            if (RenderDirty || MeshDirty) {
                // The mesh is rebuilt when partially clipped, when the clip status changed, or
                // when the mesh was invalidated. The dirty flags and _prevClipStatus are updated
                // only on a dirty pass.
                if (clipStatus == UIClipper.ClipStatus.Partial || clipStatus != _prevClipStatus || MeshDirty) {
                    BuildMesh(clipStatus);
                }
                _prevClipStatus = clipStatus;
                RenderDirty = false;
                MeshDirty = false;
            }
        }
    } // Render

    /// <summary>
    /// An overrideable routine that updates render-time elements
    /// </summary>
    protected virtual void RenderOverride() {
    } // RenderOverride

    /// <summary>
    /// An overrideable routed that rebuilds the mesh data for the element
    /// </summary>
    /// <param name="clipStatus">The clipping status data</param>
    protected virtual void BuildMesh(UIClipper.ClipStatus clipStatus) {
    } // BuildMesh

    #endregion

    #region StaticMethods

    /// <summary>
    /// Create a new UIElement on a new game object, parented to the specified UI element.
    /// </summary>
    /// <typeparam name="T">The type of the new UIElement to create</typeparam>
    /// <param name="parent">Parent to which the newly created UI element should be attached</param>
    /// <returns>The newly created UI element</returns>
    public static T Create<T>(T parent) where T : UIElement {
        var go = new GameObject();
        // Returns null if the GameObject cannot be created. With a null parent, the element is not
        // attached.
        var e = default(T);
        if (go) {
            e = go.AddComponent<T>();
            if (parent) {
                parent.AddChild(e);
            }
        }
        return (e);
    } // Create

    #endregion

    #region PublicMethods

    /// <summary>
    /// Add a child UI element to the current node.
    /// </summary>
    /// <param name="childToAdd">UI element to add</param>
    public virtual void AddChild(UIElement childToAdd) {
        if (childToAdd) {
            // Relationships are refreshed across the whole added subtree, child included, before
            // this element refreshes its own.
            var children = childToAdd.GetComponentsInChildren<UIElement>(true);
            foreach (var child in children) {
                child.RefreshParentChildRelationships();
            }
            // Clearing the cached position forces the child to write its localPosition on its next
            // render.
            childToAdd.ResetPrevPosition();
            childToAdd.TraverseApplyLayer();
        }
        RefreshParentChildRelationships();
        // The new child changes this element's content, so this element is queued for measure.
        if (root && gameObject.activeInHierarchy && (MeasureQueueNode == null)) {
            MeasureQueueNode = LinkedListPool<UIElement>.Pop(this);
            MonoSingletonAuto<UIManager>.Instance.MeasureQueue(root).AddLast(MeasureQueueNode);
        }
    }

    /// <summary>
    /// Remove the specified child UI element from its parent
    /// </summary>
    /// <param name="childToRemove">Child UI element for removal</param>
    public virtual void RemoveChild(UIElement childToRemove) {
        if (childToRemove) {
            // The transform is detached to the scene root, not only the UIElement link.
            childToRemove.parent = null;
            childToRemove.transform.parent = null;
        }
        RefreshParentChildRelationships();
    }

    /// <summary>
    /// Destroy the specified child UI element. The root UI element cannot
    /// be destroyed.
    /// </summary>
    /// <param name="childToDestroy">Child UI element to be destroyed</param>
    public virtual void DestroyChild(UIElement childToDestroy) {
        if (childToDestroy) {
            // Removal comes first because Object.Destroy completes only at end of frame. The
            // relationships are updated immediately.
            RemoveChild(childToDestroy);
            Object.Destroy(childToDestroy.gameObject);
        }
    }


    /// <summary>
    /// Reorder the child UI elements based on the specified index
    /// </summary>
    /// <param name="order">
    /// Specified array of integers that will be
    /// used to index the child UI elements
    /// </param>
    public virtual void ReOrderChildren(int[] order) {
        if (root && gameObject.activeInHierarchy && (ArrangeQueueNode == null)) {
            ArrangeQueueNode = MonoSingletonAuto<UIManager>.Instance.ArrangeQueue(root).AddLast(this);
        }
    } // ReOrderChildren

    #endregion

    #region DebugMethods

    // Draw debug lines
    protected virtual void OnDrawGizmosSelected() {
    } // OnDrawGizmosSelected

    #endregion

    #region StructDefinitions

    protected struct MinMax {
        public float minWidth;
        public float maxWidth;
        public float minHeight;
        public float maxHeight;

        /// <summary>
        /// Computes the effective size limits, multiplied by UIManager.DefinitionScalar. NaN Width
        /// or Height means no explicit size: the max limit is then maxWidth and the min limit is
        /// minWidth. An explicit size is clamped into [minWidth, maxWidth] and used for both
        /// limits, so min equals max. Because Max is applied outside Min, minWidth wins when it is
        /// above maxWidth. With scalar 1: Width NaN, min 10, max 200 gives 10..200; Width 50 gives
        /// 50..50; Width 500 with max 200 gives 200..200; min 300 with max 200 gives 300..300.
        /// </summary>
        public void Calculate(UIElement e) {
            float rWidth;
            var scalar = UIManager.DefinitionScalar;
            if (float.IsNaN(e.Width)) {
                rWidth = float.PositiveInfinity;
            } else {
                rWidth = e.width;
            }
            maxWidth = Mathf.Max(Mathf.Min(rWidth, e.maxWidth), e.minWidth) * scalar;
            if (float.IsNaN(e.Width)) {
                rWidth = 0;
            } else {
                rWidth = e.width;
            }
            minWidth = Mathf.Max(Mathf.Min(e.maxWidth, rWidth), e.minWidth) * scalar;
            float rHeight;
            if (float.IsNaN(e.Height)) {
                rHeight = float.PositiveInfinity;
            } else {
                rHeight = e.height;
            }
            maxHeight = Mathf.Max(Mathf.Min(rHeight, e.maxHeight), e.minHeight) * scalar;
            if (float.IsNaN(e.Height)) {
                rHeight = 0;
            } else {
                rHeight = e.height;
            }
            minHeight = Mathf.Max(Mathf.Min(e.maxHeight, rHeight), e.minHeight) * scalar;
        }

    } // MinMax

    #endregion
    #region MemberVariables

    // Properties
    [SerializeField]
    protected VisibilityType visibility;
    [SerializeField]
    protected int zIndex;
    [SerializeField]
    protected float minWidth;
    [SerializeField]
    protected float minHeight;
    [SerializeField]
    protected HorizontalAlignmentType horizontalAlignment = HorizontalAlignmentType.Stretch;
    [SerializeField]
    protected VerticalAlignmentType verticalAlignment = VerticalAlignmentType.Stretch;
    /// <summary>
    /// NaN means no explicit size. MinMax then uses the min/max limits alone.
    /// </summary>
    [SerializeField]
    protected float width = float.NaN;
    [SerializeField]
    protected float height = float.NaN;
    [SerializeField]
    protected float maxHeight = float.PositiveInfinity;
    [SerializeField]
    protected float maxWidth = float.PositiveInfinity;
    [SerializeField]
    protected MarginModeType marginMode;
    [SerializeField]
    protected RectOffset margin = new RectOffset();
    [SerializeField]
    protected Rect marginFloat;
    [SerializeField]
    protected UIDockPanel.DockType dock = UIDockPanel.DockType.Top;
    [SerializeField]
    protected HorizontalOffsetType horizontalOffset;
    [SerializeField]
    protected VerticalOffsetType verticalOffset;
    [SerializeField]
    protected float offsetX;
    [SerializeField]
    protected float offsetY;
    [SerializeField]
    protected int row;
    [SerializeField]
    protected int column;
    [SerializeField]
    protected int rowSpan = 1;
    [SerializeField]
    protected int columnSpan = 1;
    [SerializeField]
    protected bool contributeToMeasure = true;
    [SerializeField]
    protected ClipMethodType clipMethod;
    [SerializeField]
    protected UITransform renderTransform = new UITransform();

    // Relationship
    protected UIElement parent;
    protected UIRoot root;

    // Management
    private LinkedListNode<UIElement> measureQueueNode;
    private LinkedListNode<UIElement> arrangeQueueNode;

    // Flags
    protected bool _clipped;
    private Transform _transform;
    private CoreFlags _coreFlags;

    // Arrange
    protected Size _desiredSize;
    protected Size _unclippedDesiredSize;
    protected Rect _finalRect;
    protected Size _renderSize;
    protected Vector2 _renderOffset = Vector2.zero;
    private Vector2[] _clipRect;

    // Clip
    protected RectOffset _clipBorder = new RectOffset();

    // Misc
    private Size _previousAvailableSize;
    private UIClipper.ClipStatus _prevClipStatus = UIClipper.ClipStatus.Invalid;
    private Vector3 _prevPosition = new Vector3(float.PositiveInfinity,float.PositiveInfinity,float.PositiveInfinity);
    /// <summary>
    /// Static scratch vector shared by every instance. It is filled and consumed within a single
    /// call.
    /// </summary>
    protected static Vector3 _sV3 = Vector3.zero;
    protected MinMax _sMM;
    private Size _sArrangeSize;
    private Size _sUnclippedDesiredSize;
    private Size _sMarginSize;
    /// <summary>
    /// Static scratch size shared by all instances, filled and read within one ArrangeCore call.
    /// </summary>
    private static Size _sClientSize;
    #endregion
    
    #region InitStatic
    
    static UIElement() {
        // The dispatcher is created before any subscriber is constructed.
        PropertyChanged = new PropertyChangedEventSet();
        new PropertyChangedSubscriber<UIElement>("Visibility").Do(x => x.OnVisibilityChanged());
        new PropertyChangedSubscriber<UIElement>("HorizontalAlignment").Do(x => x.Invalidate(InvalidateFlags.Arrange |
            InvalidateFlags.Render |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("VerticalAlignment").Do(x => x.Invalidate(InvalidateFlags.Arrange |
            InvalidateFlags.Render |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("Dock").Do(x => x.Invalidate(InvalidateFlags.Mesh |
            InvalidateFlags.ParentMeasure));
        new PropertyChangedSubscriber<UIElement>("ZIndex").Do(x => x.Invalidate(InvalidateFlags.Render));
        new PropertyChangedSubscriber<UIElement>("Width").Do(x => x.Invalidate(InvalidateFlags.Measure |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("Height").Do(x => x.Invalidate(InvalidateFlags.Measure |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("MarginMode").Do(x => x.Invalidate(InvalidateFlags.Measure |
            InvalidateFlags.Arrange |
            InvalidateFlags.Render |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("Margin").Do(x => x.Invalidate(InvalidateFlags.Measure |
            InvalidateFlags.Render |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("MarginFloat").Do(x => x.Invalidate(InvalidateFlags.Measure |
            InvalidateFlags.Render |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("MinWidth").Do(x => x.Invalidate(InvalidateFlags.Measure |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("MinHeight").Do(x => x.Invalidate(InvalidateFlags.Measure |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("MaxWidth").Do(x => x.Invalidate(InvalidateFlags.Measure |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("MaxHeight").Do(x => x.Invalidate(InvalidateFlags.Measure |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("Row").Do(x =>
                                                           x.OnGridPropertyChanged());
        new PropertyChangedSubscriber<UIElement>("Column").Do(x =>
                                                              x.OnGridPropertyChanged());
        new PropertyChangedSubscriber<UIElement>("RowSpan").Do(x =>
                                                               x.OnGridPropertyChanged());
        new PropertyChangedSubscriber<UIElement>("ColumnSpan").Do(x =>
                                                                  x.OnGridPropertyChanged());
        new PropertyChangedSubscriber<UIElement>("ContributeToMeasure").Do(x => x.Invalidate(InvalidateFlags.Measure |
            InvalidateFlags.Mesh));
        new PropertyChangedSubscriber<UIElement>("HorizontalOffset").Do(x => x.Invalidate(InvalidateFlags.Mesh |
            InvalidateFlags.ParentArrange));
        new PropertyChangedSubscriber<UIElement>("VerticalOffset").Do(x => x.Invalidate(InvalidateFlags.Mesh |
            InvalidateFlags.ParentArrange));
        new PropertyChangedSubscriber<UIElement>("OffsetX").Do(x => x.Invalidate(InvalidateFlags.RenderRecursive |
            InvalidateFlags.ParentArrange));
        new PropertyChangedSubscriber<UIElement>("OffsetY").Do(x => x.Invalidate(InvalidateFlags.RenderRecursive |
            InvalidateFlags.ParentArrange));
        // Angle, Rotation and Scale appear twice. One entry invalidates through the clip check,
        // and the later one pushes the value onto the Transform.
        new PropertyChangedSubscriber<UIElement>("Angle").Do(x => x.InvalidateIfClipped(InvalidateFlags.RenderRecursive));
        new PropertyChangedSubscriber<UIElement>("Rotation").Do(x => x.InvalidateIfClipped(InvalidateFlags.RenderRecursive));
        new PropertyChangedSubscriber<UIElement>("Pivot").Do(x => x.Invalidate(InvalidateFlags.RenderRecursive));
        new PropertyChangedSubscriber<UIElement>("Scale").Do(x => x.InvalidateIfClipped(InvalidateFlags.RenderRecursive));
        // With no clipping ancestor, only Render survives, so the parent is not remeasured.
        new PropertyChangedSubscriber<UIElement>("Offset").Do(x => x.InvalidateIfClipped(InvalidateFlags.Render | InvalidateFlags.ParentMeasure));
        new PropertyChangedSubscriber<UIElement>("Angle").Do(x => x.OnAngleChanged());
        new PropertyChangedSubscriber<UIElement>("Rotation").Do(x => x.OnRotationChanged());
        new PropertyChangedSubscriber<UIElement>("Scale").Do(x => x.OnScaleChanged());
        new PropertyChangedSubscriber<UIElement>("ClipMethod").Do(x => x.Invalidate(InvalidateFlags.RenderRecursive));
        
    }
    #endregion
}
