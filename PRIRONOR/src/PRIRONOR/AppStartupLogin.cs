/*
 * A login dialog that exposes its fields through IAppLogin properties, whose setters turn null
 * into empty text. LoginType stays Password unless a sign-in button is clicked. Such a click sets
 * LoginType and closes the dialog with OK, the same result the Login button gives, so the caller
 * reads LoginType afterwards to tell them apart.
 */
using System;
using System.Windows.Forms;

namespace PRIRONOR
{
	/// <summary>
	/// The login window shown when the program starts: username and password, or sign-in with
	/// Google or Apple.
	/// </summary>
	public partial class AppStartupLogin : Form, IAppLogin
	{
		public AppStartupLogin()
		{
			InitializeComponent();
		}

		public string Username
		{
			get => txtUsername.Text;
			set => txtUsername.Text = value ?? "";
		}

		public string Password
		{
			get => txtPassword.Text;
			set => txtPassword.Text = value ?? "";
		}

		public bool RememberPassword
		{
			get => chkRememberPassword.Checked;
			set => chkRememberPassword.Checked = value;
		}

		public string Error
		{
			set
			{
				lblError.Text = value ?? "";
				// Null or empty text hides the error label rather than leaving an empty red area.
				lblError.Visible = !string.IsNullOrEmpty(value);
			}
		}

		public LoginType LoginType { get; private set; } = LoginType.Password;

		private void btnGoogle_Click(object sender, EventArgs e)
		{
			LoginType = LoginType.Google;
			DialogResult = DialogResult.OK;
		}

		private void btnApple_Click(object sender, EventArgs e)
		{
			LoginType = LoginType.Apple;
			DialogResult = DialogResult.OK;
		}
	}
}
