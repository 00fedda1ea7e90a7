using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// The login window the account prompt shows.
	/// </summary>
	public interface IAppLogin
	{
		string Username { get; set; }
		string Password { get; set; }
		bool RememberPassword { get; set; }
		/// <summary>
		/// The error of the previous attempt, shown in the window; null or empty for none.
		/// </summary>
		string Error { set; }
		/// <summary>
		/// The way the user chose to log in.
		/// </summary>
		LoginType LoginType { get; }
		DialogResult ShowDialog();
		void Dispose();
	}
}
