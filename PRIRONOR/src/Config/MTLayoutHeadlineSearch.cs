using System;
using System.Collections.Generic;

namespace PRIRONOR.Config
{
	/// <summary>
	/// The saved layout of a headline search window: its default price bounds, the URLs searched
	/// on its tabs and the site login (the password encrypted with the account's key).
	/// </summary>
	[Serializable]
	public class MTLayoutHeadlineSearch : MTLayoutBase
	{
		public MTLayoutHeadlineSearch()
		{
			WindowType = typeof(HeadlineSearch).FullName;
		}

		public decimal ParamMinPrice { get; set; } = 0.01M;
		public decimal ParamMaxPrice { get; set; } = 100000;
		public List<string> SearchURLHistory1 { get; set; } = new List<string>();
		public List<string> SearchURLHistory2 { get; set; } = new List<string>();
		public List<string> SearchURLHistory4 { get; set; } = new List<string>();
		public string LoginID { get; set; }
		public string LoginPassCrypt { get; set; }
	}
}
