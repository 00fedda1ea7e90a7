/*
 * Stores chart drawings in a memory-mapped file made of a header, fixed-size slots and a trailing
 * index region that holds a used-slot bitmap and a per-symbol page list. Slot 0 starts a chain of
 * records holding the symbol index text. Each drawing is a first record plus a chain of extension
 * records for its text, linked through ExtensionItem and ended by -1. Callers open or create the
 * file, then add, read, update and remove drawings by slot number. In-place updates are queued and
 * written by a background task, and reads check that queue before the file. A reader-writer lock
 * guards file access: bulk scans hold the write lock and call the inner methods in no-lock mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using PRIRONOR.Util;
using PRIRONOR.Shared;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// Only one instance is tracked: each construction replaces Current.
	/// </summary>
	public class SDrawOLD : IDisposable
	{
		#region Vars
		private static SDrawOLD _current = null;
		#endregion
		#region Properties
		public static SDrawOLD Current
		{
			get { return _current; }
		}
		public string MMFFileName
		{
			get { return _mmfFileName; }
			// Both path parts are reused whenever the map is reopened (SaveMMF, GrowTheFile).
			// Changing them while a map is open would point those reopens at another file, so the
			// setter throws an ApplicationException instead.
			private set
			{
				if (MMF != null)
				{
					ApplicationException aex = new ApplicationException("Cannot change the DataFolder or FileName while the MMF File is open");
					aex.Source = "SDraw.MMFFileName";
					throw aex;
				}
				_mmfFileName = value;
			}
		}
		public string DataFolder
		{
			get { return _dataFolder; }
			set
			{
				if (MMF != null)
				{
					ApplicationException aex = new ApplicationException("Cannot change the DataFolder or FileName while the MMF File is open");
					aex.Source = "SDraw.DataFolder";
					throw aex;
				}
				_dataFolder = value;
			}
		}
		/// <summary>
		/// Returns null when no file name is set. With no DataFolder the file name is used as
		/// given; otherwise Path.Combine joins the two, so a rooted MMFFileName overrides the
		/// folder.
		/// </summary>
		public string MMFQualifiedFileName
		{
			get
			{
				if (string.IsNullOrWhiteSpace(MMFFileName))
					return null;

				string QualifiedFileName = null;
				if (string.IsNullOrWhiteSpace(DataFolder))
				{
					QualifiedFileName = MMFFileName;
				}
				else
				{
					QualifiedFileName = Path.Combine(DataFolder, MMFFileName);
				}
				return QualifiedFileName;
			}
		}
		public bool IsOpen
		{
			get { return MMF != null; }
		}
		/// <summary>
		/// The map name joins SData.ExeID with a fixed suffix, and every reopen reuses it after the
		/// previous map has been disposed.
		/// </summary>
		private string MMF_NAME
		{
			get { return SData.ExeID + "DRAWMMF"; }
		}
		#endregion
		#region Vars
		/// <summary>
		/// Null whenever the file is closed; IsOpen and the path setters test it.
		/// </summary>
		private MemoryMappedFile MMF;
		private string _mmfFileName;
		private string _dataFolder;
		/// <summary>
		/// Also used as the batch size, in slots, for the bulk scans that stream through the item
		/// area.
		/// </summary>
		private const int INITIAL_CAPACITY = 1000;
		//OLD - 2 (only used for trendlines)
		//NEW - 3 (for turning all the items into virtual trendlines, both price and vertical line)
		//FILEVERSION 4 - added gray variable of the Color for all objects
		private const int CurrentFileVersion = 6;
		/// <summary>
		/// CheckVersion rejects files below EraseBelowFileVersion, and they are replaced by a new
		/// empty file. LoadHeader converts alert symbols for files at or below
		/// ConvertToNewTrendlinesFromVersion, and it runs before CheckVersion. So version 5 is
		/// converted, and versions below 5 are converted and then erased. Versions above
		/// CurrentFileVersion pass with only a trace.
		/// </summary>
		private const int EraseBelowFileVersion = 5;
		private const int ConvertToNewTrendlinesFromVersion = 5;
		/// <summary>
		/// Separates fields in the symbol index text; CreateMMF builds the initial index string
		/// with it.
		/// </summary>
		public const char SYMBOL_SEPARATOR = '|';
		#endregion

		#region Constructor/Destructor
		/// <summary>
		/// Registers the new instance as Current; no file is open until CreateMMF or OpenMMF.
		/// </summary>
		public SDrawOLD()
		{
			_current = this;
		}

		/// <summary>
		/// Closes an open map on finalization and clears Current, even when a later instance has
		/// since replaced it.
		/// </summary>
		~SDrawOLD()
		{
			_current = null;
			Dispose(false);
		}

		/// <summary>
		/// The lock is disposed only after the map is closed, because CloseMMF itself enters the
		/// write lock.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			FileLock.Dispose();
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (IsOpen)
				CloseMMF();
		}
		#endregion

		#region File Internals
		/// <summary>
		/// Total bytes for a capacity: the 100-byte header area, cap fixed-size slots, then the
		/// index region. For example, cap 1000 gives 100 + 1000 × DrawFileItem.Size +
		/// IndexesSize(1000).
		/// </summary>
		private int FileSizeForCapacity(int cap)
		{
			return FirstItemPosition() + (DrawFileItem.Size * cap) + IndexesSize(cap);
		}
		/// <summary>
		/// The index region is the used-slot bitmap followed by the symbol page index, both sized
		/// by capacity. A cap of 0 means the current Capacity, so zero itself cannot be requested.
		/// </summary>
		private int IndexesSize(int cap = 0)
		{
			if (cap==0) cap = Capacity;
			return MTBitArray.MemorySize(cap) + SymbolPageIndex.Size(cap);
		}
		/// <summary>
		/// The index region sits right after the last slot, so its offset moves whenever Capacity
		/// grows.
		/// </summary>
		private int IndexesPosition(int cap = 0)
		{
			if (cap == 0) cap = Capacity;
			return FileSizeForCapacity(cap) - IndexesSize(cap);
		}
		/// <summary>
		/// Offset of slot 0. The header written by SaveHeader uses 36 of these 100 bytes: three
		/// ints and three longs.
		/// </summary>
		private int FirstItemPosition()
		{
			// after the Header and Filled Index
			return 100;
		}
		/// <summary>
		/// Writes the header fields and then one of three things: the whole index region, only the
		/// bitmap, or a single bitmap word. IndexesToo writes bitmap and page index and stamps
		/// IndexWrite equal to LastWrite. A filledind other than -1, with IndexesToo false, writes
		/// only the four-byte word holding that slot's bit.
		/// </summary>
		private void SaveHeader(Boolean IndexesToo = false, int filledind = -1)
		{
			//FILEVERSION
			//Capacity
			//TotalItems
			//LastWrite
			int indexSize = IndexesSize(Capacity);
			// Without IndexesToo the view ends after the bitmap, so the stored page index is left
			// untouched.
			if (!IndexesToo) indexSize -= SymbolPageIndex.Size(Capacity);
			// LastWrite moves on every save but IndexWrite only on full index saves. A stored
			// LastWrite greater than IndexWrite therefore marks the stored page index as stale,
			// and LoadHeader skips it and rebuilds.
			LastWrite = DateTime.UtcNow.Ticks;
			if (IndexesToo) IndexWrite = LastWrite;
			using (MemoryMappedViewStream stream = MMF.CreateViewStream(0, FirstItemPosition()))
			using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.Unicode))
			{
				// Field order must match the offsets LoadHeader reads: 0, 4, 8, 12, 20 and 28. The
				// version written is always the current one, whatever version was loaded.
				writer.Write(CurrentFileVersion);
				writer.Write(Capacity);
				writer.Write(TotalItems);
				writer.Write(LastWrite);
				writer.Write(IndexWrite);
				writer.Write(LastOldLinesRemoved);
				writer.Flush();
				stream.Flush();
			}
			// The non-short-circuit | evaluates both operands. The full bitmap is written when no
			// single slot is given, or when the page index is written as well.
			if (filledind == -1 | IndexesToo)
			{
				using (MemoryMappedViewStream stream = MMF.CreateViewStream(IndexesPosition(0), indexSize))
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode))
				{
					FilledIndex.ToStream(writer, -1);
					if (IndexesToo)
					{
						SymbolPageIndex.ToStream(writer);
					}
					writer.Flush();
					stream.Flush();
				}
			}
			else
			{
				// The word for slot filledind sits (filledind / 32) × 4 bytes in, counted from
				// four bytes past the start of the index region. For slot 70 that is word 2, at
				// IndexesPosition + 12.
				using (MemoryMappedViewStream stream = MMF.CreateViewStream(IndexesPosition(Capacity) + ((filledind / 32) * 4) + 4, 4))
				using (BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode))
				{
					writer.Write(FilledIndex._data[filledind / 32]);
					writer.Flush();
					stream.Flush();
				}
			}
		}
		/// <summary>
		/// Reads the header and indexes and reassembles the symbol index text from its record
		/// chain. It repairs that chain if parsing changed the text, rebuilds the page index when
		/// it is stale or cleanup is due, and converts old alert symbols. Returns false only when a
		/// required rebuild fails, and OpenMMF then abandons the open.
		/// </summary>
		private bool LoadHeader()
		{
			using (MemoryMappedViewAccessor accessor = MMF.CreateViewAccessor(0, 100))
			{
				FileVersion = accessor.ReadInt32(0);
				Capacity = accessor.ReadInt32(4);
				TotalItems = accessor.ReadInt32(8);
				LastWrite = accessor.ReadInt64(12);
				IndexWrite = accessor.ReadInt64(20);
				LastOldLinesRemoved = accessor.ReadInt64(28);
			}
			// Capacity must be read first, because both the bitmap size and the index region
			// offset depend on it.
			FilledIndex = new MTBitArray(Capacity);
			SymbolPageIndex = new SymbolPagesIndex();
			int indexSize = IndexesSize(Capacity);
			using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(IndexesPosition(0), indexSize), Encoding.Unicode))
			{
				FilledIndex.FromStream(reader);
				// The stored page index is read only if it was saved together with the last write.
				// Otherwise it stays empty and a rebuild below fills it.
				if (LastWrite <= IndexWrite)
				{
					SymbolPageIndex.FromStream(reader);
				}
			}
			StringBuilder sb = new StringBuilder();
			DrawSymbolIndexItem item = new DrawSymbolIndexItem();
			SymbolIndexRecords = new List<int>();
			int pos = 0;
			int count = 0;
			// Walks the symbol index chain from slot 0 by following ExtensionItem. The chain ends
			// at -1 or at a link back to 0, and reaching 750000 records is treated as a damaged
			// file.
			while ((pos != -1) && (count < 750000))
			{
				count++;
				SymbolIndexRecords.Add(pos);
				LastSymbolIndexRecord = pos;
				GetDrawFileItem(pos, item);
				sb.Append(item.Str);
				pos = item.ExtensionItem;
				if (pos == 0) break;
			}
			if (count >= 750000) throw new IndexOutOfRangeException(string.Format("SDRAW file seems to be corrupt. Way too many records (over {0})", count));

			string initialIndexString = sb.ToString();
			// Parsing may change the text (StringToStore) or set Recreated; either one triggers
			// the repairs below.
			SymbolIndex = new SymbolIDIndex(initialIndexString);
			bool Recreated = SymbolIndex.Recreated;

			sb = new StringBuilder(SymbolIndex.StringToStore);

			bool UpdatedVersionOnly = false;

			try
			{
				//Verify that this reads in the correct data, i.e reads in the LAST saved item
				if (initialIndexString != SymbolIndex.StringToStore)
				{
					// Rewrites the chain with the parsed text in StringExtraSize chunks over the
					// existing records, in chain order. When the text outgrows them, free slots
					// are claimed and linked from the last record as needed. Surplus records are
					// terminated, freed and dropped from SymbolIndexRecords.
					int ind = 0;
					if (!UpdatedVersionOnly) sb = new StringBuilder(SymbolIndex.StringToStore);
					try
					{
						while (sb.Length > 0)
						{
							int slot = SymbolIndexRecords[ind];
							GetDrawFileItem(slot, item);
							int stlen = Math.Min(sb.Length, DrawFileItem.StringExtraSize);
							string st = sb.ToString(0, stlen);
							sb.Remove(0, stlen);
							item.Str = st;
							if (ind == SymbolIndexRecords.Count - 1 && sb.Length > 0)
							{
								int file_ind = FilledIndex.FindFirstZero();
								FilledIndex[file_ind] = true;
								SymbolIndexRecords.Add(file_ind);
								item.ExtensionItem = file_ind;
							}
							WriteDrawFileItem(slot, item);
							ind++;
						}
						if (ind < SymbolIndexRecords.Count)
						{
							// the next item will be the next symbol. But, the current one has to be terminated...
							GetDrawFileItem(SymbolIndexRecords[ind - 1], item);
							item.ExtensionItem = -1;
							WriteDrawFileItem(SymbolIndexRecords[ind - 1], item);
							// and the next one...
							while (ind < SymbolIndexRecords.Count)
							{
								GetDrawFileItem(SymbolIndexRecords[ind], item);
								item.ExtensionItem = -1;
								WriteDrawFileItem(SymbolIndexRecords[ind], item);
								FilledIndex[SymbolIndexRecords[ind]] = false;
								TotalItems--;
								SymbolIndexRecords.RemoveAt(ind);
							}
						}
						//rebuild in case the terminator ~9 was replaced
						SymbolIndex = new SymbolIDIndex(SymbolIndex.StringToStore);
					}
					catch (Exception exz)
					{
						MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error, MTErrorObj.Actions.Retry, source: "SDRAW.LoadHeader 2 SymbolIndexRecords.Count=" + SymbolIndexRecords.Count + " ind=" + ind, ex: exz);
						// Rethrows with the original stack so the outer handler logs it too. The
						// outer handler does not rethrow, so loading carries on.
						ExceptionDispatchInfo.Capture(exz).Throw();
					}
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error, MTErrorObj.Actions.Abort, source: "SDRAW.LoadHeader " + ex.Message + " initialIndexString=" + initialIndexString, ex: ex);
			}

			// A recreated symbol index may assign different symbol numbers, so the page index is
			// rebuilt by a full scan and stale drawings are deleted.
			if (Recreated)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Internal, MTErrorObj.Severities.Error, MTErrorObj.Actions.Retry, source: "Rebuilding all indexes");
				RebuildIndexes(true);
			}

			// A full scan also runs when the stored page index is stale, or when the age cleanup
			// never ran or last ran before midnight two days ago. For example, on a Wednesday any
			// run before Monday 00:00 triggers it. The new time is set first so SaveHeader
			// persists it.
			if (LastWrite > IndexWrite || (LastOldLinesRemoved == 0 || LastOldLinesRemoved < DateTime.Now.AddDays(-2).Date.Ticks))
			{
				LastOldLinesRemoved = DateTime.Now.Ticks;
				if (!RebuildIndexes(true))
				{
					// this is bad - stop here
					return false;
				}
				SaveHeader();
			}

			// updates so older file versions become compatible with later ones.
			if (FileVersion <= ConvertToNewTrendlinesFromVersion)
			{
				// Checks each symbol ending in "!A"; the character after its second tilde is the
				// kind. Its drawings move to the same prefix with "P!A", so "a~b~X!A" becomes
				// "a~b~P!A". Symbols already of kind P are skipped unless at least four characters
				// follow the second tilde.
				List<string> vals = SymbolIndex.GetAllSymbols();
				foreach (var val in vals)
				{
					if (val.EndsWith("!A"))
					{
						// all alert trendlines / klines
						int tildepos = val.IndexOf("~");
						if (tildepos >= 0) tildepos = val.IndexOf("~", tildepos + 1);
						if (tildepos >= 0)
						{
							char tkind = val[tildepos + 1];
							if ((tkind != 'P') || (tildepos <= val.Length - 5))
							{ // do not process Kline '!AP!A
								string converted_sym = val.Substring(0, tildepos + 1) + "P!A";
								List<DrawItem> converted_items = GetDrawItemsForSymbol(val);
								if (converted_items != null)
								{
									foreach (DrawItem converted_item in converted_items)
									{
										// For kind T only horizontal drawings move; other T
										// drawings stay under the old symbol. Each moved drawing
										// is removed and re-added with FilePage 0, so it takes a
										// new slot.
										if ((tkind != 'T') || ((tkind == 'T') && converted_item.IsHorizontal)) // leave only the horizontal T-click trendlines
										{
											RemoveDrawItem(converted_item.FilePage);
											converted_item.FilePage = 0;
											AddDrawItem(converted_sym, converted_item, converted_item.FilePage);
										}
									}
								}
							}
						}
					}
				}
				// Persists the header, so the file now records CurrentFileVersion; the in-memory
				// FileVersion keeps the loaded value.
				SaveHeader();
			}
			return true;
		}
		#endregion

		#region SDraw access methods
		/// <summary>
		/// Creates a new empty file. An existing file is first moved to a .bak copy, and a failure
		/// there is only logged. The folder is created if absent, the file is sized for
		/// InitialCapacity, and slot 0 is claimed as the root record of the symbol index text.
		/// </summary>
		public void CreateMMF(string filename = null, int InitialCapacity = INITIAL_CAPACITY)
		{
			if (!String.IsNullOrEmpty(filename))
			{
				MMFFileName = filename;
			}
			if (string.IsNullOrWhiteSpace(MMFFileName))
			{
				ArgumentNullException argex = new ArgumentNullException("MMFFileName", "MMFFileName cannot be null");
				argex.Source = "SDraw.CreateMMF";
				throw argex;
			}
			if (InitialCapacity < 2)
			{
				ArgumentOutOfRangeException argex = new ArgumentOutOfRangeException("InitialCapacity", "InitialCapacity has to be greater than 1");
				argex.Source = "SDraw.CreateMMF";
				throw argex;
			}
			if (File.Exists(MMFQualifiedFileName))
			{
				try
				{
					if (File.Exists(MMFQualifiedFileName + ".bak"))
					{
						File.Delete(MMFQualifiedFileName + ".bak");
					}
					File.Move(MMFQualifiedFileName, MMFQualifiedFileName + ".bak");
				}
				catch (Exception ex)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error, MTErrorObj.Actions.Retry, ex: ex, source: "SDRAW.CreateMMF - Error backing up existing file");
				}
			}
			else if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(MMFQualifiedFileName))))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(MMFQualifiedFileName)));
			}
			// The bitmap and page index are built before SaveHeader(true), which writes them into
			// the new file's index region.
			Capacity = InitialCapacity;
			FilledIndex = new MTBitArray(Capacity);
			SymbolPageIndex = new SymbolPagesIndex();
			MMF = MemoryMappedFile.CreateFromFile(MMFQualifiedFileName, FileMode.Create, MMF_NAME, FileSizeForCapacity(Capacity));
			LastWrite = 0;
			IndexWrite = 0;
			TotalItems = 0;
			SaveHeader(true);
			DrawSymbolIndexItem item = new DrawSymbolIndexItem();
			item.ExtensionItem = -1;
			// Root record of the symbol index: one fixed entry ended by the separator, with
			// ExtensionItem -1 because it is the only record in the chain.
			item.Str = "SELMEZO" + SYMBOL_SEPARATOR + "1" + SYMBOL_SEPARATOR + "0" + SYMBOL_SEPARATOR;
			SymbolIndex = new SymbolIDIndex(item.Str);
            SymbolIndex.stampformat = "0";
			FilledIndex[0] = true; // the first index is always 0 and so Selmezo SysAlert index is 1 ALWAYS!!!!
			TotalItems++;
			// Persists only the bitmap word that holds slot 0.
			SaveHeader(false, 0);
			SymbolIndexRecords = new List<int>();
			SymbolIndexRecords.Add(0);
			WriteDrawFileItem(0, item);
			if (MTLogging.Level(10))
			{
				Trace.WriteLine(String.Format("CREATED SDRAW: File at: {0}", MMFQualifiedFileName));
				Trace.WriteLine(String.Format("CREATED SDRAW: File File Ver={0:N0}, Capacity={1:N0}", FileVersion, Capacity), "~INF~");
			}
		}
		/// <summary>
		/// Opens an existing file; a missing name or file returns silently with IsOpen false. A
		/// .bak copy is taken first. If LoadHeader fails the map is closed. If CheckVersion rejects
		/// the version, the file is closed and replaced by a new empty one, and CreateMMF moves the
		/// current file over that backup.
		/// </summary>
		public void OpenMMF(string filename = null)
		{
			if (!String.IsNullOrEmpty(filename))
			{
				MMFFileName = filename;
			}
			if (String.IsNullOrEmpty(MMFQualifiedFileName) || !File.Exists(MMFQualifiedFileName))
			{
				return;
			}
			// BACKUP
			if (File.Exists(MMFQualifiedFileName + ".bak"))
			{
				File.Delete(MMFQualifiedFileName + ".bak");
			}
			File.Copy(MMFQualifiedFileName, MMFQualifiedFileName + ".bak");

			long filesize = new FileInfo(MMFQualifiedFileName).Length;
			MMF = MemoryMappedFile.CreateFromFile(MMFQualifiedFileName, FileMode.Open, MMF_NAME);
			if (!LoadHeader()) // this is catastrophic
			{
				CloseMMF(false);
				return;
			}
			try
			{
				CheckVersion();
			}
			catch (StoredDataVersionException)
			{
				CloseMMF(false);
				CreateMMF(null, INITIAL_CAPACITY);
				return;
			}
			if (MTLogging.Level(10)) Trace.WriteLine(String.Format("Opened SDRAW: File Size={0:N0}, Capacity={1:N0}, TotalItems=={2:N0}", filesize, Capacity, TotalItems), "~INF~");
		}

		private void CheckVersion()
		{
			// Only alert when below minimum version, as it can alert when it is above a version
			if (FileVersion != CurrentFileVersion)
			{
				if (MTLogging.Level(10)) Trace.WriteLine(String.Format("SDRAW VERSION MISMATCH: Current Version should be {0}.  Read in version {1}",
					CurrentFileVersion, FileVersion), "~WRN~");
				if (FileVersion < EraseBelowFileVersion)
				{
					StoredDataVersionException ex = new StoredDataVersionException("The SDRAW file version does not match",
						CurrentFileVersion, FileVersion);
					ex.Source = "SDRAW.CheckVersion";
					throw ex;
				}
			}
		}

		/// <summary>
		/// Writes StringToStore back over the records already in SymbolIndexRecords, one
		/// StringExtraSize chunk each, and allocates no new records; AddDrawItem does that when
		/// symbols are added. Records left after the text are unlinked and freed. Errors are
		/// logged, not thrown.
		/// </summary>
		public void SaveSymbolIndex()
		{
			try
			{
				int ind = 0;
				DrawSymbolIndexItem item = new DrawSymbolIndexItem();
				StringBuilder sb = new StringBuilder(SymbolIndex.StringToStore);
				while (sb.Length > 0)
				{
					int pos = SymbolIndexRecords[ind];
					GetDrawFileItem(pos, item);
					int stlen = Math.Min(sb.Length, DrawFileItem.StringExtraSize);
					string st = sb.ToString(0, stlen);
					sb.Remove(0, stlen);
					item.Str = st;
					WriteDrawFileItem(pos, item);
					ind++;
				}
				if (ind < SymbolIndexRecords.Count)
				{
					// the next item will be the next symbol. But, the current one has to be terminated...
					GetDrawFileItem(SymbolIndexRecords[ind - 1], item);
					item.ExtensionItem = -1;
					WriteDrawFileItem(SymbolIndexRecords[ind - 1], item);
					// and the next one...
					while (ind < SymbolIndexRecords.Count)
					{
						GetDrawFileItem(SymbolIndexRecords[ind], item);
						item.ExtensionItem = -1;
						WriteDrawFileItem(SymbolIndexRecords[ind], item);
						// The record's file slot is freed and the record leaves the list, so a later
						// save or add does not write into a slot a drawing may take.
						FilledIndex[SymbolIndexRecords[ind]] = false;
						TotalItems--;
						SymbolIndexRecords.RemoveAt(ind);
					}
				}
			}
			catch (Exception ex)
			{
				if (MTLogging.Level(0))
					MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error,
						MTErrorObj.Actions.Retry,
						String.Format("SDRAW.SaveSymbolIndex - ERROR: {0}", ex.Message), null, ex, "SDRAW");
			}
		}
		/// <summary>
		/// Lets a caller hold the write lock across several calls, which must then pass NoLock =
		/// true. The default ReaderWriterLockSlim does not allow the same thread to enter again.
		/// </summary>
		public void EnterFileLock()
		{
			FileLock.EnterWriteLock();
		}
		public void ExitFileLock()
		{
			FileLock.ExitWriteLock();
		}
		/// <summary>
		/// Flushes everything to disk by closing and reopening the map under the write lock.
		/// CloseMMF gets forSave so it does not take the lock this thread already holds.
		/// </summary>
		public void SaveMMF()
		{
			if (MTLogging.Level(10) && Debugger.IsAttached) Trace.WriteLine(String.Format("SDRAW: SaveMMF - START: {0}", SymbolIndex.StringToStore));
			FileLock.EnterWriteLock();
			try
			{
				CloseMMF(true);
				MMF = MemoryMappedFile.CreateFromFile(MMFQualifiedFileName, FileMode.Open, MMF_NAME);
			}
			finally
			{
				FileLock.ExitWriteLock();
			}
			if (MTLogging.Level(10) && Debugger.IsAttached) Trace.WriteLine(String.Format("SDRAW: SaveMMF - FINISHED"));
		}
		/// <summary>
		/// Waits up to three seconds for the background writer before taking the write lock, since
		/// that writer needs the same lock to finish. Then the symbol index and full header are
		/// saved. A failure there is logged and the map is disposed regardless.
		/// </summary>
		public void CloseMMF(Boolean forSave = false)
		{
			if (MTLogging.Level(10) && !forSave && Debugger.IsAttached) Trace.WriteLine(String.Format("SDRAW: CloseMMF - START: {0}", SymbolIndex.StringToStore));
			WaitForPendingSaves();
			if (!forSave) FileLock.EnterWriteLock();
			try
			{
				if (MMF != null)
				{
					try
					{
						SaveSymbolIndex();
						SaveHeader(true);
					}
					catch (Exception ex)
					{
						if (MTLogging.Level(0))
							MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error,
								MTErrorObj.Actions.Retry,
								String.Format("SDRAW.CloseMMF - ERROR: {0}", ex.Message), null, ex, "SDRAW");
					}
					MMF.Dispose();
					MMF = null;
				}
			}
			finally
			{
				if (!forSave) FileLock.ExitWriteLock();
			}
			if (MTLogging.Level(10) && !forSave && Debugger.IsAttached) Trace.WriteLine(String.Format("SDRAW: CloseMMF - FINISHED"));
		}

		/// <summary>
		/// Reads one raw slot into Item, with no lock, queue lookup or extension chain; slot 3
		/// starts at 100 + 3 × DrawFileItem.Size.
		/// </summary>
		public void GetDrawFileItem(int ind, DrawFileItem Item)
		{
			using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (ind * DrawFileItem.Size), DrawFileItem.Size), Encoding.Unicode))
			{
				Item.FromStream(reader);
			}
		}
		/// <summary>
		/// Reads only the first five bytes of a slot, which FromStreamHeader uses for the record
		/// type and extension link.
		/// </summary>
		public void GetDrawFileItemHeader(int ind, DrawFileItem Item)
		{
			using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (ind * DrawFileItem.Size), 5), Encoding.Unicode))
			{
				Item.FromStreamHeader(reader);
			}
		}

		/// <summary>
		/// Writes a whole slot through a view exactly one slot long, with no lock taken here.
		/// </summary>
		private void WriteDrawFileItem(int ind, DrawFileItem Item)
		{
			using (MemoryMappedViewStream stream = MMF.CreateViewStream(FirstItemPosition() + (ind * DrawFileItem.Size), DrawFileItem.Size))
			using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.Unicode))
			{
				Item.ToStream(writer);
				writer.Flush();
				stream.Flush();
			}
		}

		/// <summary>
		/// Removes every alert drawing whose AlertID is in IDs, which must be sorted for
		/// BinarySearch. Matches are collected during the scan and removed afterwards, so removal
		/// does not disturb the streaming reader. A drawing that cannot be read ends the method
		/// with nothing removed.
		/// </summary>
		public void RemoveTrendlinesForAlertIDs(List<string> IDs)
		{
			FileLock.EnterWriteLock();
			int ind = 0;
			try
			{
				ind = 0;
				DrawItem item = new DrawItem();
				List<int> removeinds = new List<int>();
				// Streams the item area in views of up to INITIAL_CAPACITY slots; 2500 slots give
				// views of 1000, 1000 and 500. Each slot must consume exactly Size bytes of the
				// reader, so the next read starts at the next slot.
				while (ind < FilledIndex.Length)
				{
					int ind_to_read = Math.Min(INITIAL_CAPACITY, FilledIndex.Length - ind);
					int ind_to_read_len = (ind_to_read) * DrawFileItem.Size;
					using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (ind * DrawFileItem.Size), ind_to_read_len), Encoding.Unicode))
					{
						for (int k = ind; k < ind + ind_to_read; k++)
						{
							if (FilledIndex[k])
							{
								item.FromStreamHeader(reader); // mttype and extension
								if (item.ItemType == DrawItemType.FirstRecord)
								{
									try
									{
										// Full read, including the text chain, through GetDrawItem
										// with nolock, because this thread already holds the write
										// lock.
										item = GetDrawItem(k, true); // reads the rest of the bits - no reader lock is done
									}
									catch (Exception ex1)
									{
										if (MTLogging.Level(0))
											MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Critical,
												MTErrorObj.Actions.Retry,
												String.Format("RemoveOrphanedTrendlines - corruption addat={0}", ex1.ToString()), null, ex1, "SDRAW");
										return;
									}
									if ((item.DrawType == DrawType.DT_ALERT || item.DrawType == DrawType.DT_ALERT_LINE || item.DrawType == DrawType.DT_ALERT_H_LINE)
										&& (item.Flags & DrawItemFlags.IsAlert) != 0)
									{
										string str = item.AlertID;
										// Exact-match lookup, so IDs must be sorted with the
										// default string comparer.
										int found = IDs.BinarySearch(str); // see if this ID is still there
										if (found >= 0)
										{
											removeinds.Add(k);
										}
									}
								}
								// Moves the sequential reader past the rest of this slot.
								item.FromStreamSkipTheRest(reader);
							}
							else reader.ReadBytes(DrawFileItem.Size);
						}
					}
					ind += ind_to_read;
				}
				if (removeinds.Count > 0)
				{
					// it has a TRENDLINE_END char somewhere down the line...
					foreach (var val in removeinds)
					{
						RemoveDrawItem(val, true);
					}
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error,
					MTErrorObj.Actions.Abort, source: "SDRAW", ex: ex);
			}
			finally
			{
				FileLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Removes alert drawings whose AlertID is not in the sorted IDs, and deletes each matched
		/// ID from IDs. On return IDs holds only IDs that have no drawing. If two drawings share an
		/// ID, the first one scanned takes it out of IDs and the later one is removed as orphaned.
		/// On any error IDs is cleared.
		/// </summary>
		public void RemoveOrphanedTrendlines(ref List<string> IDs)
		{
			FileLock.EnterWriteLock();
			int ind = 0;
			try
			{
				ind = 0;
				DrawItem item = new DrawItem();
				List<int> removeinds = new List<int>();
				while (ind < FilledIndex.Length)
				{
					int ind_to_read = Math.Min(INITIAL_CAPACITY, FilledIndex.Length - ind);
					int ind_to_read_len = (ind_to_read) * DrawFileItem.Size;
					using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (ind * DrawFileItem.Size), ind_to_read_len), Encoding.Unicode))
					{
						for (int k = ind; k < ind + ind_to_read; k++)
						{
							if (FilledIndex[k])
							{
								item.FromStreamHeader(reader); // mttype and extension
								if (item.ItemType == DrawItemType.FirstRecord)
								{
									try
									{
										item = GetDrawItem(k, true); // reads the rest of the bits - no reader lock is done
									}
									catch (Exception ex1)
									{
										if (MTLogging.Level(0))
											MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Critical,
												MTErrorObj.Actions.Retry,
												String.Format("RemoveOrphanedTrendlines - corruption addat={0}", ex1.ToString()), null, ex1, "SDRAW");
										IDs.Clear();
										return;
									}
									if ((item.DrawType == DrawType.DT_ALERT || item.DrawType == DrawType.DT_ALERT_LINE || item.DrawType == DrawType.DT_ALERT_H_LINE)
										&& (item.Flags & DrawItemFlags.IsAlert) != 0)
									{
										string str = item.AlertID;
										int found = IDs.BinarySearch(str); // see if this ID is still there
										if (found < 0)
										{
											removeinds.Add(k);
										}
										else
										{
											IDs.RemoveAt(found);
										}
									}
								}
								item.FromStreamSkipTheRest(reader);
							}
							else reader.ReadBytes(DrawFileItem.Size);
						}
					}
					ind += ind_to_read;
				}
				if (removeinds.Count > 0)
				{
					// it has a TRENDLINE_END char somewhere down the line...
					foreach (var val in removeinds)
					{
						RemoveDrawItem(val, true);
					}
				}
			}
			catch (Exception ex)
			{
				MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error,
					MTErrorObj.Actions.Abort, source: "SDRAW", ex: ex);
				IDs.Clear();
			}
			finally
			{
				FileLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Rebuilds the symbol page index by scanning every first record. With DeleteOld it also
		/// removes drawings whose symbol number maps to no symbol. For symbols containing "~I~", it
		/// removes drawings with an anchor older than CHART_MAX_ANNOTATION_CUTOFF days. Returns
		/// false only when a drawing cannot be read.
		/// </summary>
		public Boolean RebuildIndexes(Boolean DeleteOld = false)
		{
			FileLock.EnterWriteLock();
			int ind = 0;
			try
			{
				SymbolPageIndex = new SymbolPagesIndex();
				ind = 0;
				DrawItem item = new DrawItem();
				List<int> removeinds = new List<int>();
				List<string> removeids = new List<string>();
				// Cutoff in milliseconds since DateTime.MinValue (ticks divided by ticks per
				// millisecond), the unit the anchor times are compared in below.
				long cutoff = DateTime.Now.AddDays(-CHART_MAX_ANNOTATION_CUTOFF).Ticks / TimeSpan.TicksPerMillisecond;
				string curID = "";
				while (ind < FilledIndex.Length)
				{
					int ind_to_read = Math.Min(INITIAL_CAPACITY, FilledIndex.Length - ind);
					int ind_to_read_len = (ind_to_read) * DrawFileItem.Size;
					using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (ind * DrawFileItem.Size), ind_to_read_len), Encoding.Unicode))
					{
						for (int k = ind; k < ind + ind_to_read; k++)
						{
							if (FilledIndex[k])
							{
								item.FromStreamHeader(reader); // mttype and extension
								if (item.ItemType == DrawItemType.FirstRecord)
								{
									try
									{
										item = GetDrawItem(k, true); // reads the rest of the bits - no reader lock is done
									}
									catch (Exception ex1)
									{
										if (MTLogging.Level(0))
											MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Critical,
												MTErrorObj.Actions.Retry,
												String.Format("SDRAW.RebuildIndexes - corruption addat={0}", ex1.ToString()), null, ex1, "SDRAW");
										return false;
									}
									if (DeleteOld)
									{
										if ((item.DrawType == DrawType.DT_ALERT || item.DrawType == DrawType.DT_ALERT_LINE || item.DrawType == DrawType.DT_ALERT_H_LINE)
											&& (item.Flags & DrawItemFlags.IsAlert) != 0)
										{
											curID = item.AlertID;
										}
										else
											curID = null;

										int symind = item.ChartWindowSymbolIndex;
										string sym = SymbolIndex.GetSymbolFromIndex(symind);
																				
										// if the alert item cannot be at the top of the SymbolIndex - remove it
										if (sym == null)
										{
											removeinds.Add(k);
											if (curID != null) removeids.Add(curID);
										}
										else
										{
											if (sym.Contains("~I~"))
											{
												// Number of anchors checked for each draw type;
												// types not listed keep 0 and are never removed for
												// age.
												int numcoords = 0;
												switch (item.DrawType)
												{
													case DrawType.DT_ALERT:
													case DrawType.DT_TRENDLINE_BEGIN:
													case DrawType.DT_ALERT_BAND_RECTANGLE:
													case DrawType.DT_ALERT_CR_H_LINE:
													case DrawType.DT_ALERT_H_LINE:
													case DrawType.DT_ALERT_VERTICAL_LINE:
													case DrawType.DT_STUDY_BAND_RECTANGLE:
														numcoords = 2;
														break;
													case DrawType.DT_ALERT_POLYLINE:
														numcoords = 3; // cause it's a polyline
														break;
													case DrawType.DT_ALERT_RECTANGLE:
														numcoords = 3;
														break;
													case DrawType.DT_ALERT_LINE:
														numcoords = 3;
														break;
													case DrawType.DT_STUDY_TEXT:
														numcoords = 3;
														break;
													case DrawType.DT_KEYWORDS:
														numcoords = 2;
														break;
													case DrawType.DT_STUDY_POLYLINE:
														numcoords = 2;
														break;
												}
												for (int i = 0; i < numcoords; i++)
												{
													DrawItem.AnchorCoord coord = item.Coords[i];
													double xdt = 0;
													// Anchor time is XDT if positive, else the end plus
													// its offset, else the start plus its offset. If all
													// three are zero or below, xdt stays 0, which is
													// under the cutoff, so the drawing is removed.
													if (coord.XDT > 0) xdt = coord.XDT;
													else if (coord.XDTEnd > 0) xdt = coord.XDTEnd + coord.XDTEndOffset;
													else if (coord.XDTStart > 0) xdt = coord.XDTStart + coord.XDTStartOffset;
													if (xdt < cutoff)
													{
														removeinds.Add(k);
														if (curID != null) removeids.Add(curID);
														break;
													}
												}
											}
										}
									}
									// Every first record is indexed, including ones just marked
									// for removal; RemoveDrawItem takes those out of the page
									// index again.
									SymbolPageIndex.AddPage(item.ChartWindowSymbolIndex, k);
								}
								item.FromStreamSkipTheRest(reader);
							}
							else reader.ReadBytes(DrawFileItem.Size);
						}
					}
					ind += ind_to_read;
				}
				// now go through the pending polylines and remove them (since we have already figured out which reference the missing IDs
				AlertIDsToRemove.AddRange(removeids);
				// Alert IDs of the removed alert drawings were added to AlertIDsToRemove just
				// above; the removals run with NoLock because the write lock is held.
				if (removeinds.Count > 0)
				{
					// it has a TRENDLINE_END char somewhere down the line...
					foreach (var val in removeinds)
					{
						RemoveDrawItem(val, true);
					}
				}
			}
			finally
			{
				FileLock.ExitWriteLock();
			}
			return true;
		}

		/// <summary>
		/// Returns one slot number per first record; extension records are skipped.
		/// </summary>
		public List<int> GetAllItemIDs()
		{
			FileLock.EnterWriteLock();
			int ind = 0;
			List<int> itemlist = new List<int>();
			try
			{
				ind = 0;
				DrawItem item = new DrawItem();
				while (ind < FilledIndex.Length)
				{
					int ind_to_read = Math.Min(INITIAL_CAPACITY, FilledIndex.Length - ind);
					int ind_to_read_len = (ind_to_read) * DrawFileItem.Size;
					using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (ind * DrawFileItem.Size), ind_to_read_len), Encoding.Unicode))
					{
						for (int k = ind; k < ind + ind_to_read; k++)
						{
							if (FilledIndex[k])
							{
								item.FromStreamHeader(reader); // mttype and extension
								if (item.ItemType == DrawItemType.FirstRecord) // only pick the first ones
								{
									try
									{
										itemlist.Add(k);
									}
									catch (Exception ex1)
									{
										if (MTLogging.Level(0))
											MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Critical,
												MTErrorObj.Actions.Retry,
												String.Format("SDRAW.GetAllItems - corruption addat={0}", ex1.ToString()), null, ex1, "SDRAW");
										return itemlist;
									}
								}
								item.FromStreamSkipTheRest(reader);
							}
							else reader.ReadBytes(DrawFileItem.Size);
						}
					}
					ind += ind_to_read;
				}
			}
			finally
			{
				FileLock.ExitWriteLock();
			}
			return itemlist;
		}

		/// <summary>
		/// Scans every drawing but returns copies only of alert drawings: DT_ALERT, DT_ALERT_LINE
		/// or DT_ALERT_H_LINE with the IsAlert flag.
		/// </summary>
		public List<DrawItem> GetAllItems()
		{
			FileLock.EnterWriteLock();
			int ind = 0;
			List<DrawItem> itemlist = new List<DrawItem>();
			try
			{
				ind = 0;
				DrawItem item = new DrawItem();
				while (ind < FilledIndex.Length)
				{
					int ind_to_read = Math.Min(INITIAL_CAPACITY, FilledIndex.Length - ind);
					int ind_to_read_len = (ind_to_read) * DrawFileItem.Size;
					using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (ind * DrawFileItem.Size), ind_to_read_len), Encoding.Unicode))
					{
						for (int k = ind; k < ind + ind_to_read; k++)
						{
							if (FilledIndex[k])
							{
								item.FromStreamHeader(reader); // mttype and extension
								if (item.ItemType == DrawItemType.FirstRecord) // only pick the first ones
								{
									try
									{
										item = GetDrawItem(k, true); // reads the rest of the bits - no reader lock is done
									}
									catch (Exception ex1)
									{
										if (MTLogging.Level(0))
											MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Critical,
												MTErrorObj.Actions.Retry,
												String.Format("SDRAW.GetAllItems - corruption addat={0}", ex1.ToString()), null, ex1, "SDRAW");
										return itemlist; // no point going further
									}
									if ((item.DrawType == DrawType.DT_ALERT || item.DrawType == DrawType.DT_ALERT_LINE || item.DrawType == DrawType.DT_ALERT_H_LINE)
										&& (item.Flags & DrawItemFlags.IsAlert) != 0)
									{
										itemlist.Add(item.Copy());
									}
								}
								item.FromStreamSkipTheRest(reader);
							}
							else reader.ReadBytes(DrawFileItem.Size);
						}
					}
					ind += ind_to_read;
				}
			}
			finally
			{
				FileLock.ExitWriteLock();
			}
			return itemlist;
		}
		#endregion

		#region MMF File IO
		/// <summary>
		/// Time and size of the last growth; GetIncreasedCapacity uses them to grow faster when
		/// growth repeats.
		/// </summary>
		DateTime LastCapIncreaseDT = DateTime.MinValue;
		int LastCapIncreasePages = 0;
		/// <summary>
		/// Example: capacity 10000 and a last growth of 300 slots five minutes ago gives max(200,
		/// 600) = 600, then max(600, 500) = 600, under the 5000 cap. The first growth sees
		/// MinValue, so only 200 or 5% of capacity applies.
		/// </summary>
		private int GetIncreasedCapacity()
		{
			int retval = 200;

			if ((DateTime.UtcNow - LastCapIncreaseDT).TotalMinutes < 10)
			{
				// it's been almost zero since the last increase, go exponential
				retval = Math.Max(retval, 2 * LastCapIncreasePages);
			}
			else if ((DateTime.UtcNow - LastCapIncreaseDT).TotalMinutes < 20)
			{
				// it's been almost zero since the last increase, go exponential
				retval = Math.Max(retval, (int)(1.5 * LastCapIncreasePages));
			}
			retval = Math.Max(retval, (int)(0.05 * Capacity));
			retval = Math.Min(retval, 5000); // not more than 5,000 at a time - it is too much!!
			return retval;
		}
		/// <summary>
		/// Takes no lock itself; AddDrawItem calls it while holding the write lock. The index
		/// region lies after the slot area, so new slots cover the old index bytes.
		/// SaveHeader(true) after the resize writes the indexes at their new offset, and the
		/// earlier save leaves a complete file on disk before the map is dropped.
		/// </summary>
		public void GrowTheFile()
		{
			WaitForPendingSaves();
			SaveHeader(true);

			DateTime startTime = DateTime.UtcNow;
			int oldCapacity = Capacity;
			int incCapacity = GetIncreasedCapacity();
			Capacity += incCapacity;

			long newfilesize = FileSizeForCapacity(Capacity);

			if (MTLogging.Level(10))
			{
				Trace.WriteLine(String.Format("SDRAW: GROW File at: {0}, increased capacity from {1} to {2}. File Size={3}",
					MMFQualifiedFileName, oldCapacity, Capacity, newfilesize), "~INF~");
			}

			// The old map is disposed before the file is reopened with the larger size under the
			// same map name; CreateFromFile with a capacity above the file length extends the
			// file.
			MMF.Dispose();
			MMF = null;
			MMF = MemoryMappedFile.CreateFromFile(MMFQualifiedFileName, FileMode.Open, MMF_NAME, newfilesize);
			FilledIndex.Resize(Capacity);
			SaveHeader(true);

			DateTime finishTime = DateTime.UtcNow;
			LastCapIncreaseDT = DateTime.UtcNow;
			LastCapIncreasePages = incCapacity;

			if (MTLogging.Level(10)) Trace.WriteLine(String.Format("SDraw - CAPACITY INCREASED from {0:N0} to {1:N0} items, {2:N0} bytes. Took: {3:N6} seconds",
				oldCapacity, Capacity, newfilesize, (finishTime - startTime).TotalSeconds), "~INF~");
		}

		#region Reading and Writing
		/// <summary>
		/// Reads a full drawing: the first record, with the text of every extension record appended
		/// in chain order. The chain ends at any link of 0 or below. nolock skips the read lock for
		/// callers that already hold the write lock.
		/// </summary>
		public DrawItem GetDrawItem(int ind, Boolean nolock=false)
		{
			// A queued write that has not reached the file yet is returned in place of the file
			// contents, so readers see the latest version. A copy is returned, so the caller
			// cannot change the queued one.
			lock (PendingChanges)
			{
				var matchedItem = PendingChanges.FirstOrDefault(X => X.FilePage == ind);
				if (matchedItem != null)
				{
					return matchedItem.Copy();
				}
			}

			DrawItem retval = new DrawItem();
			if (!nolock) FileLock.EnterReadLock();
			try
			{
				if (!FilledIndex[ind])
				{
					ArgumentOutOfRangeException argex = new ArgumentOutOfRangeException("Empty draw item read", String.Format("Item slot {0} is marked as empty!", ind));
					argex.Source = "SDraw.GetDrawItem";
					throw argex;
				}
				GetDrawFileItem(ind, retval);
				int extr = retval.ExtensionItem;
				while (extr > 0)
				{
					// Each link is checked to be within the bitmap and marked used before its slot
					// is read.
					if (!(extr < FilledIndex.Length))
					{
						ArgumentOutOfRangeException argex = new ArgumentOutOfRangeException("Invalid extension index - out of range", String.Format("Item extension slot {0} is invalid >{1}", extr, FilledIndex.Length));
						argex.Source = "SDraw.GetDrawItem";
						throw argex;
					}
					if (!FilledIndex[extr])
					{
						ArgumentOutOfRangeException argex = new ArgumentOutOfRangeException("Empty draw item extension read", String.Format("Item extension slot {0} is marked as empty!", extr));
						argex.Source = "SDraw.GetDrawItem";
						throw argex;
					}
					DrawItemExtra drawExtra = new DrawItemExtra();
					GetDrawFileItem(extr, drawExtra);
					retval.Text = retval.Text + drawExtra.Str;
					if (extr == drawExtra.ExtensionItem)
					{
						ArgumentOutOfRangeException argex = new ArgumentOutOfRangeException("Extra.ExtensionItem",
							String.Format("Infinite Loop Detected. Extra.ExtensionItem is pointing to itself ({0})", extr));
						argex.Source = "SDraw.GetDrawItem";
						throw argex;
					}
					extr = drawExtra.ExtensionItem;
				}
			}
			finally
			{
				if (!nolock) FileLock.ExitReadLock();
			}
			return retval;
		}

		/// <summary>
		/// Queues an update of the fixed record at slot ind instead of writing it. A second update
		/// to the same slot before the flush overwrites the queued copy in place. The tick stamp
		/// lets StorePendingDrawItems see whether an entry changed while it was writing.
		/// </summary>
		public void WriteDrawItem(int ind, DrawItem Item)
		{
			lock (PendingChanges)
			{
				var matchedItem = PendingChanges.FirstOrDefault(X => X.FilePage == ind);
				if (matchedItem == null)
				{
					matchedItem = Item.Copy();
					matchedItem.FilePage = ind;
					PendingChanges.Add(matchedItem);
				}
				else
				{
					Item.CopyTo(matchedItem);
				}
				matchedItem.LastUpdatedTicks = DateTime.UtcNow.Ticks;
				// A writer task starts only if none is running; this check is made under the same
				// lock the task uses to clear PendingSaveTask.
				if (PendingSaveTask == null)
					PendingSaveTask = Task.Factory.StartNew(StorePendingDrawItems).LogExceptions();
			}
		}

		/// <summary>
		/// Runs on the background task until the queue is empty. It snapshots copies of the queue,
		/// writes them under the write lock, then drops only entries whose FilePage and tick stamp
		/// still match the snapshot. An entry updated during the write has a newer stamp, stays
		/// queued and is written on the next pass.
		/// </summary>
		private void StorePendingDrawItems()
		{
			bool anyLeft = true;
			try
			{
				while (anyLeft)
				{
					if (PendingChanges.Count == 0) return;

					List<DrawItem> pending = new List<DrawItem>();
					lock (PendingChanges)
					{
						foreach (var item in PendingChanges)
						{
							pending.Add(item.Copy());
						}
					}

					// Only the fixed record is written; a changed text is not queued but removed and
					// added again by AddDrawItem.
					FileLock.EnterWriteLock();
					try
					{
						foreach (var item in pending)
						{
							WriteDrawFileItem(item.FilePage, item);
						}
					}
					finally
					{
						FileLock.ExitWriteLock();
					}

					lock (PendingChanges)
					{
						foreach (var item in pending)
						{
							PendingChanges.RemoveAll(X => X.FilePage == item.FilePage && X.LastUpdatedTicks == item.LastUpdatedTicks);
						}

						if (PendingChanges.Count == 0)
						{
							anyLeft = false;
							PendingSaveTask = null;
						}
					}
				}
			}
			finally
			{
				// Reached on the early return or on an exception; clearing the task reference lets
				// the next WriteDrawItem start a new writer.
				if (anyLeft)
				{
					lock (PendingChanges)
					{
						PendingSaveTask = null;
					}
				}
			}
		}

		public Boolean ItemHasBeenRemoved(int ind, Boolean NoLock = false)
		{
			// Slot 0 is the symbol index root and is never reported as removed.
			if (ind == 0) return false;
			if (!NoLock) FileLock.EnterReadLock();
			try
			{
				return !FilledIndex[ind];
			}
			finally
			{
				if (!NoLock) FileLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Frees a drawing and every extension record in its chain, persisting each cleared bitmap
		/// word. Queued writes for the slot are dropped first so the writer task does not write the
		/// record back. Slot 0 is refused. Errors, including removing an already empty slot, are
		/// logged, not thrown.
		/// </summary>
		public void RemoveDrawItem(int ind, Boolean NoLock = false)
		{
			if (ind == 0)
				return;

			lock (PendingChanges)
			{
				PendingChanges.RemoveAll(X => X.FilePage == ind);
			}

			if (!NoLock) FileLock.EnterWriteLock();
			DrawItem item = new DrawItem();
			try
			{
				if (!FilledIndex[ind])
				{
					ArgumentOutOfRangeException argex = new ArgumentOutOfRangeException("Item is already removed", String.Format("Item slot {0} is marked as empty!", ind));
					argex.Source = "SDraw.RemoveDrawItem";
					throw argex;
				}
				GetDrawFileItemHeader(ind, item);
				// Only first records are registered in the page index, so only then is the full
				// item read to find its symbol number.
				if (item.ItemType == DrawItemType.FirstRecord)
				{
					item = GetDrawItem(ind, true);
					SymbolPageIndex.RemovePage(item.ChartWindowSymbolIndex, ind); // it's faster to rebuild than modify in place
				}
				FilledIndex[ind] = false;
				TotalItems--;
				SaveHeader(false, ind);
				// The chain is followed with header-only reads until -1; for a first record the
				// first link comes from the full read above.
				int extr = item.ExtensionItem;
				while (extr != -1)
				{
					if (!FilledIndex[extr])
					{
						ArgumentOutOfRangeException argex = new ArgumentOutOfRangeException("Extension is already removed", String.Format("Item extension slot {0} is marked as empty!", extr));
						argex.Source = "SDraw.RemoveDrawItem";
						throw argex;
					}
					GetDrawFileItemHeader(extr, item);
					FilledIndex[extr] = false;
					TotalItems--;
					SaveHeader(false, extr);
					extr = item.ExtensionItem;
				}
			}
			catch (Exception ex)
			{
				if (MTLogging.Level(0))
					MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error,
						MTErrorObj.Actions.Retry,
						String.Format("SDRAW.RemoveDrawItem - ERROR. {0}", ex.ToString()), null, ex, "SDRAW");
			}
			finally
			{
				if (!NoLock) FileLock.ExitWriteLock();
			}
		}
		#endregion

		/// <summary>
		/// Builds diagnostic lines: a "number: symbol" line for each symbol, then its page list. A
		/// list of length 1 holds only the starter entry and is shown as having no pages. Any
		/// exception ends the loop and returns the lines so far.
		/// </summary>
		public List<string> GetAlertSymbols()
		{
			List<string> retlist = new List<string>();
			try
			{
				for (int i = 0; i < SymbolIndex.Count; i++)
				{
					string val = SymbolIndex.symIDList[i].Symbol;
					int cidx = SymbolIndex.symIDList[i].index;
					retlist.Add(String.Format("{0}: {1}", cidx, val));
					int[] ind = SymbolPageIndex.GetPageList(cidx);
					if ((ind == null) || (ind.Length == 1))
						retlist.Add(" - no pages");
					else
						retlist.Add(" - " + string.Join(",", ind));
				}
			}
			catch (Exception)
			{

			}
			return retlist;
		}

		/// <summary>
		/// Removes each drawing listed for the symbol, skipping the first list entry; numbers 0 and
		/// below are ignored.
		/// </summary>
		public void DeleteAllDrawItemsForSymbol(string Symbol, Boolean NoLock = false)
		{
			int idx = SymbolIndex.GetIndexFromSymbol(Symbol);
			if (idx <= 0) return; // bad symbol or the root index
			int[] symind = SymbolPageIndex.GetPageList(idx);
			if ((symind == null) || (symind.Length == 1)) return; // no items for the symbol
			bool start = true;
			foreach (var ind in symind)
			{
				if (start) start = false; // the first item for a symbol is always 0 - it's a list starter
				else
					RemoveDrawItem(ind, NoLock);
			}
		}
		/// <summary>
		/// Returns null when the symbol is unknown, is the root or has no drawings. If any read
		/// fails, the error is logged, all of the symbol's drawings are deleted and the items read
		/// so far are returned.
		/// </summary>
		public List<DrawItem> GetDrawItemsForSymbol(string Symbol)
		{
			int idx = SymbolIndex.GetIndexFromSymbol(Symbol);
			if (idx <= 0) return null; // bad symbol or the root index
			int[] symind = SymbolPageIndex.GetPageList(idx);
			if ((symind == null) || (symind.Length == 1)) return null; // no items for the symbol
			List<DrawItem> retval = new List<DrawItem>();
			bool start = true;

			try
			{
				foreach (var ind in symind)
				{
					if (start) start = false; // the first item for a symbol is always 0 - it's a list starter
					else
						retval.Add(GetDrawItem(ind));
				}
			}
			catch (Exception ex)
			{
				if (MTLogging.Level(0))
					MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error,
						MTErrorObj.Actions.Retry,
						String.Format("SDRAW.GetDrawItemsForSymbol - ERROR, reinitializing for symbol. {0}", ex.ToString()), null, ex, "SDRAW");
				DeleteAllDrawItemsForSymbol(Symbol);
			}
			return retval;
		}
		/// <summary>
		/// List length minus the starter entry; a page list of length 4 means 3 drawings.
		/// </summary>
		public int GetDrawItemsForSymbolCount(string Symbol)
		{
			int idx = SymbolIndex.GetIndexFromSymbol(Symbol);
			if (idx <= 0) return 0; // bad symbol or the root index
			int[] symind = SymbolPageIndex.GetPageList(idx);
			if ((symind == null) || (symind.Length == 1)) return 0;
			return symind.Length - 1; // the first item in the list is always n/a
		}

		#region Drawing
		/// <summary>
		/// This adds a drawing under Sym and returns its first slot. A positive ExistingPage is
		/// updated in place through the write queue, except for trendline begins and drawings whose
		/// text changed, which are removed and added again (the queue writes only the fixed record).
		/// PreservePage reuses ExistingPage as the slot.
		/// </summary>
		public int AddDrawItem(string Sym, DrawItem Item, int ExistingPage, Boolean NoLock = false, Boolean PreservePage = false)
		{
			if (Item == null)
				return -1;

			// The text comparison treats null as empty, so null and "" count as unchanged. The
			// stored text is read only when the slot is still in use.
			if (ExistingPage > 0 && (Item.DrawType == DrawType.DT_TRENDLINE_BEGIN || (!PreservePage && !ItemHasBeenRemoved(ExistingPage, NoLock)
				&& (Item.Text ?? "") != (GetDrawItem(ExistingPage, NoLock).Text ?? ""))))
			{
				RemoveDrawItem(ExistingPage, NoLock);
				ExistingPage = 0;
			}
			else if (ExistingPage > 0 && !PreservePage)
			{
				WriteDrawItem(ExistingPage, Item);
				return ExistingPage;
			}

			if (PreservePage) FilledIndex[ExistingPage] = true; // only during initial rebuild when it is each reserved already

			List<DrawItemExtra> extraItems = new List<DrawItemExtra>();
			string str = Item.Text;
			if (string.IsNullOrWhiteSpace(str))
			{
				str = "";
			}
			// Splits the text into StringExtraSize-character chunks, one extension record each;
			// 2.5 × StringExtraSize characters need 3 records. Each chunk object is first given
			// all remaining text, and the loop then drops one chunk's worth. Blank text needs no
			// extension record.
			while (str.Length > 0)
			{
				DrawItemExtra extra = new DrawItemExtra();
				extra.Str = str;
				str = str.Remove(0, Math.Min(DrawFileItem.StringExtraSize, str.Length));
				extraItems.Add(extra);
			}
			if (!NoLock) FileLock.EnterWriteLock();
			try
			{
				// Grows once fewer than 10 slots of headroom remain, for example at capacity 1000
				// once TotalItems passes 990. The second check grows when the bitmap reports no
				// free slot.
				if (TotalItems > (Capacity - 10))
					GrowTheFile();
				int filled_index_pos = FilledIndex.FindFirstZero();
				if (filled_index_pos < 0 || !(filled_index_pos < FilledIndex.Length))
					GrowTheFile();
				string symstr = "";
				int symindexpos = -1;
				Boolean NewSym = false;
				// A negative result is treated as the complement of the insertion position, so
				// ~addpos turns -4 into 3.
				int addpos = SymbolIndex.FindSymbolPosition((Sym));
				if (addpos<0)
				{
					// add the new symbol at the end of the current list
					addpos = ~addpos;
					// AddToSymList returns the position in StringToStore where the text starts to
					// differ; only that tail is written to the record chain.
					symindexpos = SymbolIndex.AddToSymList(addpos, Sym);
					symstr = SymbolIndex.StringToStore.Substring(symindexpos);
					if (MTLogging.Level(10)) Trace.WriteLine(String.Format("SYMBOLINDEX: After Add {0}", SymbolIndex.StringToStore));
					NewSym = true;
				}
				else
				{
					symindexpos = -1; // the new symbol is already there, do not write it to the file, just set the index
					if (MTLogging.Level(10)) Trace.WriteLine(String.Format("SYMBOLINDEX: After Add AddPos=-1"));
				}

				if (symindexpos > -1)
				{
					// we need to store symindx
					int recind = symindexpos / DrawFileItem.StringExtraSize;
					// The tail starts in record symindexpos / StringExtraSize at offset addat.
					// With records of, say, 100 characters, a change at character 250 starts in
					// record 2 at offset 50, so up to 50 characters go there. The first record is
					// read and appended to; later ones are written fresh.
					Boolean AfterFirst = false;
					while (symstr.Length > 0)
					{
						DrawSymbolIndexItem long_symbol_container = new DrawSymbolIndexItem();
						long_symbol_container.ExtensionItem = -1;
						if ((recind < SymbolIndexRecords.Count) && !AfterFirst) GetDrawFileItem(SymbolIndexRecords[recind], long_symbol_container);
						int addat = symindexpos - (recind * DrawFileItem.StringExtraSize); // position within the current text
						int chars_to_add = Math.Min(symstr.Length, DrawFileItem.StringExtraSize - addat); // max chars we can add (not more that remains in symstr)
						try
						{
							long_symbol_container.Str += symstr.Substring(0, chars_to_add);
							symstr = symstr.Remove(0, chars_to_add);
							symindexpos += chars_to_add;
							int filled_file_pos = -1;
							// A new record is claimed only when the final chunk falls one past the
							// last record. It is marked used, linked from the previous record and
							// appended to SymbolIndexRecords before the write below.
							if (symstr.Length > 0)
							{
								AfterFirst = true;
							}
							else if (recind == SymbolIndexRecords.Count)
							{
								AfterFirst = true;
								filled_file_pos = FilledIndex.FindFirstZero();
								FilledIndex[filled_file_pos] = true;
								TotalItems++;
								SaveHeader(false, filled_file_pos);
								DrawSymbolIndexItem temp_for_copy = new DrawSymbolIndexItem();
								GetDrawFileItem(SymbolIndexRecords[recind - 1], temp_for_copy);
								temp_for_copy.ExtensionItem = filled_file_pos;
								WriteDrawFileItem(SymbolIndexRecords[recind - 1], temp_for_copy);
								long_symbol_container.ExtensionItem = -1;
								SymbolIndexRecords.Add(filled_file_pos);
							}
							if (filled_file_pos != -1) LastSymbolIndexRecord = filled_file_pos; // because the previous one will need updating
							WriteDrawFileItem(SymbolIndexRecords[recind], long_symbol_container);
						}
						catch (Exception ex)
						{
							if (MTLogging.Level(0))
								MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error,
									MTErrorObj.Actions.Retry,
									String.Format("SDRAW.AddDrawItem - ERROR. addat={1}, addlen{2}. {0}", ex.ToString(), addat, chars_to_add), null, ex, "SDRAW");
						}
						recind++;
					}
				}

				int symindx = SymbolIndex.GetIndexForSymbolIndexPos(addpos);
				if (NewSym)
				{
					// if we have just added a Symbol, make sure this Sym is NOT OK - there should be no items that start with it
					// if it does - somehow the index went AWOL - and so we remove all the past sym items and reinintialize it
					int orphans = GetDrawItemsForSymbolCount(Sym);
					// A brand-new symbol number should have no drawings. If the page index already
					// lists some, they are deleted and the call repeats with NoLock, because this
					// thread holds the write lock. The symbol now exists, so the repeat does not
					// reach this branch.
					if (orphans != 0)
					{
						DeleteAllDrawItemsForSymbol(Sym, true);
						MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error,
							MTErrorObj.Actions.Retry,
							String.Format("SDRAW.AddDrawItem - indexing error - orphaned list of {0} items for newly created sym {1}!", orphans, Sym), null, null, "SDRAW");
						return AddDrawItem(Sym, Item, ExistingPage, true);
					}
				}

				int filled_ind = -1;
				try
				{
					// PreservePage keeps ExistingPage as the slot; otherwise the first free slot
					// is taken. The bitmap word is persisted before any record is written.
					if (PreservePage)
					{
						filled_ind = ExistingPage;
						FilledIndex[filled_ind] = true;
						TotalItems++;
					}
					else
					{
						filled_ind = FilledIndex.FindFirstZero();
						FilledIndex[filled_ind] = true;
						TotalItems++;
					}
					SaveHeader(false, filled_ind);
					Item.FilePage = filled_ind;
					Item.ChartWindowSymbolIndex = symindx;
					SymbolPageIndex.AddPage(Item.ChartWindowSymbolIndex, filled_ind);
				}
				catch (Exception ex)
				{
					MTError.AddError(MTErrorObj.ErrorTypes.Runtime, MTErrorObj.Severities.Error, MTErrorObj.Actions.Retry, ex: ex, source: "FilledIndex error");
					ExceptionDispatchInfo.Capture(ex).Throw();
				}
				// The first extension slot is claimed before the main record is written, because
				// the main record carries the link to it.
				int ext_ind = -1;
				if (extraItems != null && extraItems.Count > 0)
				{
					ext_ind = FilledIndex.FindFirstZero();
					FilledIndex[ext_ind] = true;
					TotalItems++;
					SaveHeader(false, ext_ind);
				}
				Item.ExtensionItem = ext_ind;
				WriteDrawFileItem(filled_ind, Item);
				int next_ext_ind = -1;
				if (extraItems != null && extraItems.Count > 0)
				{
					// Each extension claims the next slot before it is written so it can carry the
					// link, and the last one gets -1. With three chunks in slots e1, e2 and e3,
					// the links are e1→e2, e2→e3 and e3→-1.
					for (int i = 0; i < extraItems.Count; i++)
					{
						if (i < extraItems.Count - 1)
						{
							next_ext_ind = FilledIndex.FindFirstZero();
							FilledIndex[next_ext_ind] = true;
							TotalItems++;
							SaveHeader(false, next_ext_ind);
						}
						else
							next_ext_ind = -1;
						extraItems[i].ExtensionItem = next_ext_ind;
						WriteDrawFileItem(ext_ind, extraItems[i]);
						ext_ind = next_ext_ind;
					}
				}
				return filled_ind;
			}
			finally
			{
				if (!NoLock) FileLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Header timestamps in ticks. LastWrite changes on every SaveHeader (UTC), and IndexWrite
		/// only when the page index is saved too. LastOldLinesRemoved records when the last age
		/// cleanup ran, in local time.
		/// </summary>
		long LastWrite = 0;
		long IndexWrite = 0;
		long LastOldLinesRemoved = 0;
		
		/// <summary>
		/// Background writer and its queue of fixed-record updates; the list is also the lock
		/// object for both, and GetDrawItem checks it before the file.
		/// </summary>
		private Task PendingSaveTask = null;
		private List<DrawItem> PendingChanges = new List<DrawItem>();

		/// <summary>
		/// Waits at most three seconds; a writer still running after that continues alongside the
		/// caller.
		/// </summary>
		private void WaitForPendingSaves()
		{
			Task t = null;
			lock (PendingChanges)
			{
				t = PendingSaveTask;
			}
			if (t != null) t.Wait(3000);
		}
		#endregion
		#endregion

		#region Indexes
		private int FileVersion = 0;
		/// <summary>
		/// Number of slots in the file. TotalItems counts used slots, including symbol index and
		/// extension records.
		/// </summary>
		private int Capacity = 0;
		private int TotalItems = 0;
		/// <summary>
		/// One bit per slot, set when in use; SaveHeader writes it into the index region.
		/// </summary>
		private MTBitArray FilledIndex;
		/// <summary>
		/// Symbol list whose StringToStore text is kept in the record chain from slot 0; drawing
		/// records refer to symbols by the number it assigns.
		/// </summary>
		public SymbolIDIndex SymbolIndex;

		#region Symbol Page Index
		/// <summary>
		/// Holds the index of Symbol Files, where NOT FIRST can be placed on a chart
		/// Holds the next expected page when the Symbol index gets full for all of the entries EXCEPT THE LAST
		/// </summary>
		SymbolPagesIndex SymbolPageIndex;
		#endregion
		#endregion

		#region SymbolIDIndex AND STRINGS
		/// <summary>
		/// Slot of the last symbol index record, set while walking the chain on load and when
		/// AddDrawItem appends a record.
		/// </summary>
		private int LastSymbolIndexRecord; // updated when we are appending stuff to the symbolindex
		#endregion

		#region Thread_Safety

		//Thread Safety - Multi Reader, Sigle Writer
		ReaderWriterLockSlim FileLock = new ReaderWriterLockSlim();
		#endregion

		// we might have up to 3000 symbols in a list - so each of the index would count for one item/page
		// but their stringt would be huge on the file system, so we break them up into string chunks that are as long a full Drawf File Item (chars in it)
		private List<int> SymbolIndexRecords; // list of all the file records that store a symbol index

		/// <summary>
		/// Age limit in days for RebuildIndexes; the cutoff is this many days before now, in
		/// milliseconds.
		/// </summary>
		public const int CHART_MAX_ANNOTATION_CUTOFF = 155;
		/// <summary>
		/// Shared by all instances; RebuildIndexes appends the alert IDs of the drawings it
		/// deletes.
		/// </summary>
		public static List<string> AlertIDsToRemove = new List<string>();
	}
}
