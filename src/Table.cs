using System;

public enum TableFormat
{
	TSV
}

/// <summary>
/// A text table: one row a line, cells split by tabs. Cells outside the table read as "".
/// </summary>
public class Table
{
	private string[][] cells;

	public int LengthX { get; private set; }
	public int LengthY { get { return cells.Length; } }

	public Table(string _text, TableFormat _format)
	{
		string[] _rows = _text.Split('\n');
		// A final line break leaves no empty row behind.
		int _count = _rows.Length > 1 && _rows[_rows.Length - 1] == "" ? _rows.Length - 1 : _rows.Length;
		cells = new string[_count][];
		for (int y = 0; y < _count; y++)
		{
			cells[y] = _rows[y].TrimEnd('\r').Split('\t');
			LengthX = Math.Max(LengthX, cells[y].Length);
		}
	}

	public string GetValue(int x, int y)
	{
		if (y < 0 || y >= cells.Length || x < 0 || x >= cells[y].Length)
			return "";
		return cells[y][x];
	}

	// The column whose first cell is _column, the row whose first cell is _row.
	public string GetValue(string _column, string _row)
	{
		return GetValue(Array.IndexOf(cells[0], _column), Array.FindIndex(cells, r => r[0] == _row));
	}
}
