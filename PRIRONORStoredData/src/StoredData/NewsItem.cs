using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PRIRONOR.Shared;

namespace PRIRONOR.StoredData
{
    public class NewsItem : NewsFileItem
    {
        // This section is all the stored items.

        public int[] Symbols = new int[20];   // Indices to the MT4's in-memory symbol list.
        private string _SymbolsStr;
        private string _title, _source, _url;
        private long _fetched, _timeStamp, _hash;
        private byte[] _ComboString = new byte[332];
        private const string ComboSeparator = "\u0007";

        public NewsFlags Flags;    
        public int NewsItemID;
        //The above section is all that is stored.

        public string SymbolsStrForDisplay => _SymbolsStr?.Replace("|",",") ?? "";

        /// <summary> Retrives industry standard symbol strings sparated by "|", i.e. "COST|SPY|USDJPY". </summary> 
        public string SymbolsStr
        {
            get
            {
                if (UseOldSNews)
                    return SNewsOLD.Current.GetSymbolListString(Symbols);
                else
                {
                    // Null is reported as "" so callers can split it safely.
                    if (String.IsNullOrEmpty(_SymbolsStr))
                    {
                        return "";
                    }
                    return _SymbolsStr;
                }
            }
            set
            {
                _SymbolsStr = value;
            }
        }

        public string SymbolsDisplay => _SymbolsStr?.Replace("|", ",") ?? "";

        public List<string> SymbolsList
        {
            get
            {
                if (UseOldSNews)
                    return SNewsOLD.Current.GetSymbolList(Symbols);
                else
                    return SymbolsStr.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
        }

        public List<MTSymbol> MTSymbolList
        {
            get
            {
                if (UseOldSNews)
                    return SNewsOLD.Current.GetMTSymbolList(Symbols);
                else
                {
                    List<string> listOfSymbols = SymbolsList;
                    
                    List<MTSymbol> mySymbols = new List<MTSymbol>(SymbolsList.Count);
                    // Blank entries are skipped so no MTSymbol is built from whitespace.
                    foreach (string sym in listOfSymbols)
                        if (!string.IsNullOrWhiteSpace(sym))
                            mySymbols.Add(new MTSymbol(sym));

                    return mySymbols;
                }
            }
        }

    // Things are set this way so that Hash is always correct.  Don't change them!

        public String Title    { get { return _title;   } set { _title   = value; _hash = -1; } }
        public String Source   { get { return _source;  } set { _source  = value; _hash = -1; } }
        public string URL      { get { return _url;     } set { _url     = value; _hash = -1; } }
        /// <summary>
        /// Fetched is not part of the hash, so setting it leaves _hash alone.
        /// </summary>
        public DateTime Fetched{ get { return new DateTime(_fetched);   } set { _fetched = value.Ticks; } }
        public DateTime TimeStamp { get { return new DateTime(_timeStamp); } set { _timeStamp = value.Ticks; _hash = -1;  } }
        public long Ticks { get { return _timeStamp; } set { _timeStamp = value; _hash = -1; } }
        public bool IsRead { get { return (Flags & NewsFlags.Read) != 0; } set 
            {
                var oldFlags = Flags;

                if (value == false)
                    Flags &= ~NewsFlags.Read;
                else
                    Flags |= NewsFlags.Read;

                // Saving happens only when the Read bit actually changed and the item has an ID.
                // Items built with the data constructor have ID 0 and are not written.
                if (NewsItemID != 0   && Flags != oldFlags)
                {
                    if (UseOldSNews)
                        SNewsOLD.Current.WriteNewsFileItem(NewsItemID, this);
                    else
                    {
                        SNews.Current.StoreNewsItem(this, null, true, true, true);
                        SNews.Current.OnNewsChanged(this);
                    }
                }
        }
}
        public long Hash
        {
            // Recomputed on every read, so it always reflects the current title, source and
            // timestamp.
            get
            {
                CalcHash();
                return _hash;
            }
        }

        public string SelfSummary 
        {
            get 
            {
                // A URL like "SELF::x::Summary" yields "Summary". Any other URL, or one with no
                // second "::", falls back to the title.
                if (!string.IsNullOrWhiteSpace(URL) && URL.Contains("SELF::"))
                {
                    string str = URL.SubstringAfter("SELF::");
                    if (str.Contains("::"))
                        return str.SubstringAfter("::");
                }
                return Title ;
            }
        }

        public bool UseOldSNews = false; // In-memory flag only

        /// <summary> Calcs this._hash </summary>
        private void CalcHash()
        {
            // The hash buckets the timestamp so near-identical copies of a headline match:
            // 10-minute buckets for "Stockwatch", whole days for other sources. Example: items at
            // 09:01 and 09:08 on one day share a Stockwatch bucket, while 09:08 and 09:12 do not.
            if (String.Compare(Source, "Stockwatch") == 0)
                _hash = Title.MyStringHash() + Source.MyStringHash() * 2 + _timeStamp / (DateTime.TicksPerMinute * 10) * 3;
            else
                _hash = Title.MyStringHash() + Source.MyStringHash() * 2 + _timeStamp / (DateTime.TicksPerDay ) * 3;
        }

        public NewsItem() // Empty
            : base()
        {
            _hash = -1;
            ItemType = NewsItemType.FirstRecord;
        }

        /// <summary> Constructor with data. </summary>
        public NewsItem(DateTime timestamp, DateTime received, string title, string source, string theURL, NewsFlags flags = NewsFlags.None)
            : this()
        {
            _timeStamp = timestamp.Ticks;
            _fetched = received.Ticks;
            this.Title = title;
            this.Source = source;
            this.URL = theURL;
            this.Flags = flags;
            NewsItemID = 0;
            // The fields are all assigned before this, so the hash covers the final values.
            CalcHash();
        }

        public string FullString
        {
            get
            {
                StringBuilder bld = new StringBuilder();
                bld
                    .Append(Title).Append(ComboSeparator)
                    .Append(Source).Append(ComboSeparator)
                    .Append(URL);
                return bld.ToString();
            }
            set
            {
                _hash = -1;
                string[] data = value.Split(new[] { ComboSeparator }, StringSplitOptions.None);
                if (data.Length > 0)
                    Title = data[0];
                else
                    Title = "";
                if (data.Length > 1)
                    Source= data[1];
                else
                    Source = "";
                if (data.Length > 2)
                    URL= data[2];
                else
                    URL = "";
            }
        }

        public override void ToStream(BinaryWriter writer)
        {
            _hash = -1;
            // Field order here must match FromStreamTheRest: ItemType and ExtensionItem, then two
            // tick values, 20 symbol ints, flags, ID and the 332-byte combo buffer.
            writer.Write((byte)ItemType);
            writer.Write(ExtensionItem);
            writer.Write(_timeStamp);
            writer.Write(_fetched);
            foreach (var bl in Symbols)
                writer.Write(bl);
            writer.Write((int)this.Flags);
            writer.Write(NewsItemID);
            // Title, source and URL go out as one UTF-8 string in the fixed-size buffer, so the
            // record length stays constant.
            StringToUTF8Bytes(FullString, ref _ComboString);
            writer.Write(_ComboString);
        }

        public override void FromStreamTheRest(BinaryReader reader)
        {
            _hash = -1;
            _timeStamp = reader.ReadInt64();
            _fetched = reader.ReadInt64();
            for (int ii = 0; ii < Symbols.Length; ++ii)
                Symbols[ii] = reader.ReadInt32();
            Flags = (NewsFlags)reader.ReadInt32();
            NewsItemID = reader.ReadInt32();
            reader.Read(_ComboString, 0, _ComboString.Length);
            reader.ReadBytes(31);
        }
        public string ComboString
        {
            get
            {
                // The stored buffer is fixed-size, so padding is trimmed off before use.
                return Encoding.UTF8.GetString(_ComboString).Trim(trimchars);
            }
        }
    }
}
