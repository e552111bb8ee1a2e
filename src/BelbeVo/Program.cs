using System;
using System.Windows.Forms;
using BelbeVo.Settings;

namespace BelbeVo
{
	/// <summary>
	/// The start: BelbeVo.exe PIN PASSWORD, or BelbeVo.exe -autologin with the stored account;
	/// -minimized starts hidden in the tray.
	/// </summary>
	internal class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			string status = string.Empty;
			MainForm form = Start(args, ref status);
			if (form == null)
			{
				MessageBox.Show(status, "EltaRex");
				return;
			}
			Application.Run(form);
		}

		/// <summary>
		/// Logs in with the account the arguments name and makes the main window; null and the
		/// status text when the login fails.
		/// </summary>
		internal static MainForm Start(string[] args, ref string status)
		{
			string pin = null;
			string password = null;
			bool minimized = false;
			foreach (string arg in args)
			{
				if (arg == "-autologin")
				{
					pin = WelvotecRegistrySetting.Pin;
					password = WelvotecRegistrySetting.Password;
				}
				else if (arg == "-minimized")
					minimized = true;
				else if (pin == null)
					pin = arg;
				else
					password = arg;
			}
			if (pin == null || password == null)
			{
				status = "Usage: BelbeVo.exe PIN PASSWORD [-minimized], or BelbeVo.exe -autologin [-minimized]";
				return null;
			}
			if (!WebServiceHandler.GetInstance().Login(pin, password, ref status))
				return null;

			WelvotecRegistrySetting.Pin = pin;
			WelvotecRegistrySetting.Password = password;
			return new MainForm(pin, password, minimized);
		}
	}
}
