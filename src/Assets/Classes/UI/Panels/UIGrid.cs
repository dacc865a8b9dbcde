using System.Collections.Generic;
using UnityEngine;

// Places its children in cells of rows and columns (each child's Row, Column, RowSpan and
// ColumnSpan). Row heights and column widths are fixed (Pixel), sized to the largest child in
// them (Auto) or share the space left over by weight (Star). Without definitions the grid is a
// single star cell.
public sealed class UIGrid : UIPanel
{
	[SerializeField]
	private List<UIGridRow> rowDefinitions = new List<UIGridRow>();

	[SerializeField]
	private List<UIGridColumn> columnDefinitions = new List<UIGridColumn>();

	private bool cellsStructureDirty = true;

	private struct Definition
	{
		public UIGridLength length;
		public float min;
		public float max;
	}

	public List<UIGridRow> RowDefinitions
	{
		get { return rowDefinitions; }
		set
		{
			rowDefinitions = value ?? new List<UIGridRow>();
			CellsStructureDirty = true;
		}
	}

	public List<UIGridColumn> ColumnDefinitions
	{
		get { return columnDefinitions; }
		set
		{
			columnDefinitions = value ?? new List<UIGridColumn>();
			CellsStructureDirty = true;
		}
	}

	public bool CellsStructureDirty
	{
		get { return cellsStructureDirty; }
		set
		{
			cellsStructureDirty = value;
			if (value)
			{
				Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange | InvalidateFlags.Mesh);
			}
		}
	}

	protected override Size MeasureOverride(Size constraint)
	{
		cellsStructureDirty = false;
		Definition[] columns = ColumnDefs();
		Definition[] rows = RowDefs();

		// Content pass: children learn their size with the fixed cells they sit in, unbounded elsewhere.
		foreach (UIElement element in children)
		{
			if (!IsLaidOut(element))
			{
				continue;
			}
			int column, columnSpan, row, rowSpan;
			CellOf(element, columns.Length, rows.Length, out column, out columnSpan, out row, out rowSpan);
			element.Measure(new Size(FixedSpan(columns, column, columnSpan), FixedSpan(rows, row, rowSpan)));
		}

		float[] columnContent = Content(columns, true);
		float[] rowContent = Content(rows, false);

		// Cell pass: children are measured again with the cells they get in this constraint.
		float[] columnSizes = Resolve(columns, columnContent, constraint.width);
		float[] rowSizes = Resolve(rows, rowContent, constraint.height);
		foreach (UIElement element in children)
		{
			if (!IsLaidOut(element))
			{
				continue;
			}
			int column, columnSpan, row, rowSpan;
			CellOf(element, columns.Length, rows.Length, out column, out columnSpan, out row, out rowSpan);
			element.Measure(new Size(Sum(columnSizes, column, columnSpan), Sum(rowSizes, row, rowSpan)));
		}

		columnContent = Content(columns, true);
		rowContent = Content(rows, false);
		float[] desiredColumns = Resolve(columns, columnContent, float.PositiveInfinity);
		float[] desiredRows = Resolve(rows, rowContent, float.PositiveInfinity);
		return new Size(Sum(desiredColumns, 0, desiredColumns.Length), Sum(desiredRows, 0, desiredRows.Length));
	}

	protected override Size ArrangeOverride(Size arrangeSize)
	{
		Definition[] columns = ColumnDefs();
		Definition[] rows = RowDefs();
		float[] columnSizes = Resolve(columns, Content(columns, true), arrangeSize.width);
		float[] rowSizes = Resolve(rows, Content(rows, false), arrangeSize.height);
		foreach (UIElement element in children)
		{
			if (!IsLaidOut(element))
			{
				continue;
			}
			int column, columnSpan, row, rowSpan;
			CellOf(element, columns.Length, rows.Length, out column, out columnSpan, out row, out rowSpan);
			element.Arrange(new Rect(Sum(columnSizes, 0, column), Sum(rowSizes, 0, row), Sum(columnSizes, column, columnSpan), Sum(rowSizes, row, rowSpan)));
		}
		return arrangeSize;
	}

	private Definition[] ColumnDefs()
	{
		if (columnDefinitions == null || columnDefinitions.Count == 0)
		{
			return new Definition[] { StarDefinition() };
		}
		Definition[] result = new Definition[columnDefinitions.Count];
		for (int i = 0; i < result.Length; ++i)
		{
			UIGridColumn definition = columnDefinitions[i];
			result[i] = Scaled(definition.Width, definition.MinWidth, definition.MaxWidth);
		}
		return result;
	}

	private Definition[] RowDefs()
	{
		if (rowDefinitions == null || rowDefinitions.Count == 0)
		{
			return new Definition[] { StarDefinition() };
		}
		Definition[] result = new Definition[rowDefinitions.Count];
		for (int i = 0; i < result.Length; ++i)
		{
			UIGridRow definition = rowDefinitions[i];
			result[i] = Scaled(definition.Height, definition.MinHeight, definition.MaxHeight);
		}
		return result;
	}

	private static Definition StarDefinition()
	{
		return new Definition { length = new UIGridLength(1.0f, UIGridUnitType.Star), min = 0.0f, max = float.PositiveInfinity };
	}

	// Fixed lengths and limits are given at standard definition, like element widths.
	private static Definition Scaled(UIGridLength length, float min, float max)
	{
		float scalar = UIManager.DefinitionScalar;
		if (length.IsAbsolute)
		{
			length = new UIGridLength(length.Value * scalar, UIGridUnitType.Pixel);
		}
		return new Definition { length = length, min = min * scalar, max = max * scalar };
	}

	private static void CellOf(UIElement element, int columnCount, int rowCount, out int column, out int columnSpan, out int row, out int rowSpan)
	{
		column = Mathf.Clamp(element.Column, 0, columnCount - 1);
		columnSpan = Mathf.Clamp(element.ColumnSpan, 1, columnCount - column);
		row = Mathf.Clamp(element.Row, 0, rowCount - 1);
		rowSpan = Mathf.Clamp(element.RowSpan, 1, rowCount - row);
	}

	// The room a child is measured in during the content pass: the sum of its cells if all of
	// them are fixed, otherwise unbounded.
	private static float FixedSpan(Definition[] definitions, int start, int span)
	{
		float total = 0.0f;
		for (int i = start; i < start + span; ++i)
		{
			if (!definitions[i].length.IsAbsolute)
			{
				return float.PositiveInfinity;
			}
			total += Clamp(definitions[i].length.Value, definitions[i]);
		}
		return total;
	}

	// The length the children of each definition ask for: single-cell children first, then the
	// shortfall of spanning children spread over the non-fixed definitions they span.
	private float[] Content(Definition[] definitions, bool columns)
	{
		float[] content = new float[definitions.Length];
		for (int pass = 0; pass < 2; ++pass)
		{
			foreach (UIElement element in children)
			{
				if (!IsLaidOut(element) || !element.ContributeToMeasure)
				{
					continue;
				}
				int column, columnSpan, row, rowSpan;
				CellOf(element, columns ? definitions.Length : 1, columns ? 1 : definitions.Length, out column, out columnSpan, out row, out rowSpan);
				int start = columns ? column : row;
				int span = columns ? columnSpan : rowSpan;
				float desired = columns ? element.DesiredSize.width : element.DesiredSize.height;
				if (pass == 0 && span == 1)
				{
					content[start] = Mathf.Max(content[start], desired);
				}
				else if (pass == 1 && span > 1)
				{
					float current = 0.0f;
					int flexible = 0;
					for (int i = start; i < start + span; ++i)
					{
						current += definitions[i].length.IsAbsolute ? Clamp(definitions[i].length.Value, definitions[i]) : content[i];
						if (!definitions[i].length.IsAbsolute)
						{
							++flexible;
						}
					}
					if (desired > current && flexible > 0)
					{
						float share = (desired - current) / flexible;
						for (int i = start; i < start + span; ++i)
						{
							if (!definitions[i].length.IsAbsolute)
							{
								content[i] += share;
							}
						}
					}
				}
			}
		}
		return content;
	}

	// Final lengths in the given room: fixed ones as given, auto ones as their content, star ones
	// share what is left by weight. In unbounded room a star unit is as long as the largest
	// content per weight, so star definitions keep their proportions and fit their content.
	private static float[] Resolve(Definition[] definitions, float[] content, float available)
	{
		float[] sizes = new float[definitions.Length];
		float used = 0.0f;
		float totalWeight = 0.0f;
		float unit = 0.0f;
		for (int i = 0; i < definitions.Length; ++i)
		{
			UIGridLength length = definitions[i].length;
			if (length.IsStar)
			{
				float weight = Mathf.Max(0.0f, length.Value);
				totalWeight += weight;
				if (weight > 0.0f)
				{
					unit = Mathf.Max(unit, content[i] / weight);
				}
				continue;
			}
			sizes[i] = Clamp(length.IsAbsolute ? length.Value : content[i], definitions[i]);
			used += sizes[i];
		}
		if (!float.IsPositiveInfinity(available) && totalWeight > 0.0f)
		{
			unit = Mathf.Max(0.0f, available - used) / totalWeight;
		}
		for (int i = 0; i < definitions.Length; ++i)
		{
			if (definitions[i].length.IsStar)
			{
				sizes[i] = Clamp(unit * Mathf.Max(0.0f, definitions[i].length.Value), definitions[i]);
			}
		}
		return sizes;
	}

	private static float Clamp(float value, Definition definition)
	{
		return Mathf.Max(definition.min, Mathf.Min(value, definition.max));
	}

	private static float Sum(float[] sizes, int start, int count)
	{
		float total = 0.0f;
		for (int i = start; i < start + count && i < sizes.Length; ++i)
		{
			total += sizes[i];
		}
		return total;
	}
}
