/*
 * Writes settings through the static registry properties, reads the raw values back from the
 * current user's settings key, and checks that each differs from its plain text yet decrypts to it
 * with GCrypt. A second test checks that the first expiry given to the licence is kept.
 */
using System;
using Microsoft.Win32;
using BelbeVo.Settings;
using BelbeVo.Utils;
using Xunit;

namespace BelbeVo.Tests
{
	public class SettingsTests
	{
		[Fact]
		public void SettingsAreStoredEncrypted()
		{
			// HOME must already be set to test-home when the test starts.
			Assert.Equal("test-home", Environment.GetEnvironmentVariable("HOME"));
			WelvotecRegistrySetting.Pin = "1234";
			WelvotecRegistrySetting.Password = "secret";
			WelvotecRegistrySetting.Rate = "USD";
			WelvotecRegistrySetting.CallbackState = "usehome";
			WelvotecRegistrySetting.KeepPassword = true;
			RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Welvotec\BelbeVo\settings");
			GCrypt crypt = new GCrypt("<passphrase>", "<salt>");
			// Pairs each registry value name with its plain text; KeepPassword true is stored as
			// the text True.
			string[,] stored = { { "pin", "1234" }, { "pwd", "secret" }, { "r", "USD" }, { "cbs", "usehome" }, { "k", "True" } };
			for (int i = 0; i < stored.GetLength(0); i++)
			{
				string raw = (string)key.GetValue(stored[i, 0]);
				Assert.NotEqual(stored[i, 1], raw);
				Assert.Equal(stored[i, 1], crypt.Decrypt(raw));
			}
			Assert.Null(crypt.Decrypt("not a stored value"));
			Assert.Null(crypt.Encrypt(null));
		}

		[Fact]
		public void LicenceKeepsTheFirstExpiry()
		{
			// Removing grk, quietly if it is absent, makes the first call the one that writes the
			// licence.
			Registry.CurrentUser.CreateSubKey(@"Software\Welvotec\BelbeVo\settings").DeleteValue("grk", false);
			DateTime first = new DateTime(2027, 3, 1);
			Assert.Equal(first, Licence.createLicenceReg(first));
			Assert.Equal(first, Licence.createLicenceReg(new DateTime(2030, 1, 1)));
		}
	}
}
