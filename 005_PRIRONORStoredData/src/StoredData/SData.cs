using System;
using System.IO;
using System.IO.MemoryMappedFiles;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// The quote store, kept in a memory-mapped file (SDATA.BIN). The file starts with a small
	/// header: the file version and the number of records.
	/// </summary>
	public class SData
	{
		#region Vars
		private const int CurrentFileVersion = 1;
		private const int HeaderSize = sizeof(int) * 2;
		private MemoryMappedFile MMF;
		private string _mmfFileName;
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
		/// Maps the file, creating it with an empty header when it is missing or of another
		/// version. Does nothing when the store is already open.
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

			MMF = MemoryMappedFile.CreateFromFile(MMFFileName, FileMode.Open, MMF_NAME, 0);
			Current = this;
		}

		private int ReadFileVersion()
		{
			if (!File.Exists(MMFFileName) || new FileInfo(MMFFileName).Length < HeaderSize)
				return -1;
			using (BinaryReader reader = new BinaryReader(File.OpenRead(MMFFileName)))
				return reader.ReadInt32();
		}

		public void Close()
		{
			if (MMF == null)
				return;
			MMF.Dispose();
			MMF = null;
		}
	}
}
