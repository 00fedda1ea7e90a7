using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// The quote store, kept in a memory-mapped file (SDATA.BIN). The file starts with a small
	/// header: the file version and the number of records. The symbols' records follow it, one
	/// per fixed-size slot in the order they were added, each as SymbolData.ToStream writes it.
	/// </summary>
	public class SData
	{
		#region Vars
		private const int CurrentFileVersion = 1;
		private const int HeaderSize = sizeof(int) * 2;
		/// <summary>
		/// Room for one record: the symbol, the packed quote record and the name buffers.
		/// </summary>
		private const int RecordSize = 1024;
		/// <summary>
		/// The number of slots the file grows by when it is full.
		/// </summary>
		private const int GrowBy = 1000;
		private MemoryMappedFile MMF;
		private long _capacity;
		private string _mmfFileName;
		private readonly List<SymbolData> _records = new List<SymbolData>();
		private readonly Dictionary<string, SymbolData> _symbols = new Dictionary<string, SymbolData>();
		#endregion

		#region Properties
		/// <summary>
		/// The last store that was opened.
		/// </summary>
		public static SData Current { get; private set; }

		/// <summary>
		/// The program's ID; the stores name their memory maps with it.
		/// </summary>
		public static string ExeID = "CYVAVEX";

		private static string MMF_NAME
		{
			get { return ExeID + "DATAMMF"; }
		}

		public string MMFFileName
		{
			get { return _mmfFileName; }
			set
			{
				if (MMF != null)
				{
					ApplicationException aex = new ApplicationException("Cannot change the FileName while the MMF File is open");
					aex.Source = "SData.MMFFileName";
					throw aex;
				}
				_mmfFileName = value;
			}
		}
		#endregion

		/// <summary>
		/// Raised first thing when Open opens the store, so the program can set MMFFileName.
		/// </summary>
		public event EventHandler BeforeOpenMMF;

		/// <summary>
		/// Raised on every change of any symbol, after the symbol's own Changed event; the sender
		/// is the SymbolData.
		/// </summary>
		public event EventHandler<SymbolDataEventArgs> SymbolChanged;

		/// <summary>
		/// Tells the symbol's and the store's subscribers that the symbol's data changed.
		/// </summary>
		public void OnSymbolChanged(SymbolData item, SymbolDataChangeType changeType)
		{
			SymbolDataEventArgs e = new SymbolDataEventArgs(changeType);
			item.OnChanged(e);
			SymbolChanged?.Invoke(item, e);
		}

		/// <summary>
		/// Maps the file, creating it with an empty header when it is missing or of another
		/// version, and reads its records. Does nothing when the store is already open.
		/// </summary>
		public void Open()
		{
			if (MMF != null)
				return;
			BeforeOpenMMF?.Invoke(this, EventArgs.Empty);
			if (string.IsNullOrWhiteSpace(MMFFileName))
				throw new InvalidOperationException("SData: no MMFFileName set");

			// A missing file, or one of another version, starts over as an empty store.
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(MMFFileName)));
			if (ReadFileVersion() != CurrentFileVersion)
			{
				using (BinaryWriter writer = new BinaryWriter(File.Create(MMFFileName)))
				{
					writer.Write(CurrentFileVersion);
					writer.Write(0);	//record count
				}
			}

			MapFile(0);
			int count;
			using (MemoryMappedViewAccessor header = MMF.CreateViewAccessor(0, HeaderSize))
				count = header.ReadInt32(sizeof(int));
			for (int slot = 0; slot < count; slot++)
			{
				SymbolData item = new SymbolData(null);
				using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(HeaderSize + (long)slot * RecordSize, RecordSize)))
					item.FromStream(reader);
				_records.Add(item);
				_symbols[item.Symbol] = item;
			}
			Current = this;
		}

		/// <summary>
		/// Maps the file at the given size in bytes (0 keeps the file's size).
		/// </summary>
		private void MapFile(long capacity)
		{
			MMF?.Dispose();
			MMF = MemoryMappedFile.CreateFromFile(MMFFileName, FileMode.Open, MMF_NAME, capacity);
			_capacity = Math.Max(capacity, new FileInfo(MMFFileName).Length);
		}

		private void WriteRecord(int slot)
		{
			using (BinaryWriter writer = new BinaryWriter(MMF.CreateViewStream(HeaderSize + (long)slot * RecordSize, RecordSize)))
				_records[slot].ToStream(writer);
		}

		/// <summary>
		/// The stored record of the symbol, or null when the store holds none.
		/// </summary>
		public SymbolData FindSymbolItem(string symbol)
		{
			lock (_symbols)
				return _symbols.TryGetValue(symbol, out SymbolData item) ? item : null;
		}

		/// <summary>
		/// The stored record of the symbol, or null; with upperCase the name is upper-cased first,
		/// as the store keeps it.
		/// </summary>
		public SymbolData FindSymbolItem(string symbol, bool upperCase)
		{
			return FindSymbolItem(upperCase ? symbol.ToUpperInvariant() : symbol);
		}

		/// <summary>
		/// The symbol's record, added to the store (and the file) when it holds none yet.
		/// </summary>
		public SymbolData AddSymbolItem(string symbol)
		{
			lock (_symbols)
			{
				if (_symbols.TryGetValue(symbol, out SymbolData item))
					return item;
				if (HeaderSize + (_records.Count + 1L) * RecordSize > _capacity)
					MapFile(HeaderSize + (_records.Count + (long)GrowBy) * RecordSize);
				item = new SymbolData(symbol);
				_records.Add(item);
				_symbols[symbol] = item;
				WriteRecord(_records.Count - 1);
				using (MemoryMappedViewAccessor header = MMF.CreateViewAccessor(0, HeaderSize))
					header.Write(sizeof(int), _records.Count);
				return item;
			}
		}

		private int ReadFileVersion()
		{
			if (!File.Exists(MMFFileName) || new FileInfo(MMFFileName).Length < HeaderSize)
				return -1;
			using (BinaryReader reader = new BinaryReader(File.OpenRead(MMFFileName)))
				return reader.ReadInt32();
		}

		/// <summary>
		/// Writes every record back to its slot and unmaps the file.
		/// </summary>
		public void Close()
		{
			if (MMF == null)
				return;
			lock (_symbols)
			{
				for (int slot = 0; slot < _records.Count; slot++)
					WriteRecord(slot);
				_records.Clear();
				_symbols.Clear();
			}
			MMF.Dispose();
			MMF = null;
		}

		/// <summary>
		/// How many ticks a reader of a symbol's ticks (VirtualTicks) takes from the store at once.
		/// </summary>
		public int TicksPerPage { get; set; } = 1000;
	}
}
