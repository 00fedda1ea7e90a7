using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace PRIRONOR
{
	/// <summary>
	/// The user's portfolios by PortID (MTSettings.Portfolios), kept in the user's data: loaded
	/// after the login and written whenever one is added or its holdings change.
	/// </summary>
	public class PortfolioList
	{
		private string _currentPortID;

		public List<PortfolioBase> Items { get; set; } = new List<PortfolioBase>();

		/// <summary>
		/// The portfolio the user works in; the first one when none is set.
		/// </summary>
		public string CurrentPortID
		{
			get
			{
				lock (Items) return Items.Any(p => p.PortID == _currentPortID) ? _currentPortID : Items.FirstOrDefault()?.PortID;
			}
			set { _currentPortID = value; }
		}

		/// <summary>
		/// The user's portfolio file, in the user's roaming data.
		/// </summary>
		public static string FileName => Path.Combine(MTSettings.UserRoamingDataPath, MTSettings.FileNameFromUserName(MTSettings.AppAccount?.Username) + "_Portfolios.xml");

		public bool TryGetValue(string portID, out PortfolioBase portfolio)
		{
			lock (Items) portfolio = Items.FirstOrDefault(p => portID != null && p.PortID == portID);
			return portfolio != null;
		}

		public void Add(PortfolioBase portfolio)
		{
			lock (Items) Items.Add(portfolio);
			portfolio.ItemsChanged += Portfolio_ItemsChanged;
			Save();
		}

		private void Portfolio_ItemsChanged(object sender, EventArgs e)
		{
			Save();
		}

		/// <summary>
		/// Reads the user's portfolios in place of those held.
		/// </summary>
		public void Load()
		{
			PortfolioList saved = null;
			if (File.Exists(FileName))
			{
				try
				{
					using (FileStream stream = File.OpenRead(FileName))
						saved = (PortfolioList)new XmlSerializer(typeof(PortfolioList)).Deserialize(stream);
				}
				catch (InvalidOperationException)
				{
					// An unreadable file holds no portfolios.
				}
			}
			lock (Items)
			{
				Items.Clear();
				_currentPortID = saved?._currentPortID;
			}
			foreach (PortfolioBase portfolio in saved?.Items ?? new List<PortfolioBase>())
			{
				lock (Items) Items.Add(portfolio);
				portfolio.ItemsChanged += Portfolio_ItemsChanged;
			}
		}

		/// <summary>
		/// Writes the portfolios to the user's portfolio file.
		/// </summary>
		public void Save()
		{
			Directory.CreateDirectory(MTSettings.UserRoamingDataPath);
			lock (Items)
			{
				using (FileStream stream = File.Create(FileName))
					new XmlSerializer(typeof(PortfolioList)).Serialize(stream, this);
			}
		}
	}
}
