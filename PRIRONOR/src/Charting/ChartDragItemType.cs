namespace PRIRONOR.Charting
{
	/// <summary>
	/// What the mouse is dragging on a chart; MaxBoxIndex and below name the drag boxes.
	/// </summary>
	public enum ChartDragItemType
	{
		None,
		TradeCapsule,
		PosCapsule,
		TradeCapsulePrice,
		TraceBox,
		MaxBoxIndex
	}
}
