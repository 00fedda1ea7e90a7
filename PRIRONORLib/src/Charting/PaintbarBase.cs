/*
 * Declares the callback signatures for paintbar hotkeys and alerts, an empty abstract paintbar
 * root, and the period enums for the VWAP, pivot-point and volume-by-level studies.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace PRIRONOR.Charting
{
    public delegate void PBExecuteHotkeyDelegate(object ParentWindow, string HotkeyID, HotkeyPassedVars PassedVars);
    /// <summary>
    /// The alert XML is passed by ref, so the handler can replace the caller's string, and the
    /// chart color and text default to null.
    /// </summary>
    public delegate bool PBAlertTriggerDelegate(PaintbarBase paintbar, int alertIndex, ref string alertXML, string alertMessage,
                                               MTColor ChartShowColor = null, string ChartShowText = null);

	/// <summary>
	/// The base of every paintbar; the delegates above hand a paintbar on as this type.
	/// </summary>
	public abstract class PaintbarBase
	{
	}

	#region Custom Enum Types

	public enum VWAPPeriod 
	{
		Visible = 0,
		All,
		Weekly = 4,
		Yearly = 2,
		Monthly = 3,
		Quarterly = 5,
		/// <summary>
		/// OptExp takes the value 6 and Anchored takes 7, counting on from Quarterly = 5, so the
		/// numbers do not follow declaration order.
		/// </summary>
		OptExp,
		Anchored
	};


	#region PivotPoints

	public enum PivotPeriodType
	{
		Default = 0,
		Weekly,
		Monthly,
		Yearly,
		Daily,
		Quarterly,
		Expiration,
		SemiYearly
	}

	#endregion //PivotPoints

    #region Volume By Level
    public enum VbPPeriodType
    {
        Yearly = 0,
        Visible,
        Monthly,
        Weekly,
        Quarterly,
        OptExp
    }
    #endregion

    #endregion //Custom Enum Types

}
