/*
 * Stores a pivot point alert's settings as plain properties. PPType selects one kind of pivots,
 * and each Point_ flag separately marks one level as watched, so any combination of levels is
 * allowed, including none.
 */
namespace PRIRONOR
{
	/// <summary>
	/// A pivot point alert: the kind of pivots (PPType) and which of its levels are watched.
	/// </summary>
	public class MTAlertPivotPoints : MTAlertBase
	{
		/// <summary>
		/// These are plain values 0 to 5 with no [Flags] attribute, so PPType holds exactly one
		/// kind.
		/// </summary>
		public enum PivotFlags
		{
			Type_PivotPoints,
			Type_CamarillaPivots,
			Type_DeMarkPivots,
			Type_FibonacciPivots,
			Type_WoodiesPivots,
			Type_MyPivots,
		}

		public PivotFlags PPType { get; set; }
		public bool Point_Pivot { get; set; }
		public bool Point_R1 { get; set; }
		public bool Point_R2 { get; set; }
		public bool Point_R3 { get; set; }
		public bool Point_R4 { get; set; }
		public bool Point_S1 { get; set; }
		public bool Point_S2 { get; set; }
		public bool Point_S3 { get; set; }
		public bool Point_S4 { get; set; }
		public bool Point_TC { get; set; }
		public bool Point_BC { get; set; }
		public bool Point_H3 { get; set; }
		public bool Point_H4 { get; set; }
		public bool Point_L3 { get; set; }
		public bool Point_L4 { get; set; }
		public bool Point_High { get; set; }
		public bool Point_Low { get; set; }
	}
}
