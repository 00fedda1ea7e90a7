/*
 * Keeps news items in one memory-mapped file: a 100-byte header, then a block of fixed-size record
 * slots, then the saved indexes (filled-slot bits, date and hash indexes, symbol page lists). Text
 * that does not fit in a record goes into chains of extension slots linked by ExtensionItem. The
 * symbol index string is stored the same way, in a chain of slots that starts at slot 0. OpenMMF
 * maps the file and loads or rebuilds the in-memory indexes, and the add, remove and read methods
 * then work against those indexes and the mapped slots. One ReaderWriterLockSlim guards this state
 * and the subscription table, and change events go out after it is released.
 */
using PRIRONOR.Shared;
using PRIRONOR.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PRIRONOR.StoredData
{
    #region Old SNEWS File Storage
    public partial class SNewsOLD : IDisposable
    {
        /// <summary>
        /// Separates symbols in the strings given to Subscribe and Unsubscribe, so "A|B" covers
        /// both A and B.
        /// </summary>
        public const char SYMBOL_SEPARATOR = '|';

        /// <summary>
        /// The mapping of the whole data file. Null means closed; IsOpen reports this, and the
        /// MMFFileName and DataFolder setters check it before allowing a change.
        /// </summary>
        private MemoryMappedFile MMF;

        /// <summary>
        /// Each constructor call sets this, so the newest instance is the one Current returns. The
        /// finalizer resets it to null.
        /// </summary>
        static SNewsOLD _current = null;
        private string _mmfFileName;
        private string _dataFolder;
        /// <summary>
        /// Slot count passed to CreateMMF when AddNewsItem replaces a file that threw
        /// UnauthorizedAccessException.
        /// </summary>
        const int INITIAL_CAPACITY = 11000;
        /// <summary>
        /// Every SaveHeader call writes this value into the header, whatever version was read.
        /// </summary>
        public const int CurrentFileVersion = 6;
        /// <summary>
        /// Together with the check for versions below 2, any file version below this value makes
        /// CheckVersion throw, and OpenMMF then closes the mapping again.
        /// </summary>
        public const int EraseBelowFileVersion = 6;
        /// <summary>
        /// Static, so it holds the version read by whichever instance loaded a header last.
        /// </summary>
        public static int FileVersion;
        #region file storage model
        /*
         * THE FILE STRUCTURE:
            HEADER (start at 0, 100 bytes)
                4 bytes = file version
                4 bytes = total capacity for record storage
                4 bytes = number of items currently loaded
                8 bytes = last write ticks
                8 bytes = last index write ticks
                1 byte  = need to reindex flag

            NEWSITEM records (starting after header at 100), each NewsFileItem.Size bytes

            INDEXES (after capacity for each NEWSITEM)
                filled bit array
                date index
                hash index
                symbol pages index
        */

        private int Capacity = 0;
        /// <summary>
        /// Counts every filled slot: news roots, extension records and symbol index records alike.
        /// It should equal FilledIndex.CountFilled(), and LoadHeader rebuilds the indexes when the
        /// two differ.
        /// </summary>
        private int TotalItems = 0;
        /// <summary>
        /// Both values are UTC ticks. When LastWrite is later than IndexWrite, the saved date, hash
        /// and page indexes are older than the data, and LoadHeader does not read them back.
        /// </summary>
        private long LastWrite = 0;      // the timestamp live write op that happened on main write or index write
        private long IndexWrite = 0;     // when it was last updatd
        /// <summary>
        /// Set whenever a read meets an empty slot in a chain or VerifyData finds a bad reference.
        /// LoadHeader rebuilds on it and clears it, and SaveHeader stores it in the header for the
        /// next open.
        /// </summary>
        private bool NeedToReindex = false;

        /// <summary>
        /// Each entry pairs an item's Ticks with its slot. Entries are inserted at Find's position
        /// or sorted after a rebuild, so Find can return an insertion point.
        /// </summary>
        NewsIndex<long> DateTimeIndex;      // stores DateTime (long) and a file position

        // A HASH for the use of figuring out dupliates
        NewsIndex<long> HashIndex;      // stores a HASH and a file position
        /// <summary>
        /// One bit per slot, Capacity bits long. FindFirstZero hands a slot out again as soon as
        /// its bit is cleared.
        /// </summary>
        MTBitArray FilledIndex;      // indicator of whether or not a record is filled with info.  space is always maintained but data is not moved around when records are removed


        /// <summary>
        /// Records when the file last grew and by how many slots. GetIncreasedCapacity uses these
        /// to grow faster when growth repeats within 10 or 20 minutes.
        /// </summary>
        DateTime LastCapIncreaseDT = DateTime.MinValue;
        int LastCapIncreasePages = 0;

        #endregion

        #region NEW Summary index information
        /// <summary>
        /// Built in LoadHeader from the joined Str values of the symbol index record chain. Its
        /// StringToStore is what WriteBackSymbolIndex writes back into those records.
        /// </summary>
        SymbolIDIndex SymbolIndex;              // Holds the ID and maintains the list of records in the symbol index list
        /// <summary>
        /// Maps a symbol ID to a list of slots. Entry 0 is the symbol's index page and the news
        /// slots follow, so a list of length 1 means the symbol has no news.
        /// </summary>
        SymbolPagesIndex SymbolPageIndex;       // Holds the list of pages by News Record for this Symbol
        int LastSymbolIndexRecord; // the num of the last INDEXES record in the set. (The one where extension == -1)
        /// <summary>
        /// Slot numbers of the symbol index records in chain order, starting with slot 0. Record i
        /// holds StringToStore from character i * NewsFileItem.SymbolIndexExtraSize onward.
        /// </summary>
        List<int> SymbolIndexRecords;
        #endregion

        // How long we keep news (in days)
        double _numDaysToKeep = 60;

        /// <summary>
        /// Initializes a new instance and makes it the current one.
        /// </summary>
        public SNewsOLD()
        {
            _current = this;
        }
        /// <summary>
        /// Returns null once the current instance has been finalized.
        /// </summary>
        public static SNewsOLD Current => _current;
        public string MMFFileName
        {
            get => _mmfFileName;
            set
            {
                // A rename while mapped would make MMFQualifiedFileName name a different file than
                // the open mapping, so the setter throws instead.
                if (MMF != null)
                {
                    ApplicationException apx = new ApplicationException("Cannot change the DataFolder or FileName while the MMF File is open"); apx.Source = "SNews.MMFFileName"; throw apx;
                }
                _mmfFileName = value;
            }
        }
        public string DataFolder
        {
            get => _dataFolder;
            set
            {
                if (MMF != null)
                {
                    ApplicationException apx = new ApplicationException("Cannot change the DataFolder or FileName while the MMF File is open"); apx.Source = "SNews.DataFolder"; throw apx;
                }
                _dataFolder = value;
            }
        }
        /// <summary>
        /// Returns null when MMFFileName is blank. Otherwise it returns the file name alone, or the
        /// name combined with DataFolder through Path.Combine when a folder is set.
        /// </summary>
        public string MMFQualifiedFileName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(MMFFileName)) return null;
                string DATFile = null;
                if (string.IsNullOrWhiteSpace(DataFolder))
                {
                    DATFile = MMFFileName;
                }
                else
                {
                    DATFile = Path.Combine(DataFolder, MMFFileName);
                }
                return DATFile;
            }
        }

        /// <summary>
        /// Guards the mapping, the in-memory indexes, the counters and the subscription table.
        /// Created with default settings, a ReaderWriterLockSlim does not allow re-entry, so
        /// several methods take a nolock flag for calls made while the lock is already held.
        /// </summary>
        private ReaderWriterLockSlim FileLock = new ReaderWriterLockSlim();
        public bool IsOpen => MMF != null;
        /// <summary>
        /// AddNewsItem uses this as the age limit for storing an item.
        /// </summary>
        public double NumDaysToKeep { get => _numDaysToKeep; set => _numDaysToKeep = value; }

        /// <summary>
        /// Name given to the memory mapping, built from SData.ExeID. GrowTheFile uses this name
        /// even when OpenMMF was given a different one.
        /// </summary>
        string MMF_NAME => SData.ExeID + "NEWSMMF";

        #region File building components (mainly)

        /// <summary>
        /// Total bytes needed for cap slots: the 100-byte header, cap fixed-size records, then the
        /// index region sized for cap.
        /// </summary>
        long FileSizeForCapacity(int cap)
        {
            return FirstItemPosition() + (long)NewsFileItem.Size * cap + IndexesSize(cap);
        }
        /// <summary>
        /// Bytes reserved for the saved indexes, where a cap of 0 means the current Capacity. Every
        /// part is sized from cap, so the region changes size whenever the capacity changes.
        /// </summary>
        private int IndexesSize(int cap = 0)
        {
            if (cap == 0) cap = Capacity;
            return MTBitArray.MemorySize(cap) + DateTimeIndex.Size(cap) + HashIndex.Size(cap) + SymbolPageIndex.Size(cap);
        }
        /// <summary>
        /// The index region starts right after the last record slot, at FirstItemPosition() +
        /// NewsFileItem.Size * cap.
        /// </summary>
        private long IndexesPosition(int cap = 0)
        {
            if (cap == 0) cap = Capacity;
            return FileSizeForCapacity(cap) - IndexesSize(cap);
        }

        /// <summary>
        /// The position where to start writing the NewsItems
        /// </summary>
        /// <returns></returns>
        private int FirstItemPosition()
        {
            return 100;
        }

        #region File Manipulation
        /// <summary>
        /// Save the main header.  Includes the LastWrite timestamp.  Sometimes the indexes don't need to be saved - then the LastWrite happens but indexwrite stays the same
        /// The Indexes stores the reindAndfill FALSe or true - if we a ssume that the rebpulding wont happen more often then saving, then we dont have to write it
        /// </summary>
        /// <param name="IndexesToo"></param>
        private void SaveHeader(bool IndexesToo = false, int filledind = -1)
        {
            // Writes the header, then either the whole index region or only the single word of
            // filled bits that holds one slot. All writes go through views of the mapping.
            if (!IsOpen) return;
            StringBuilder sb = null;
            
            //get length of data written to reset the ending bytes to 0s after the new length
            int len = IndexesSize(Capacity);
            // Without IndexesToo, only the filled bit array is written, so the view is shrunk by
            // the date and page index sizes. The date index size is subtracted twice so that it
            // also covers the hash index, which has the same element type and capacity.
            if (!IndexesToo) len = len - DateTimeIndex.Size(Capacity) * 2 - SymbolPageIndex.Size(Capacity);
            // Every save stamps LastWrite, but only a full save also moves IndexWrite. After a
            // partial save, LastWrite is later than IndexWrite, so the next LoadHeader skips the
            // stored indexes and rebuilds them.
            LastWrite = DateTime.UtcNow.Ticks;
            if (IndexesToo)
                IndexWrite = LastWrite;
            // Fields are written in the order and widths that LoadHeader reads them: version at 0,
            // capacity at 4, item count at 8, LastWrite at 12, IndexWrite at 20 and the reindex
            // flag at 28. All of them fit within the 100-byte header.
            using (BinaryWriter writer = new BinaryWriter(MMF.CreateViewStream(0, FirstItemPosition()), Encoding.Unicode))
            {
                writer.Write(CurrentFileVersion);
                writer.Write(Capacity);
                writer.Write(TotalItems);
                writer.Write(LastWrite);
                writer.Write(IndexWrite);
                writer.Write(NeedToReindex);
            }
            // A full index write happens when IndexesToo is set or when no slot is named (-1).
            // Naming a slot writes only the 32-bit word that holds that slot's bit.
            if (filledind == -1 | IndexesToo)
            {
                if(MTLogging.Level(10)) sb = new StringBuilder("SNEWS saveheader: ");
                if(MTLogging.Level(10)) sb.AppendFormat(" indexes write: cap {0}, at {1}, totalindexsize {2}", Capacity, IndexesPosition(0), len);
                using (var stream = MMF.CreateViewStream(IndexesPosition(0), len))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode))
                    {
                        FilledIndex.ToStream(writer);
                        // The date, hash and page indexes follow the filled bits in this order,
                        // and LoadHeader reads them back in the same order.
                        if (IndexesToo)
                        {
                            if(MTLogging.Level(10)) sb.AppendFormat(" DTIND write: at {0}, count={1}",  stream.Position, DateTimeIndex.Count);
                            if(sb != null) Trace.WriteLine(sb.ToString());
                            DateTimeIndex.ToStream(writer);
                            if(MTLogging.Level(10)) sb.AppendFormat(" HASHIND write: at {0}, count={1}",  stream.Position, HashIndex.Count);
                            if(sb != null) Trace.WriteLine(sb.ToString());
                            HashIndex.ToStream(writer);
                            if(MTLogging.Level(10)) sb.AppendFormat(" final pos: {0}",  stream.Position);
                            if(sb != null) Trace.WriteLine(sb.ToString());
                            SymbolPageIndex.ToStream(writer);
                        }
                    }
                }
            }
            else
            {
                // Slot filledind lives in word filledind / 32. The view starts 4 bytes into the
                // index region, plus 4 bytes per word, so slot 70 writes word 2 at IndexesPosition
                // + 12.
                using (var stream = MMF.CreateViewStream(IndexesPosition(Capacity) + (filledind / 32 * 4) + 4, 4))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode))
                    {
                        writer.Write(FilledIndex._data[filledind / 32]);
                    }
                }
            }
            if(sb!=null) Trace.WriteLine(sb.ToString());
        }
        /// <summary>
        /// Reads the header, restores or rebuilds the indexes, reloads the symbol index from its
        /// record chain, and then verifies it. OpenMMF calls this before CheckVersion, and the
        /// whole method runs without taking FileLock.
        /// </summary>
        private void LoadHeader()
        {
            if (!IsOpen) return;

            using (var viewFHeader = MMF.CreateViewAccessor(0, 100))
            {
                FileVersion = viewFHeader.ReadInt32(0);
                Capacity = viewFHeader.ReadInt32(4);
                TotalItems = viewFHeader.ReadInt32(8);
                LastWrite = viewFHeader.ReadInt64(12);
                IndexWrite = viewFHeader.ReadInt64(20);
                NeedToReindex = viewFHeader.ReadBoolean(28);
            }

            // The index objects are recreated at the capacity read from the header before anything
            // is read into them.
            FilledIndex = new MTBitArray(Capacity);
            //DateTimeIndex stores a 64 bit ticks signed long and an int for the index in the datafile
            DateTimeIndex = new NewsIndex<long>(Capacity);
            HashIndex = new NewsIndex<long>(Capacity);
            SymbolPageIndex = new SymbolPagesIndex();
            

            StringBuilder sb = null;
            if (MTLogging.Level(10))
            {
                sb = new StringBuilder("SNEWS saveheader: ");
            }
            int len = IndexesSize(Capacity);
            try
            {
                if(MTLogging.Level(10)) sb.AppendFormat(" indexes read: cap {0}, at {1}, totalindexsize {2}", Capacity, IndexesPosition(0), len);
                // Reads back in SaveHeader's order. The date, hash and page indexes are read only
                // when IndexWrite is at least LastWrite, because a later partial save did not
                // write them.
                var stream = MMF.CreateViewStream(IndexesPosition(0), len);
                using (BinaryReader reader = new BinaryReader(stream, Encoding.Unicode))
                {
                    FilledIndex.FromStream(reader);
                    if (LastWrite <= IndexWrite)
                    {
                        if(MTLogging.Level(10)) sb.AppendFormat(" DTIND read: at {0},",  stream.Position);
                        DateTimeIndex.FromStream(reader);
                        if(MTLogging.Level(10)) sb.AppendFormat(" HASHIND read: at {0}",  stream.Position);

                        HashIndex.FromStream(reader);
                        if(MTLogging.Level(10)) sb.AppendFormat(" final pos: {0}",  stream.Position);
                        SymbolPageIndex.FromStream(reader);
                    }
                }
            }
            catch (System.UnauthorizedAccessException e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Display | MTErrorObj.Actions.Abort, null, null, e, "SNEWS");
                MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Exit, "The news data file (SNEWS.BIN) is corrupted.", null, null, "SNEWS");
                // Rethrown as a version exception so that OpenMMF's catch closes the mapping
                // again.
                throw new StoredDataVersionException("The news data file (SNEWS.BIN) is corrupted.");
            }
            catch (System.Exception exception)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Display | MTErrorObj.Actions.Abort, $"SNEWS indexes fromstream - ERROR: {exception.Message}", null, exception, "SNEWS");
                // Any other read failure is logged, and the indexes are left to be rebuilt below
                // by making LastWrite newer than IndexWrite.
                LastWrite = IndexWrite + 1;     // FORCe a rebuild next
            }

            if(sb!=null) Trace.WriteLine(sb.ToString());

            // A stored bit array of another length is resized to the header's capacity, so that
            // every slot has a bit.
            if (FilledIndex.Length != Capacity)
            {
                FilledIndex.Resize(Capacity);
            }
            // A rebuild is chosen in three cases: the item count disagrees with the filled bits,
            // the indexes are older than the last write or flagged for reindexing, or the hash and
            // date indexes hold different counts. RebuildIndexes also resets TotalItems from the
            // bits.
            if (TotalItems != FilledIndex.CountFilled())
            {
                // we have problems
                MTErrorObj.Actions act = MTErrorObj.Actions.Display;
                if (Debugger.IsAttached) act |= MTErrorObj.Actions.Abort;
                string msg = $"News file index discrepancy totalitems={TotalItems}, filled={FilledIndex.CountFilled()} - reindexing.";
                // we're going to rebuild
                MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Alert, act, msg, null, null, "SNEWS");
                RebuildIndexes();
            }
            else
            {
                if (LastWrite > IndexWrite || NeedToReindex)
                    RebuildIndexes();
                else
                {
                    if (HashIndex.Count != DateTimeIndex.Count)
                        RebuildIndexes();
                }

            }
            // Cleared here because any needed rebuild has just run; VerifyData below may set it
            // again.
            NeedToReindex = false;

            // last record
            StringBuilder idxSb = new StringBuilder();
            SymbolIndexItem Item = new SymbolIndexItem();
            SymbolIndexRecords = new List<int>();
            int lastnext = 0;
            // Walks the symbol index chain from slot 0, following ExtensionItem until -1. A record
            // that links to itself also ends the walk, so the loop cannot cycle on that link. With
            // records 0 -> 57 -> -1, the string is Str(0) + Str(57) and LastSymbolIndexRecord is
            // 57.
            while(lastnext != -1)
            {
                SymbolIndexRecords.Add(lastnext);   // add before or after in case of the last record
                LastSymbolIndexRecord = lastnext;
                GetNewsFileItem(lastnext, Item);
                idxSb.Append(Item.Str);
                if (Item.ExtensionItem == lastnext)
                {
                    //the last item or bad - 
                    break;
                }
                else
                    lastnext = Item.ExtensionItem; 
            }
            SymbolIndex = new SymbolIDIndex(idxSb.ToString());

            // When verification sets NeedToReindex, one more rebuild runs here.
            VerifyData();
            if (NeedToReindex)
            {
                RebuildIndexes();
                NeedToReindex = false;
            }
            
        }

        /// <summary>
        /// This will check all the pages referenced in the SymbolPageIndex, and verify which file items it's referencing
        /// </summary>
        public void VerifyData()
        {
            // Checks two rules. Every symbol index record must be marked filled; a missing bit is
            // set back and a rebuild is requested. No page list entry after the first may point at
            // a symbol index record or at a slot that is not a FirstRecord. The first broken page
            // reference stops the check and sets NeedToReindex.
            if (!IsOpen) return;

            NewsItem Item = new NewsItem();
            // checkheader marks the symbol index slots so that page references to them can be
            // caught below.
            MTBitArray checkheader = new MTBitArray(Capacity);

            // PART 1 - check the SymbolIndex
            bool firstwarning = true;
            foreach (var i in SymbolIndexRecords)
            {
                if(!FilledIndex[i])
                {
                    FilledIndex[i] = true;
                    NeedToReindex = true;
                    // Only the first bad symbol index record is reported, but later ones are still
                    // repaired.
                    if(firstwarning)
                    {
                        string msg = $"News file BAD indexrecord for SymbolIndex";
                        MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Alert, MTErrorObj.Actions.Display | MTErrorObj.Actions.Abort, msg, null, null, "SNEWS");
                    }
                    firstwarning = false;
                }
                checkheader[i] = true;
            }
            
            for(int h=0; h<SymbolPageIndex.Index.Count; h++)
            {
                // Starts at 1 because entry 0 of each page list is the symbol's own index page.
                for(int i=1;i<SymbolPageIndex.Index[h].Count;i++)
                {
                    int p = SymbolPageIndex.Index[h][i];
                    if(checkheader[p])
                    {
                        NeedToReindex = true;
                        string msg = $"News File: page is referencing part of SymbolIndex!";
                        MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Alert, MTErrorObj.Actions.Display | MTErrorObj.Actions.Abort, msg, null, null, "SNEWS");
                        return;
                    }
                    // Only the record header is read, which is enough to check the item type.
                    using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (p * NewsFileItem.Size), NewsFileItem.Size), Encoding.Unicode))
                    {
                        Item.FromStreamHeader(reader);
                        if(Item.ItemType != NewsItemType.FirstRecord)
                        {
                            NeedToReindex = true;
                            string msg = $"News File: page is referencing extension record!";
                            MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Alert, MTErrorObj.Actions.Display | MTErrorObj.Actions.Abort, msg, null, null, "SNEWS");
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises BeforeOpenMMF so that handlers can set the names, then maps the file if it
        /// exists. A missing file or blank name leaves the store closed without any error. mmfname
        /// overrides the mapping name for this open only.
        /// </summary>
        public void OpenMMF(string filename = null, string mmfname = null)
        {
            OnBeforeOpenMMF();
            if (!string.IsNullOrEmpty(filename))
            {
                MMFFileName = filename;
            }
            if (string.IsNullOrEmpty(MMFQualifiedFileName) || !File.Exists(MMFQualifiedFileName))
            {
                // file not there
                return;
            }

            long filesize = new FileInfo(MMFQualifiedFileName).Length;
            // The mapping covers the file's current length. LoadHeader then reads Capacity from
            // the header and sizes every view from it.
            MMF = MemoryMappedFile.CreateFromFile(MMFQualifiedFileName, FileMode.Open, mmfname == null ? MMF_NAME : mmfname);

            try
            {
                //read the version
                LoadHeader();
                // Runs after LoadHeader, which sets the FileVersion that this check reads.
                CheckVersion();
            }
            catch (StoredDataVersionException)
            {
                // A version that cannot be used leaves the store closed, and IsOpen stays false
                // for every caller; nothing is saved into the old file.
                MMF.Dispose();
                MMF = null;
                return;
            }

            if (MTLogging.Level(9)) Trace.WriteLine(string.Format("Opened SNEWS: File Size={0:N0}, Capacity={1:N0}, TotalItems=={2:N0}", filesize, Capacity, TotalItems), "~INF~");
        }
        /// <summary>
        /// Versions below 2, and versions 2 through 5, throw StoredDataVersionException with
        /// different messages. Version 6 passes, and so does any higher version, which only gets a
        /// trace warning.
        /// </summary>
        private void CheckVersion()
        {
            if (FileVersion != 6)
            {
                if (MTLogging.Level(10))
                    Trace.WriteLine(string.Format("SNEWS VERSION MISMATCH: Current Version should be {0}.  Read in version {1}", CurrentFileVersion, FileVersion), "~WRN~");
                if (FileVersion < 2)
                {
                    // previous file version unsupported 
                    StoredDataVersionException sdve = new StoredDataVersionException("The data file version does not match", CurrentFileVersion, FileVersion);
                    sdve.Source = "SNEWS.CheckVersion";
                    throw sdve;
                }
                else if (FileVersion < EraseBelowFileVersion)
                {
                    StoredDataVersionException sdve = new StoredDataVersionException("The data file version is old or does not match", CurrentFileVersion, FileVersion);
                    sdve.Source = "SData.CheckVersion";
                    throw sdve;
                }
            }

        }

        /// <summary>
        /// This will go through the news index and remove/deactivate old news items
        /// </summary>
        /// <param name="CutOff"></param>
        /// <param name="nolocks">When using from SNEWSARCHIVE can't use of course</param>
        public void CleanOldNewsItems(DateTime CutOff, bool nolocks = false)
        {
            // Removes every item whose date index ticks fall before CutOff, then updates the
            // symbols that have no news left. With nolocks, FileLock is not taken, no symbol list
            // is gathered and no change event is sent.
            if (!IsOpen) return;
            if (MTLogging.Level(10)) Trace.WriteLine(string.Format("SNEWS.CleanOldNewsItems - CLEANING OLD NEWS (older than {0}) STARTING....", CutOff));
            List<string> changesymbols = null;
            if (!nolocks)
            {
                changesymbols = new List<string>();
                FileLock.EnterWriteLock();
            }
            int totcleaned = 0;
            long CutOffTicks = CutOff.Ticks;
            try
            {
                //go through the list BACKWARDS in order to get the oldest ones first
                for (int i = DateTimeIndex.Count - 1; i >= 0; i--)
                {
                    // The loop runs from the last position down to 0. RemoveNewsItem deletes the
                    // matching entry from DateTimeIndex, so each deletion happens at or above the
                    // positions still to be visited.
                    long val = DateTimeIndex.GetValue(i);
                    if (val < CutOffTicks)
                    {
                        int foundpos = DateTimeIndex.GetIndex(i);
                        if (!nolocks)
                        {
                            // The item is read first only to learn its symbols for the
                            // notification. With nolock set, GetNewsItem uses the write lock
                            // already held, and a null result means it has already cleaned the
                            // broken slot.
                            NewsItem Item = GetNewsItem(foundpos, true);
                            if (Item == null) continue;     // removed as empty already
                            changesymbols.AddRange(GetSymbolList(Item.Symbols, true));
                        }
                        // RemoveNewsItem takes no lock itself. It frees the root and its extension
                        // chain and drops the item from the hash, date and page indexes.
                        RemoveNewsItem(foundpos, false, null, false);
                        totcleaned++;
                    }
                }
                //update the symbollist items - remove old items from the 'last' field in the symbol index
                // we do this AFTER since the RemoveNewsItem also seeks to remove the timestamps - 
                // we don't want to drop to 0 in that - only so it doesn't double 
                for (int i = SymbolIndex.Count - 1; i >= 0; i--)
                {
                    int symindex = SymbolIndex.GetIndexForSymbolIndexPos(i);
                    if (symindex == 1)
                    {
                        // this is the last items
                        continue;
                    }
                    // This pass runs after all removals, so each page list no longer holds the
                    // removed slots. A list holding only its index page gets a stamp of 1 written
                    // for that symbol.
                    int[] pages = SymbolPageIndex.GetPageList(symindex);
                    // if only the index page is left there are no more records for the symbol
                    if (pages != null && pages.Length == 1)
                    {
                        // we can remove the last record stamp
                        SymbolIndex.UpdateTimestampInSymbolList(i, 1);
                    }
                }
            }
            finally
            {
                if (MTLogging.Level(10)) Trace.WriteLine(string.Format("SNEWS.CleanOldNewsItems - CLEANING OLD NEWS (older than {0}) COMPLETE.", CutOff));
                if (!nolocks)
                {
                    FileLock.ExitWriteLock();

                    // *ALL* is always added so that subscribers to every symbol hear about the
                    // cleaning. Distinct drops symbols shared by several removed items.
                    changesymbols.Add("*ALL*");
                    changesymbols = changesymbols.Distinct().ToList();
                    if (MTLogging.Level(10)) Trace.WriteLine(string.Format("SNEWS.CleanOldNewsItems - CLEANING OLD NEWS NOTIFYING for symbols: {0}", string.Join(", ", changesymbols)));
                    // Called after ExitWriteLock because OnNewsChanged takes the write lock
                    // itself, and the lock does not allow re-entry.
                    OnNewsChanged(changesymbols, new DateTime(0), 0);
                }
            }
        }


        /// <summary>
        /// does the save to disk and cleanup - this should be done before exiting to make sure all is written out properly.
        /// </summary>
        public void CloseMMF()
        {
            // Saves the header and all indexes, so the next LoadHeader finds IndexWrite equal to
            // LastWrite and can skip the rebuild. A failing save is only logged, and the mapping
            // is closed anyway. On a closed store, this only takes and releases the lock.
            FileLock.EnterWriteLock();
            try
            {
                if (MMF != null)
                {
                    if (MTLogging.Level(10)) Trace.WriteLine($"SNEWS.CoseMMF - CLOSE STARTING ");
                    try
                    {
                        SaveHeader(true, -1);
                    }
                    catch (Exception e)
                    {
                        if (MTLogging.Level(0)) MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Alert, MTErrorObj.Actions.Display, $"SNEWS.CloseMMF - ERROR: {e.Message}", null, e, "SNEWS");
                    }
                    MMF.Dispose();
                    MMF = null;
                }
            }
            finally
            {
                FileLock.ExitWriteLock();
                if (MTLogging.Level(10)) Trace.WriteLine($"SNEWSw.CloseMMF - CLOSE FINISHED. MMF is CLOSED");
            }
        }
        #endregion


        #region Index Navigation
        /// <summary>
        /// Each of these accessors holds the read lock only for the single call. A position read
        /// here can be out of date by the time it is used if another thread adds or removes items
        /// in between.
        /// </summary>
        public int DateTimeIndexNewsCount
        {
            get
            {
                FileLock.EnterReadLock();
                try
                {
                    return DateTimeIndex.Count;
                }
                finally
                {
                    FileLock.ExitReadLock();
                }
            }
        }
        public int[] GetDateTimeIndex()
        {
            FileLock.EnterReadLock();
            try
            {
                return DateTimeIndex.GetIndex();
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }
        /// <summary>
        /// p is a position in date order, not a slot number. The result is the slot, which can be
        /// passed to GetNewsItem.
        /// </summary>
        public int DateTimeIndexGetNewsItemPage(int p)
        {
            FileLock.EnterReadLock();
            try
            {
                return DateTimeIndex.GetIndex(p);
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }


        #endregion
        #endregion

        #region File Manipulation
        /// <summary>
        /// Slot ind starts at 100 + ind * NewsFileItem.Size, so slot 3 starts three record sizes
        /// after the header. This method takes no lock itself.
        /// </summary>
        public void GetNewsFileItem(int ind, NewsFileItem Item)
        {
            if (!IsOpen) return;
            using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (ind * NewsFileItem.Size), NewsFileItem.Size), Encoding.Unicode))
            {
                Item.FromStream(reader);
            }
        }
        /// <summary>
        /// The 5-byte view is sized for FromStreamHeader alone.
        /// </summary>
        public void GetNewsFileItemHeader(int ind, NewsFileItem Item)
        {
            if (!IsOpen) return;
            //WORKAROUND FOR PERFORMANCE ISSUE IN MMF:  Read JUST the header - don't request the whole record
            using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (ind * NewsFileItem.Size), 5), Encoding.Unicode))
            {
                Item.FromStreamHeader(reader);
            }
        }
        /// <summary>
        /// Overwrites the slot in place. It neither marks the slot filled nor updates any index;
        /// callers do that themselves.
        /// </summary>
        public void WriteNewsFileItem(int ind, NewsFileItem Item)
        {
            if (!IsOpen) return;
            using (var stream = MMF.CreateViewStream(FirstItemPosition() + (ind * NewsFileItem.Size), NewsFileItem.Size))
            {
                using (BinaryWriter writer = new BinaryWriter(stream, Encoding.Unicode))
                {
                    Item.ToStream(writer);
                }
            }
        }

        /// <summary>
        /// Rebuild the Header indexes.. the symbol structures stay the same
        /// </summary>
        public void RebuildIndexes()
        {
            // Recreates the date, hash and page indexes by scanning every filled slot; filled
            // slots whose type is not FirstRecord get no entries. The scan holds the write lock.
            // Errors are logged and not rethrown, which leaves whatever was built up to that
            // point.
            if (!IsOpen) return;
            try
            {
                FileLock.EnterWriteLock();
                int itemcounter = 0;
                try
                {
                    DateTimeIndex = new NewsIndex<long>(Capacity);
                    HashIndex = new NewsIndex<long>(Capacity);
                    SymbolPageIndex = new SymbolPagesIndex();
                    itemcounter = 0;
                    NewsItem Item = new NewsItem();
                    // Slots are read in batches of up to 1000 through one view. With 2500 slots,
                    // the batches are 0-999, 1000-1999 and 2000-2499, the last with lenn 500.
                    for (int i = 0; i < FilledIndex.Length; i += 1000)
                    {
                        int lenn = Math.Min(1000, FilledIndex.Length - i);
                        int len = lenn * NewsFileItem.Size;
                        using (BinaryReader reader = new BinaryReader(MMF.CreateViewStream(FirstItemPosition() + (i * NewsFileItem.Size), len), Encoding.Unicode))
                        {
                            for (int n = i; n < i + lenn; n++)
                            {
                                //check indexes - this isnessary but not sufficient to detect errors in main file - nothing is
                                if (FilledIndex[n])
                                {
                                    // Each filled slot's header is read from the batch stream, and
                                    // FromStreamSkipTheRest then moves the stream to the next slot
                                    // boundary. Empty slots are passed over by reading Size bytes.
                                    Item.FromStreamHeader(reader);
                                    if (Item.ItemType == NewsItemType.FirstRecord)
                                    {
                                        // The full item is read through _getNewsItem so that its
                                        // extension chain is checked. A chain that touches an
                                        // empty slot gives null, and the slot is then freed with
                                        // nolock, because this method already holds the write
                                        // lock.
                                        Item = _getNewsItem(n, false);
                                        if (Item == null)
                                        {
                                            // We got bad data excepton:
                                            RemoveEmptyNewsItem(n, true);
                                            Item = new NewsItem();
                                            Item.FromStreamSkipTheRest(reader);
                                            continue;
                                        }
                                        // Entries are appended at the running count and sorted
                                        // once after the scan, rather than being inserted in order
                                        // one at a time.
                                        DateTimeIndex.Insert(itemcounter, Item.Ticks, n);
                                        HashIndex.Insert(itemcounter, Item.Hash, n);
                                        foreach (var sym in Item.Symbols)
                                        {
                                            if (sym == 0) break;
                                            SymbolPageIndex.AddPage(sym, n);
                                        }
                                        itemcounter++;
                                    }
                                    Item.FromStreamSkipTheRest(reader);
                                }
                                else
                                    reader.ReadBytes(NewsFileItem.Size);
                            }
                        }
                    }
                    DateTimeIndex.Sort();
                    HashIndex.Sort();
                    // TotalItems is reset from the filled bits, which is the value LoadHeader
                    // compares it with.
                    TotalItems = Convert.ToInt32(FilledIndex.CountFilled());
                }
                finally
                {
                    FileLock.ExitWriteLock();
                }
            }
            catch (Exception e)
            {
                MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Alert, MTErrorObj.Actions.Display, $"SNEWS.RebuildIndexes - ERROR {e.ToString()}", null, e, "SNEWS");
            }
        }


        /// <summary>
        /// Example: at Capacity 11000, with a last growth of 300 slots 5 minutes ago, 2 * 300 = 600
        /// and 5% is 550, so 600 slots are added. At Capacity 200000, the 5% rule gives 10000,
        /// which is cut to 5000. A closed store gets 200.
        /// </summary>
        private int GetIncreasedCapacity()
        {
            if (!IsOpen) return 200;
            int amount = 200;
            // first:  If the last increase was WAY! too small because lots of news came in in 1 minutes, the ((int)(Capacity * .05))
            // will be way too small for the current need and we'll do this again!
            // therefore we record the last increase and handle this differently.
            if ((DateTime.UtcNow - LastCapIncreaseDT).TotalMinutes < 10)
            {
                amount = Math.Max(amount, 2 * LastCapIncreasePages);
            }
            else if ((DateTime.UtcNow - LastCapIncreaseDT).TotalMinutes < 20)
            {
                amount = Math.Max(amount, (int)(1.5 * LastCapIncreasePages));
            }
            //always increase at least 5% but no more than 5000
            amount = Math.Max(amount, (int)(Capacity * .05));
            amount = Math.Min(amount, 5000);
            return amount;
        }
        /// <summary>
        /// AddNewsItem calls this with the write lock held. It saves everything at the old size,
        /// remaps the file at the new size (CreateFromFile with a larger capacity extends the
        /// file), resizes the in-memory indexes, and saves again. The second save writes the index
        /// region at its new position after the added slots.
        /// </summary>
        public void GrowTheFile()
        {
            if (!IsOpen) return;
            SaveHeader(true, -1);
            DateTime start = DateTime.UtcNow;
            var prevcap = Capacity;
            var capchange = GetIncreasedCapacity();
            Capacity = Capacity + capchange;
            long filesz = FileSizeForCapacity(Capacity);
            if (MTLogging.Level(10))
            {
                Trace.WriteLine($"SNEWS: GROW File at: {MMFQualifiedFileName}, increased capacity from {prevcap} to {Capacity}. File Size={filesz}, FirstItemPosition={FirstItemPosition()}, NewsItem.Size={NewsFileItem.Size}, IndexesSize(cap)={IndexesSize(Capacity)}",
                    "~INF~");
            }

            // The old mapping must be released before the file is mapped again, at the larger size
            // and under the same name.
            MMF.Dispose();
            MMF = null;
            MMF = MemoryMappedFile.CreateFromFile(MMFQualifiedFileName, FileMode.Open, MMF_NAME, filesz);
            FilledIndex.Resize(Capacity);
            HashIndex.Resize(Capacity);
            DateTimeIndex.Resize(Capacity);
            SaveHeader(true, -1);
            DateTime mid = DateTime.UtcNow;
            // Recorded after the growth so that GetIncreasedCapacity can respond to the next one.
            LastCapIncreaseDT = DateTime.UtcNow;
            LastCapIncreasePages = capchange;
            if (MTLogging.Level(9)) Trace.WriteLine($"Snews - CAPACITY INCREASED from {prevcap:N0} to {Capacity:N0} items, {filesz:N0} bytes. Took: {(mid - start).TotalSeconds:N6} seconds", "~INF~");
        }
        #endregion

        #region Data Management
        /// <summary>
        /// Public read that takes the read lock. A null result means the slot was empty or its
        /// chain was broken, and the slot has then been cleaned from the indexes.
        /// </summary>
        public NewsItem GetNewsItem(int ind)
        {
            return GetNewsItem(ind, false);
        }
        private NewsItem GetNewsItem(int ind, bool nolock)
        {
            if (!IsOpen) return null;
            NewsItem Item = null;
            if (!nolock)
            {
                FileLock.EnterReadLock();
            }
            try
            {
                Item = _getNewsItem(ind);
            }
            finally
            {
                if (!nolock)
                    FileLock.ExitReadLock();
            }
            // A null result means the slot or one of its extension records is marked empty, so the
            // slot is cleaned from the indexes. This runs after the read lock is released because
            // the cleanup takes the write lock, unless the caller holds it already (nolock).
            if (Item == null)
                RemoveEmptyNewsItem(ind, nolock);
            return Item;
        }
        /// <summary>
        /// Reads slot ind, then appends the URL text of each extension record in chain order to
        /// ComboString, stopping at a link of 0 or less. Takes no lock. Without IgnoreEmpties, an
        /// empty root or extension returns null and sets NeedToReindex. CheckIt, when given, also
        /// rejects any extension whose bit is set in it.
        /// </summary>
        public NewsItem _getNewsItem(int ind, bool IgnoreEmpties = false, MTBitArray CheckIt = null)
        {
            if (!IsOpen) return null;
            NewsItem Item = new NewsItem();
            if (!FilledIndex[ind] && !IgnoreEmpties)
            {
                NeedToReindex = true;
                return null;
            }   // invalid to ask for removed position
            GetNewsFileItem(ind, Item);
            string FullString = Item.ComboString;
            int nxtext = Item.ExtensionItem;
            while (nxtext > 0)
            {
                if (!FilledIndex[nxtext] && !IgnoreEmpties)
                {
                    NeedToReindex = true;
                    return null;
                }   // invalid to ask for removed position
                if (CheckIt != null && CheckIt[nxtext])
                {
                    NeedToReindex = true;
                    return null;
                }   // invalid to ask for removed position
                NewsItemExtra Extra = new NewsItemExtra();
                GetNewsFileItem(nxtext, Extra);
                FullString += Extra.URL;
                nxtext = Extra.ExtensionItem;
            }
            Item.FullString = FullString;
            return Item;
        }

        /// <summary>
        /// Maps symbol IDs to names and joins them with commas, skipping IDs that resolve to
        /// nothing. For example, IDs for ABC and XYZ plus one unknown ID give "ABC,XYZ". Returns
        /// null when no ID resolves. slist must not be null, since it is enumerated directly.
        /// </summary>
        public string GetSymbolListString(int[] slist)
        {
            if (!IsOpen) return null;
            FileLock.EnterReadLock();
            try
            {
                StringBuilder sb = new StringBuilder();

                foreach (int p in slist)
                {
                    string sym = SymbolIndex.GetSymbolFromIndex(p);
                    if (!string.IsNullOrEmpty(sym))
                        sb.Append(sym).Append(",");
                }
                if (sb.Length > 0) sb.Remove(sb.Length - 1, 1);
                if (sb.Length == 0) return null;
                return sb.ToString();
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }
        /// <summary>
        /// Same lookup as GetSymbolListString, but returns a list. The list is empty for a closed
        /// store, a null input or no matches.
        /// </summary>
        public List<string> GetSymbolList(int[] slist)
        {
            List<string> ret = new List<string>();
            if (!IsOpen) return ret;

            if (slist != null)
            {
                FileLock.EnterReadLock();
                try
                {
                    foreach (int p in slist)
                    {
                        string sym = SymbolIndex.GetSymbolFromIndex(p);
                        if (!string.IsNullOrEmpty(sym))
                            ret.Add(sym);
                    }
                }
                finally { FileLock.ExitReadLock(); }
            }
            return ret;
        }
        /// <summary>
        /// For callers that already hold FileLock, such as CleanOldNewsItems under its write lock.
        /// nolock skips the read lock, which would otherwise fail as a re-entry.
        /// </summary>
        private List<string> GetSymbolList(int[] slist, bool nolock)
        {
            List<string> ret = new List<string>();
            if (!IsOpen) return ret;

            if (slist != null)
            {
                if (!nolock)
                {
                    FileLock.EnterReadLock();
                }
                try
                {
                    foreach (int p in slist)
                    {
                        string sym = SymbolIndex.GetSymbolFromIndex(p);
                        if (!string.IsNullOrEmpty(sym))
                            ret.Add(sym);
                    }
                }
                finally { if (!nolock)FileLock.ExitReadLock(); }
            }
            return ret;
            }

        /// <summary>
        /// Resolves the names through SData.Current, so that instance must already be set up.
        /// </summary>
        public List<MTSymbol> GetMTSymbolList(int[] slist)
        {
            List<string> ret = GetSymbolList(slist);
            return SData.Current.GetMTSymbolList(ret);
        }

        /// <summary>
        /// Remove an empty NewsItem - ONLY DO THIS WHEN YOU NEED TO!  Removes an empty news item in the indexes and cleans up the symbol index if necessary.
        /// We may have touched on a file that is still in use (and thus read as empty)
        /// </summary>
        /// <param name="ind"></param>
        /// <param name="nolock"></param>
        public void RemoveEmptyNewsItem(int ind, bool nolock = false)
        {
            // Passes IgnoreEmpties so that the item and its chain are dropped from the indexes
            // even though some of their slots are already marked empty. nolock is for callers that
            // already hold the write lock.
            if (!IsOpen) return;
            if (!nolock)
            {
                FileLock.EnterWriteLock();
            }

            try
            {
                RemoveNewsItem(ind, false, null, true);
            }
            finally
            {
                if (!nolock)
                    FileLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Frees a root slot and every extension slot it links to, clearing each bit, lowering
        /// TotalItems for each bit that was set, and saving each bit. A FirstRecord root is also
        /// removed from the hash, date and page indexes. OnlyExtras keeps the root filled and
        /// indexed and frees only the chain; AddNewsItem uses this before writing new extensions.
        /// Takes no lock itself.
        /// </summary>
        public void RemoveNewsItem(int ind, bool OnlyExtras = false, StringBuilder addnews = null, bool IgnoreEmpties = false)
        {
            if (!IsOpen) return;
            NewsFileItem Item = new NewsFileItem();
            try
            {
                //always valid for root - 
                if (!FilledIndex[ind] && !IgnoreEmpties)
                {
                    ArgumentOutOfRangeException apx = new ArgumentOutOfRangeException("Item is already removed", "Item slot " + ind + " is marked as empty!");
                    apx.Source = "SNews.RemoveNewsItem";
                    NeedToReindex = true;
                    throw apx;
                }
                GetNewsFileItemHeader(ind, Item);
                if (Item.ItemType == NewsItemType.FirstRecord)
                {
                    // The full item is needed for its Ticks and Symbols. Item then holds the
                    // root's ExtensionItem for the chain walk below.
                    Item = _getNewsItem(ind, IgnoreEmpties);
                    if (!OnlyExtras)
                    {
                        try
                        {
                            HashIndex.DeleteByIndex(ind);
                        }
                        catch
                        {
                            HashIndex.DeleteByIndex(ind);
                        }
                        try
                        {
                            DateTimeIndex.Delete((Item as NewsItem).Ticks, ind);
                        }
                        catch
                        {
                            DateTimeIndex.Delete((Item as NewsItem).Ticks, ind);
                        }

                        // Symbols is a zero-terminated list of IDs, so the first 0 ends it.
                        foreach (var sym in (Item as NewsItem).Symbols)
                        {
                            if (sym == 0) break;
                            SymbolPageIndex.RemovePage(sym, ind);
                        }

                        
                    }
                }
                // TotalItems drops only when the bit was set, so removing an already-empty slot
                // with IgnoreEmpties does not lower the count.
                if (!OnlyExtras)
                {
                    if (FilledIndex[ind])
                        TotalItems--;

                    FilledIndex[ind] = false;
                    SaveHeader(false, ind);
                }

                int nxtind = Item.ExtensionItem;
                if (MTLogging.Level(100)) if (OnlyExtras) addnews.Append("rem extras for #").Append(ind).Append(": ");
                // The chain walk reads only each slot's header to find the next link, and stops at
                // -1.
                while (nxtind != -1)
                {
                    if (!FilledIndex[nxtind] && !IgnoreEmpties)
                    {
                        ArgumentOutOfRangeException apx = new ArgumentOutOfRangeException("Extension is already removed", "Item extension slot " + nxtind + " is marked as empty!");
                        apx.Source = "SNews.RemoveNewsItem";
                        NeedToReindex = true;
                        throw apx;
                    }
                    GetNewsFileItemHeader(nxtind, Item);
                    if (FilledIndex[nxtind])
                        TotalItems--;

                    FilledIndex[nxtind] = false;
                    if (MTLogging.Level(100)) if (OnlyExtras) addnews.Append(nxtind).Append(" ");
                    SaveHeader(false, nxtind);
                    nxtind = Item.ExtensionItem;
                }
            }
            finally
            {
                // The hash and date index counts should match after every removal. A mismatch is
                // only traced here; LoadHeader rebuilds on it at the next open.
                if (HashIndex.Count != DateTimeIndex.Count)
                    Trace.WriteLine($"On removeitem, HashIndex.Count={HashIndex.Count}, DTIndex={DateTimeIndex.Count}");
            }
        }

        /// <summary>
        /// Sets the Read flag and writes the item back to slot NewsItemID. Only the root record is
        /// rewritten, and no lock is taken.
        /// </summary>
        public void SetNewsItemAsRead(NewsItem item)
        {
            if (!IsOpen) return;
            item.Flags = item.Flags | NewsFlags.Read;
            WriteNewsFileItem(item.NewsItemID, item);
        }

        /// <summary>
        /// Write back the link between symbol index record and each pass as we update items in the index
        /// This is a performance optimizaiton that tries to write back as infrequently as possible.
        /// When an item is adding a symbol on the first attempt at position 20, we need to extend the length of the
        /// main Record.  when to write back?  We write back if the position is in the first or second record and we haven't made the transition
        /// </summary>
        /// <param name="AddPos"></param>
        private void WriteBackSymbolIndex(int AddPos)
        {
            // AddPos is a character position in SymbolIndex.StringToStore: -1 means nothing
            // changed, and int.MaxValue means every record. Otherwise, the record holding AddPos
            // and the one after it are rewritten. If SymbolIndexExtraSize were 500, AddPos 1234
            // would give records 2 and 3, limited to the records that exist.
            if (!IsOpen) return;
            if (AddPos == -1) return;
            int first;
            int last;
            if (AddPos == int.MaxValue)
            {
                // WRITE EVERYTHING
                first = 0;
                last = SymbolIndexRecords.Count;
            }
            else
            {
                first = AddPos / NewsFileItem.SymbolIndexExtraSize;
                last = Math.Min(first + 2, SymbolIndexRecords.Count);     // so usually we just write the last (2)
            }

            SymbolIndexItem Item = new SymbolIndexItem();
            for (int i = first; i < last; i++)
            {
                GetNewsFileItem(SymbolIndexRecords[i], Item);
                int strpos = i * NewsFileItem.SymbolIndexExtraSize;
                // len is limited so that the last record takes only what remains of the string.
                int len = Math.Min(NewsFileItem.SymbolIndexExtraSize, SymbolIndex.StringToStore.Length - strpos);
                Item.Str = SymbolIndex.StringToStore.Substring(strpos, len);
                WriteNewsFileItem(SymbolIndexRecords[i], Item);
            }

        }
        /// <summary>
        /// Zeroes every symbol's timestamp and writes the whole symbol index back. It then notifies
        /// subscribers of every symbol plus *ALL*, outside the lock; fndany is always true once the
        /// locked block completes.
        /// </summary>
        public void SetAllSymbolsRead()
        {
            if (!IsOpen) return;
            bool fndany = false;
            List<string> changedsymlist = null;
            FileLock.EnterWriteLock();
            try
            {
                SymbolIndex.ZeroOutAllTimestamps();
                fndany = true;
                changedsymlist = SymbolIndex.GetAllSymbols();
                WriteBackSymbolIndex(int.MaxValue);    //write ALL of symbol index

            }
            finally
            {
                FileLock.ExitWriteLock();
            }
            if (fndany)
            {
                changedsymlist.Add("*ALL*");
                OnNewsChanged(changedsymlist, new DateTime(0), 0);
            }
        }
        /// <summary>
        /// Clears the timestamp of sym and of related symbols that SData lists for its root. The
        /// root is the symbol up to and including its first '.', '/' or '-', or the symbol plus "."
        /// when there is none. For example, "ABC-W" gives "ABC-" and "ABC" gives "ABC."; a
        /// separator at position 0 counts as none.
        /// </summary>
        public void SetSymbolAsRead(string sym)
        {
            if (!IsOpen) return;
            MTSymbolContract contract = new PRIRONOR.Shared.MTSymbolContract(sym);
            if (string.IsNullOrWhiteSpace(contract.Symbol)) return;
            int slashord = contract.Symbol.IndexOfAny(new char[] { '.', '/', '-' });
            string symtst = null;
            if (slashord > 0)
                symtst = contract.Symbol.Substring(0, slashord + 1);
            else
                symtst = contract.Symbol + ".";
            List<string> Symbols = SData.Current.GetStrSymbolList(symtst, contract.Exchange);
            if (!Symbols.Contains(sym))
                Symbols.Add(sym);

            bool fndany = false;
            FileLock.EnterWriteLock();
            try
            {
                foreach (var s in Symbols)
                {
                    int found = SymbolIndex.FindSymbolPosition(s);
                    if (found < 0) continue;
                    // A negative result means the timestamp did not change, so
                    // WriteBackSymbolIndex writes nothing and that symbol does not trigger an
                    // event.
                    int mod = SymbolIndex.UpdateTimestampInSymbolList(found, 0);
                    WriteBackSymbolIndex(mod);    // write the last record and see if there was any change

                    if (mod >= 0)
                        fndany = true;
                }
            }
            finally
            {
                FileLock.ExitWriteLock();
            }
            if (fndany)
            {
                Symbols.Add("*ALL*");
                OnNewsChanged(Symbols, new DateTime(0), 0);
            }

        }

        /// <summary>
        /// Returns the newsitems for a symbol ordered by their timestamp
        /// </summary>
        /// <param name="Symbol"></param>
        /// <returns></returns>
        public List<NewsItem> GetNewsForSymbol(string Symbol)
        {
            // Returns null for a closed store, an unknown symbol (ID 0 or below), or a symbol with
            // only its index page. Items are read under the read lock. Slots that read back as
            // null are gathered and removed after the read lock is released, under a separate
            // write lock, because a read lock on a ReaderWriterLockSlim cannot be upgraded.
            if (!IsOpen) return null;
            List<int> RemoveList = new List<int>();
            FileLock.EnterReadLock();
            try
            {
                int symid = SymbolIndex.GetIndexFromSymbol(Symbol);
                if (symid <= 0) return null;
                int[] pagelist = SymbolPageIndex.GetPageList(symid);
                if (pagelist == null || pagelist.Length == 1) return null;
                List<NewsItem> ret = new List<NewsItem>();
                bool fi = true;
                foreach (var page in pagelist)
                {
                    if (fi) fi = false; // index page
                    else
                    {
                        NewsItem item = _getNewsItem(page);
                        if (item != null) ret.Add(item);
                        else RemoveList.Add(page);
                    }

                }
                //ensure that the list is in the right order of DateTime
                ret.Sort((NewsItem a, NewsItem b) => a == null ? -1 : a.TimeStamp.CompareTo(b.TimeStamp));

                return ret;
            }
            finally
            {
                FileLock.ExitReadLock();
                if (RemoveList.Count > 0)
                {
                    FileLock.EnterWriteLock();
                    try
                    {
                        foreach (var item in RemoveList)
                        {
                            RemoveEmptyNewsItem(item, true);
                        }
                    }
                    finally
                    {
                        FileLock.ExitWriteLock();
                    }
                }
            }

        }
        /// <summary>
        /// Returns the newsitems for a symbol - similar to GetNewsForSymbol but returns in a way that AINews wants to display it ASC.
        /// </summary>
        /// <param name="Symbol"></param>
        /// <returns></returns>
        public int[] GetSymbolIndex(string Symbol)
        {
            // Returns slot numbers, not items, ordered by Ticks from oldest to newest, or null
            // when the symbol has no news page. Empty slots are cleaned after the read in the same
            // way as in GetNewsForSymbol.
            if (!IsOpen) return null;
            List<int> RemoveList = new List<int>();
            FileLock.EnterReadLock();

            try
            {
                int symid = SymbolIndex.GetIndexFromSymbol(Symbol);
                if (symid <= 0) return null;
                int[] pagelist = SymbolPageIndex.GetPageList(symid);
                if (pagelist == null || pagelist.Length < 2) return null;
                List<NewsItem> ret = new List<NewsItem>();
                bool fi = true;
                foreach (var page in pagelist)
                {
                    if (fi) fi = false; // index page
                    else
                    {
                        NewsItem item = _getNewsItem(page);
                        if (item != null)
                        {
                            ret.Add(item);
                            item.NewsItemID = page; // have to set it after, overwrote it with 1
                        }
                        else RemoveList.Add(page);
                    }
                }
                // Sorting by Ticks in ascending order gives the returned order. The NewsItemID set
                // above carries each item's slot through the sort.
                ret.Sort((NewsItem a, NewsItem b) => a.Ticks.CompareTo(b.Ticks));
                pagelist = new int[ret.Count];
                for (int i = 0; i < ret.Count; i++)
                    pagelist[i] = ret[i].NewsItemID;

                return pagelist;
            }
            finally
            {
                FileLock.ExitReadLock();
                if (RemoveList.Count > 0)
                {
                    FileLock.EnterWriteLock();
                    try
                    {
                        foreach (var item in RemoveList)
                        {
                            RemoveEmptyNewsItem(item, true);
                        }
                    }
                    finally
                    {
                        FileLock.ExitWriteLock();
                    }
                }
            }
        }

        /// <summary>
        /// Checks to see if the item already exists if the values are the same, doesn't do anything.  If it exists, adds or removes extensions.
        /// if it is new, adds it to the NodID and the DateTime index and also adds it to the symbol list if it doesn't exist
        /// </summary>
        /// <param name="timestamp"></param>
        /// <param name="title"></param>
        /// <param name="source"></param>
        /// <param name="theURL"></param>
        /// <param name="Symbols"></param>
        public void AddNewsItem(DateTime timestamp, DateTime received, string title, string source, string theURL, IEnumerable<string> Symbols, NewsFlags flags = NewsFlags.None)
        {
            // Stores a news item, or updates an existing one found by hash, and keeps the date,
            // hash and page indexes and the symbol index in step. It then writes the record and
            // its extension chain and notifies subscribers. Blank titles and items older than
            // NumDaysToKeep days are dropped before any lock is taken. All file and index work
            // happens under the write lock, and the event is raised after it is released.
            if (!IsOpen) return;
            StringBuilder sb = null;
            if (string.IsNullOrEmpty(title)) return;
            if (MTLogging.Level(100)) Trace.WriteLine($"SNEWS-Adding: ts={timestamp} rcvd={received} title={title ?? ""} source={source ?? ""} Symbols={(Symbols==null ? "": string.Join("|", Symbols))} flags={flags} url={theURL ?? ""}", "~INF~");
            if (MTLogging.Level(100))
            {
                sb = new StringBuilder("ADDNEWSITEM:");
            }


            List<string> syms = null;
            if (Symbols == null)
            {
                syms = new List<string>();
            }
            else
            {
                syms = Symbols.ToList();
            }
            // A title ending in '>' followed by capital letters adds those letters as a symbol
            // when the match is under 9 characters, so "... >ABC" adds ABC.
            Match m = Regex.Match(title, ">[A-Z]+$");
            if (m.Success && m.Length < 9)
            {
                syms.Add(m.Value.Substring(1));
            }
            // Capitals in parentheses are added as symbols, so "Deal (ABC) and (XYZ)" adds ABC and
            // XYZ. Only the first match's length is checked against 10.
            m = Regex.Match(title, @"\([A-Z^\)]+\)");
            if (m.Success && m.Length < 10)    // MAR11 CHANGE INCREASE LENGTH TO 9 FOR ETFS
            {
                do
                {
                    syms.Add(m.Value.Substring(1, m.Value.Length - 2));
                    m = m.NextMatch();
                } while (m.Success);
            }
            syms = syms.Distinct().ToList();



            NewsItem Item = new NewsItem(timestamp, received, title, source, theURL, flags);
            List<string> syms2notify = new List<string>();
            List<NewsItemExtra> Extras = null;
            // add the first URL in the length of the object
            string text = Item.FullString;
            if (string.IsNullOrWhiteSpace(text))
            {
                text = "";
            }
            // Text beyond NewsFileItem.URLMainSize goes to extension records, one for each
            // URLExtraSize characters of the rest. If those sizes were 200 and 100, a
            // 450-character text would leave 250 characters and need 3 extras.
            if (text.Length > NewsFileItem.URLMainSize)
            {
                Extras = new List<NewsItemExtra>();
                text = text.Remove(0, NewsFileItem.URLMainSize);
                while (text.Length > 0)
                {
                    NewsItemExtra ext = new NewsItemExtra();
                    ext.URL = text;
                    text = text.Remove(0, Math.Min(NewsFileItem.URLExtraSize, text.Length));
                    Extras.Add(ext);
                }
            }

            char[] strsep = new char[] { SNewsOLD.SYMBOL_SEPARATOR };
            string leftover = "";
            // Items that are not newer than NumDaysToKeep days before the synced clock are not
            // stored at all. After this check, newissuenew is always true.
            bool newissuenew = timestamp > MTUtil.UtcNowSynced.AddDays(-1 * NumDaysToKeep);
            if (!newissuenew)
                return;
            bool newsubs = true;
            bool corrupt = false;
            int Nodeid = 0;
            FileLock.EnterWriteLock();
            try
            {
                // The file grows once fewer than 10 free slots remain. At Capacity 11000, that
                // happens when TotalItems reaches 10991.
                if (TotalItems > Capacity - 10)
                    GrowTheFile();
                // A non-negative result means an item with the same hash is already stored. A
                // negative result is taken below as the complement of the insertion point.
                int inst = HashIndex.Find(Item.Hash);
                bool exttest = false;
                if (inst >= 0)
                {
                    Nodeid = HashIndex.GetIndex(inst);
                    if (MTLogging.Level(100)) sb.AppendFormat("exists: {0} ", Nodeid);
                    // it exists - only update the timestamp
                    Item = _getNewsItem(Nodeid);
                    if (Item == null) // We got bad data excepton:
                    {
                        RemoveEmptyNewsItem(Nodeid, true);
                        return;
                    }
                    // A Symbols array with no 0 has no room for another ID, so the update is
                    // abandoned.
                    if (Array.IndexOf(Item.Symbols, 0) == -1) {
                        //hmm, shouldn't happen, but then our symbollist is full!, cant go back futher
                        return;
                    }

                    // newsubs records whether the date changed, and exttest below records whether
                    // the URL and extension layout are unchanged.
                    if (Item.TimeStamp == timestamp)
                        newsubs = false;
                    else
                        Item.TimeStamp = timestamp;

                    if (Item.URL == theURL && Item.ExtensionItem == -1 && (Extras == null || Extras.Count == 0))
                    {
                        exttest = true;
                    }
                    else
                        Item.URL = theURL;

                    // Unless the URL and extensions are unchanged and the date is the same, the
                    // old extension chain is freed so that new extensions can be written. This
                    // block also sets newsubs to false, so after it an existing item keeps its
                    // date index entry and raises no change event.
                    if (!exttest || newsubs)
                    {
                        // mark the old ones as removed
                        RemoveNewsItem(Nodeid, true, sb);
                        Item.ExtensionItem = -1;        // off
                        newsubs = false;        // add all the symbols now
                    }
                    if (newsubs)
                        DateTimeIndex.Delete(Item.Ticks, Nodeid);
                }
                else
                {
                    // For a new item, ~inst turns the negative Find result into the hash insertion
                    // position, and the first free slot becomes the item's slot. Its bit is saved
                    // at once.
                    inst = ~inst;    // bitwise complement -> index of bit larger than
                    Nodeid = FilledIndex.FindFirstZero();
                    if (MTLogging.Level(100)) sb.AppendFormat("isnew: {0} ", Nodeid);
                    Item.NewsItemID = Nodeid;
                    if (inst == -1 && TotalItems == 0) inst = 0;
                    TotalItems++;
                    HashIndex.Insert(inst, Item.Hash, Nodeid);  // index changes every time we insert!
                    FilledIndex[Nodeid] = true;
                    SaveHeader(false, Nodeid);
                }
                if (newsubs)
                {
                    // The new date entry goes in at Find's position, or at the complement of a
                    // negative result, which keeps the index in order.
                    inst = DateTimeIndex.Find(Item.Ticks);
                    if (inst < 0)
                        inst = ~inst;    // bitwise complement -> index of bit larger than inst
                    DateTimeIndex.Insert(inst, Item.Ticks, Nodeid);
                }

                //NOW DEAL WITH SYMBOL INDEXES
                int symarindx = Array.IndexOf(Item.Symbols, 0);

                // now add the symbols
                foreach (var sym in syms)
                {
                    // Empty names are skipped, so they never enter the symbol list.
                    if (string.IsNullOrEmpty(sym)) continue;

                    bool extnewvalue, mustinsert;
                    SymbolIndexItem symitem;
                    int extind;
                    // found is a position in the sorted symbol list. A negative value means the
                    // symbol is new, and ~found is where it is inserted.
                    int found = SymbolIndex.FindSymbolPosition(sym);
                    int stamppos;
                    if (found < 0)
                    {
                        found = ~found;
                        // AddToSymList returns the character position where the stored string
                        // changed. Everything from there onward shifts, so leftover takes the
                        // whole tail of StringToStore to be rewritten into the records.
                        if (newissuenew)
                            stamppos = SymbolIndex.AddToSymList(found, sym, SymbolIDIndex.TickToStamp(Item.Ticks));
                        else
                            stamppos = SymbolIndex.AddToSymList(found, sym, 0);
                        // need to get the STAMPED position or negative 1 if the symbol is old
                        leftover = SymbolIndex.StringToStore.Substring(stamppos);
                        syms2notify.Add(sym);
                    }
                    else
                    {
                        // When the date did not change, a known symbol only has its ID added to
                        // the item's list, if it is missing and there is room among the 20
                        // entries. Its stored timestamp is left alone.
                        if (newsubs == false || !newissuenew)
                        {
                            // invalid to update same timestamp. not a new record
                            
                            int symidpos = SymbolIndex.GetIndexForSymbolIndexPos(found);
                            int indarrayi = Array.IndexOf(Item.Symbols, symidpos);
                            if (indarrayi == -1 && symarindx < 20)
                                Item.Symbols[symarindx++] = SymbolIndex.GetIndexForSymbolIndexPos(found);

                            continue;
                        }
                        // When the date changed, the symbol's stamp is updated in place, and only
                        // the stamp's stamplength characters need writing back.
                        stamppos = SymbolIndex.UpdateTimestampInSymbolList(found, SymbolIDIndex.TickToStamp(Item.Ticks));
                        if (stamppos > -1)
                        {
                            // if the extension is >9 then last_record would be the WRONG VALUE BECAUSE IT's locally modified and not the global
                            leftover = SymbolIndex.StringToStore.Substring(stamppos, SymbolIDIndex.stamplength);
                            
                        }   // we'll resolve this later
                        syms2notify.Add(sym);

                    }

                    int symid = SymbolIndex.GetIndexForSymbolIndexPos(found);
                    
                    // The item keeps at most 20 symbol IDs, each added once, filling the first
                    // free entries.
                    int itemsympos = Array.IndexOf(Item.Symbols, symid);
                    if (itemsympos == -1 && symarindx > -1 && symarindx < 20)
                    {
                        Item.Symbols[symarindx] = SymbolIndex.GetIndexForSymbolIndexPos(found);
                        symarindx++;
                    }

                    mustinsert = false;
                    // extnewvalue means a same-length overwrite of a stamp; otherwise the text is
                    // appended, as after AddToSymList. extind is the symbol index record that
                    // holds stamppos. mustinsert is set when that record is one past the last, so
                    // nothing can be read from it.
                    extnewvalue = leftover.Length == SymbolIDIndex.stamplength;
                    extind = stamppos / NewsFileItem.SymbolIndexExtraSize;
                    mustinsert = extind == SymbolIndexRecords.Count;    // it's ADDING A NEW RECORD, so we can't access it with FirstZeroFill
                    // Each pass writes as much of leftover as fits in record extind, starting at
                    // offset addat, then moves to the next record. If SymbolIndexExtraSize were
                    // 500, with stamppos 1490 and 30 characters left, 10 characters would go into
                    // record 2 at offset 490 and 20 into record 3 at offset 0.
                    while (leftover.Length > 0)
                    {
                        symitem = new SymbolIndexItem();
                        if(!mustinsert) GetNewsFileItem(SymbolIndexRecords[extind], symitem);
                        int addat = stamppos - (extind * NewsFileItem.SymbolIndexExtraSize);
                        int addlen = Math.Min(leftover.Length, NewsFileItem.SymbolIndexExtraSize - addat);
                        try
                        {
                            if (extnewvalue)
                            {
                                // the identical position gets a rewrite (add at existing position) 
                                StringBuilder newstr = new StringBuilder(symitem.Str);
                                newstr.Remove(addat, addlen);
                                newstr.Insert(addat, leftover.Substring(0, addlen));
                                leftover = leftover.Remove(0, addlen);
                                stamppos += addlen;
                                symitem.Str = newstr.ToString();
                            }
                            else
                            {
                                // In append mode, when text remains or the record being written is
                                // one past the known list, a free slot is taken for a new record.
                                // That slot is marked filled, counted, saved and added to
                                // SymbolIndexRecords.
                                symitem.Str += leftover.Substring(0, addlen);
                                leftover = leftover.Remove(0, addlen);
                                stamppos += addlen;
                                int nw = -1;
                                
                                // OK so now we are trying to do something tricky - if we APPENDED TO A ZERO LENGTH STRING then
                                // that probably means we already have an empty LAST INDEXES record so don't add an extra - we're at FindFirstZero
                                if (leftover.Length > 0 || extind == SymbolIndexRecords.Count)
                                {
                                    nw = FilledIndex.FindFirstZero();
                                    FilledIndex[nw] = true;
                                    // When nothing remains and the new slot extends the list, the
                                    // link to it is written into the previous record. Otherwise
                                    // the record being written links to the new slot.
                                    if (leftover.Length == 0 && extind == SymbolIndexRecords.Count)
                                    {
                                        if (extind > 0)
                                        {
                                            SymbolIndexItem lastitem = new SymbolIndexItem();
                                            GetNewsFileItem(SymbolIndexRecords[extind - 1], lastitem);
                                            lastitem.ExtensionItem = nw;
                                            WriteNewsFileItem(SymbolIndexRecords[extind - 1], lastitem);
                                        }
                                    }
                                    else
                                        symitem.ExtensionItem = nw;    // on the item LEFTOVER
                                    TotalItems++;
                                    SaveHeader(false, nw);
                                    SymbolIndexRecords.Add(nw);
                                    //UPDATE OUR NEW LAST
                                    mustinsert = true;
                                }
                                if (nw != -1) LastSymbolIndexRecord = nw;
                            }
                            // The record is written even when an overwrite changed only a stamp. A
                            // failure here is logged, and the loop continues with the next record.
                            WriteNewsFileItem(SymbolIndexRecords[extind], symitem);
                        }
                        catch (Exception e)
                        {
                            MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Alert, MTErrorObj.Actions.Display, $"SNEWS.AddNewsItem - ERROR. addat={addat}, addlen{addlen}. {e.ToString()}", null, e, "SNEWS");
                        }
                        extind++;
                    }
                }

                // UPDATE THE SYMBOLPAGES INDEX - this is symbol id (not pos)
                // doesn't update the pages until afterwards in case we ran out of space and had to grow the file
                foreach (var symm in Item.Symbols)
                {
                    // Page lists are updated only after all symbol IDs are set, reading the
                    // zero-terminated Symbols list.
                    if (symm == 0) break;
                    SymbolPageIndex.AddPage(symm, Nodeid);
                }
                // The slot for the first extension is taken before the root is written, so that
                // the root can store its ExtensionItem link.
                int xnodeid = -1;
                if (Extras != null && Extras.Count > 0)
                {
                    xnodeid = FilledIndex.FindFirstZero();
                    FilledIndex[xnodeid] = true;
                    TotalItems++;
                    if (MTLogging.Level(100)) sb.AppendFormat("new extras: {0} ", xnodeid);
                    SaveHeader(false, xnodeid);
                    Item.ExtensionItem = xnodeid;

                }
                else
                {
                    if (MTLogging.Level(100)) sb.AppendFormat("no new extras ");
                }
                WriteNewsFileItem(Nodeid, Item);

                int extid = -1;
                // now add the extention items in sequence
                if (Extras != null && Extras.Count > 0)
                {

                    // Each extension except the last takes the next free slot and links to it, and
                    // the last links to -1. With three extras and a first slot x, extra 0 goes to
                    // x linking to e1, extra 1 goes to e1 linking to e2, and extra 2 goes to e2
                    // linking to -1.
                    for (int i = 0; i < Extras.Count; i++)
                    {
                        if (i < Extras.Count - 1)
                        {
                            extid = FilledIndex.FindFirstZero();
                            FilledIndex[extid] = true;
                            TotalItems++;
                            if (MTLogging.Level(100)) sb.AppendFormat("{0} ", extid);
                            SaveHeader(false, extid);
                        }
                        else
                            extid = -1;
                        Extras[i].ExtensionItem = extid;
                        WriteNewsFileItem(xnodeid, Extras[i]);
                        xnodeid = extid;
                    }
                }
            }
            catch (System.UnauthorizedAccessException e)
            {
                // An access failure on the mapping is treated as a corrupt file, and the store is
                // replaced once the lock is released.
                MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Display | MTErrorObj.Actions.Abort, null, null, e, "SNEWS");
                MTError.AddError(MTErrorObj.ErrorTypes.File, MTErrorObj.Severities.Critical, MTErrorObj.Actions.Exit, "The news data file (SNEWS.BIN) is corrupted.", null, null, "SNEWS");
                corrupt = true;
            }
            finally
            {

                if (HashIndex.Count != DateTimeIndex.Count)
                    Trace.WriteLine($"On additem, HashIndex.Count={HashIndex.Count}, DTIndex={DateTimeIndex.Count}");
                FileLock.ExitWriteLock();
                // CloseMMF takes the write lock, so the recovery can run only after this method
                // has released it. CreateMMF then starts a file with INITIAL_CAPACITY slots.
                if (corrupt)
                {
                    CloseMMF();
                    CreateMMF(null, INITIAL_CAPACITY);
                }
            }
            // Subscribers to *ALL* are always included. The event carries the item's timestamp and
            // slot, and is raised only while newsubs is still true, which holds only for new
            // items.
            syms2notify.Add("*ALL*");
            if (newsubs)
                OnNewsChanged(syms2notify, timestamp, Nodeid);


            if (MTLogging.Level(100)) Trace.WriteLine(sb.ToString());
            sb = null;
        }



        #endregion

        #region Disposing
        /// <summary>
        /// The finalizer clears Current and closes the file, which saves the header and indexes.
        /// </summary>
        ~SNewsOLD()
        {
            _current = null;
            Dispose(false);
        }

        /// <summary>
        /// FileLock is disposed after CloseMMF, which still needs it. A later locked call then
        /// throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            FileLock.Dispose();
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if(IsOpen)
                CloseMMF();
        }
        #endregion

        /// <summary>
        /// Returns null for a closed store, a blank or unknown symbol, or a stored timestamp of
        /// exactly one second's worth of ticks, which is taken to mean no date.
        /// </summary>
        public DateTime? GetLastNewsDateForSymbol(string symbol)
        {
            if (!IsOpen) return null;
            if (string.IsNullOrWhiteSpace(symbol)) return null;
            FileLock.EnterReadLock();
            try
            {
                int found = SymbolIndex.FindSymbolPosition(symbol);
                if (found < 0) return null;
                DateTime ret = SymbolIndex.GetTimestampForSymbolIndexPos(found);
                if (ret.Ticks == TimeSpan.TicksPerSecond) return null;
                return ret;
            }
            finally
            {
                FileLock.ExitReadLock();
            }
        }

        public delegate void GotNewNewsItem(NewsItem item);

        /// <summary>
        /// If send events for the '*ALL*' subscription, the symbol will be '*ALL*' for easy filtering
        /// </summary>
        Dictionary<string, NewsSubscription> _newsChangedNotifyList = new Dictionary<string, NewsSubscription>();
        /// <summary>
        /// Holds the handlers for one subscription key, where a key is a symbol or *ALL*.
        /// </summary>
        private class NewsSubscription
        {
            public event NewsChangedEventHandler NewsChanged;
            internal virtual void OnNewsChanged(object sender, NewsChangedEventArgs args)
            {
                NewsChanged?.Invoke(sender, args);
            }
        }


        /// <summary>
        /// Subscribe to news for the given symbols
        /// </summary>
        /// <param name="handler"></param>
        public void Subscribe(string Symbols, NewsChangedEventHandler handler)
        {
            // Subscribe and the string form of Unsubscribe both split on SYMBOL_SEPARATOR.
            List<string> slst = Symbols.Split(SYMBOL_SEPARATOR).ToList();
            Subscribe(slst, handler);
        }
        /// <summary>
        /// Handlers are added per symbol under the write lock, and an entry is created on first
        /// use. A handler added twice for the same symbol is called twice.
        /// </summary>
        public void Subscribe(List<string> SymbolList, NewsChangedEventHandler handler)
        {

            FileLock.EnterWriteLock();
            try
            {
                foreach (string sym in SymbolList)
                {
                    NewsSubscription events;
                    if (!_newsChangedNotifyList.TryGetValue(sym, out events))
                    {
                        events = new NewsSubscription();
                        _newsChangedNotifyList.Add(sym, events);
                    }
                    events.NewsChanged += handler;
                }
            }
            finally
            {
                FileLock.ExitWriteLock();
            }
        }
        public void Unsubscribe(string Symbols, NewsChangedEventHandler handler)
        {
            List<string> slst = Symbols.Split(SYMBOL_SEPARATOR).ToList();
            Unsubscribe(slst, handler);
        }
        /// <summary>
        /// Symbols without an entry are ignored, and entries left with no handlers stay in the
        /// table.
        /// </summary>
        public void Unsubscribe(List<string> SymbolList, NewsChangedEventHandler handler)
        {

            FileLock.EnterWriteLock();
            try
            {
                foreach (string sym in SymbolList)
                {
                    NewsSubscription events;
                    if (_newsChangedNotifyList.TryGetValue(sym, out events))
                    {
                        events.NewsChanged -= handler;
                    }
                }
            }
            finally
            {
                FileLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Removes one registration of the handler from every key, working over a copy of the key
        /// list.
        /// </summary>
        public void Unsubscribe(NewsChangedEventHandler handler)
        {
            FileLock.EnterWriteLock();
            try
            {
                foreach (string key in _newsChangedNotifyList.Keys.ToList())
                {
                    _newsChangedNotifyList[key].NewsChanged -= handler;
                }
            }
            finally
            {
                FileLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Raised at the start of every OpenMMF call, before the file name is checked.
        /// </summary>
        public event EventHandler BeforeOpenMMF;
        private void OnBeforeOpenMMF()
        {
            BeforeOpenMMF?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Subscriptions are collected under the write lock and invoked after it is released, so a
        /// handler can call back into this store without a re-entry error on FileLock. Each matched
        /// symbol gets its own event args with ValueChangeType.ADD, including for removals and read
        /// changes.
        /// </summary>
        private void OnNewsChanged(IEnumerable<string> SymbolList, DateTime DT, int newsItemID)
        {
            // first get the newschanged event subscription - that has the eventhandler in it
            List<NewsSubscription> subs = new List<NewsSubscription>();
            List<string> subssym = new List<string>();
            FileLock.EnterWriteLock();
            try
            {
                foreach (string symbol in SymbolList)
                {
                    NewsSubscription events;
                    if (_newsChangedNotifyList.TryGetValue(symbol, out events))
                    {
                        subs.Add(events);
                        subssym.Add(symbol);
                    }
                }
            }
            finally
            {
                FileLock.ExitWriteLock();
            }
            // got a copy of the list of subscriptions
            for (int i = 0; i < subs.Count; i++)
            {
                subs[i].OnNewsChanged(this, new NewsChangedEventArgs(subssym[i], ValueChangeType.ADD, DT, newsItemID));
            }
        }
        /// <summary>
        /// Maps the symbol IDs to names, then notifies through the overload that takes names.
        /// </summary>
        private void OnNewsChanged(int[] Symbols, DateTime DT, int newsItemID)
        {
            List<string> slist = GetSymbolListForNewsItem(Symbols);
            OnNewsChanged(slist, DT, newsItemID);
        }

        /// <summary>
        /// Takes the read lock, so it must not be called while FileLock is already held.
        /// </summary>
        public List<string> GetSymbolListForNewsItem(int[] Symbols)
        {
            // so this one is the INDEX in the string list of the SymbolIndex FIRST from there
            List<string> ret = new List<string>();
            FileLock.EnterReadLock();
            try
            {
                foreach (int i in Symbols)
                {
                    string sym = SymbolIndex.GetSymbolFromIndex(i);
                    if (sym != null) ret.Add(sym);
                }
            }
            finally
            {
                FileLock.ExitReadLock();
            }
            return ret;
        }
    }
    #endregion
}
