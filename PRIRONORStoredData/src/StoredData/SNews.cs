using Microsoft.Data.Sqlite;
using System;
using System.IO;

namespace PRIRONOR.StoredData
{
	/// <summary>
	/// The news store, kept in an SQLite database (SNEWS.SqLite).
	/// </summary>
	public class SNews
	{
		private SqliteConnection _connection;

		/// <summary>
		/// The last store that was opened.
		/// </summary>
		public static SNews Current { get; private set; }

		public string DBFileName { get; set; }

		/// <summary>
		/// Raised first thing when Open opens the store, so the program can set DBFileName.
		/// </summary>
		public event EventHandler BeforeOpenSql;

		/// <summary>
		/// Opens the database, creating the file when it is missing. Does nothing when the store
		/// is already open.
		/// </summary>
		public void Open()
		{
			if (_connection != null)
				return;
			BeforeOpenSql?.Invoke(this, EventArgs.Empty);
			if (string.IsNullOrWhiteSpace(DBFileName))
				throw new InvalidOperationException("SNews: no DBFileName set");

			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DBFileName)));
			// No pooling, so Close really lets go of the file.
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder
			{
				DataSource = DBFileName,
				Mode = SqliteOpenMode.ReadWriteCreate,
				Pooling = false,
			};
			SqliteConnection connection = new SqliteConnection(builder.ToString());
			connection.Open();
			using (SqliteCommand command = connection.CreateCommand())
			{
				// Reading the header proves the file is an SQLite database.
				command.CommandText = "PRAGMA user_version";
				command.ExecuteScalar();
			}
			_connection = connection;
			Current = this;
		}

		public void Close()
		{
			if (_connection == null)
				return;
			_connection.Dispose();
			_connection = null;
		}
	}
}
