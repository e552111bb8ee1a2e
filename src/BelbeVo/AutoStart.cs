/*
 * Turns start at logon on or off through one value under the current user's Run key. That value's
 * command line is the quoted executable path followed by the parameters held by the shared Current
 * instance.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BelbeVo
{
	/// <summary>
	/// Starts the program, with its parameters, when the user logs on: the per-user Run key.
	/// </summary>
	public class AutoStart
	{
		private const string runKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
		private const string entryName = "EltaRex";
		private static AutoStart current = new AutoStart();
		private string commandlineParameters = string.Empty;

		public static AutoStart Current
		{
			get { return current; }
		}

		public string CommandlineParameters
		{
			get { return commandlineParameters; }
			set { commandlineParameters = value; }
		}

		public bool EnabledThroughStartupMenu
		{
			get
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey(runKey);
				return key != null && key.GetValue(entryName) != null;
			}
			set
			{
				RegistryKey key = Registry.CurrentUser.CreateSubKey(runKey);
				if (value)
				{
					// The quotes keep a path with spaces as one argument. The parameters are read
					// only here, so set them before enabling.
					key.SetValue(entryName, "\"" + Application.ExecutablePath + "\" " + commandlineParameters);
				}
				else
				{
					// Passing false means a value that is already missing raises no error.
					key.DeleteValue(entryName, false);
				}
				key.Close();
			}
		}
	}
}
