/*
 * Keeps application settings as static properties that read and write named values through the
 * inherited registry object, caching each value in a private static string field. Most getters
 * load their value from the registry only while the cache is null, and return an empty string,
 * null, true or false when nothing is stored. Each setter writes the value, flushes the registry
 * and updates the cache. For the five registry errors it catches, a setter shows a message box
 * instead of throwing. Some values are stored as plain text, while others pass through the shared
 * crypter's Encrypt before storage and its Decrypt after reading. Boolean settings are stored as
 * the text of bool.ToString() and are compared against true.ToString().
 */
using System;
using System.Windows.Forms;
using System.Security;
using System.Collections;

using BelbeVo.Utils;

namespace BelbeVo.Settings
{
	/// <summary>
	/// This class saves/loads settings from registry.
	/// </summary>
	public class RegistrySetting : WelvotecRegistrySetting 
	{
		// This is needed for settings with "undefined" in the beginning (e.g. 'true' or 'false').
		// More than 'false'-length. When it is 'false' the setting is to be false.
		// To be shure that we solve the problem below in these methods we remember our settings.
		public static string LogMessages
		{
			// get
			get 
			{ 
				// The registry is read only while the cache is null. A missing value leaves the
				// cache null, so every later get reads the registry again until a value is stored
				// or set. If the stored value is not a string, the cast throws
				// InvalidCastException, which this getter does not catch.
				if (logMessages == null) logMessages = (string) registry.GetValue("logMessages");
				if (logMessages != null) return logMessages;
				// A missing value reads as an empty string, and that empty string is not cached.
				// Callers therefore cannot tell a setting that was never stored from one stored as
				// an empty string.
				return string.Empty;
			}
			// set
			set
			{
				// The steps run in the order write, flush, cache. If SetValue or Flush throws one
				// of the caught exceptions, the cache keeps its old value and the next get still
				// returns it.
				try 
				{
					registry.SetValue("logMessages", value);
					// Flush runs after every single value, so setting several properties in a row
					// flushes once per property.
					registry.Flush();
					logMessages = value;

				} 
				catch (ArgumentNullException) 
				{
					// ArgumentNullException derives from ArgumentException, so it must be caught
					// first; swapping the two catches makes the compiler reject the later one as
					// unreachable.
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					// Each caught exception only shows a message box, which blocks until the user
					// dismisses it. The setter then returns normally, so the caller is not told
					// the write failed. Exceptions of any other type propagate to the caller.
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Uses the same lazy read and write, flush, cache pattern as LogMessages, stored as plain
		/// text under "logSIP". Logging flags are kept as free text, not bool, so callers compare
		/// the returned string themselves.
		/// </summary>
		public static string LogSIP
		{
			// get
			get 
			{ 
				if (logSIP == null) logSIP = (string) registry.GetValue("logSIP");
				if (logSIP != null) return logSIP;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("logSIP", value);
					registry.Flush();
					logSIP = value;

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored unencrypted under "outputDev". The getter returns the stored text as is, with no
		/// check that it names a device that exists.
		/// </summary>
		public static string OutputDev
		{
			// get
			get 
			{ 
				if (outputDev == null) outputDev = (string) registry.GetValue("outputDev");
				if (outputDev != null) return outputDev;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("outputDev", value);
					registry.Flush();
					outputDev = value;

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored unencrypted under "inputDev". It follows the same caching rules as OutputDev, and
		/// the two are read and written independently.
		/// </summary>
		public static string InputDev
		{
			// get
			get 
			{ 
				if (inputDev == null) inputDev = (string) registry.GetValue("inputDev");
				if (inputDev != null) return inputDev;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("inputDev", value);
					registry.Flush();
					inputDev = value;

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored under the shorter name "inputV", not under the property's own name. Changing that
		/// string makes earlier stored volumes unreachable, and the getter would then return an
		/// empty string.
		/// </summary>
		public static string InputVolume
		{
			// get
			get 
			{ 
				// The volume is kept as text; no numeric parsing or range check happens here, so
				// callers convert and validate it.
				if (inputVolume == null) inputVolume = (string) registry.GetValue("inputV");
				if (inputVolume != null) return inputVolume;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("inputV", value);
					registry.Flush();
					inputVolume = value;

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored under "outputV". Like InputVolume, it is plain text that callers must parse.
		/// </summary>
		public static string OutputVolume
		{
			// get
			get 
			{ 
				if (outputVolume == null) outputVolume = (string) registry.GetValue("outputV");
				if (outputVolume != null) return outputVolume;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("outputV", value);
					registry.Flush();
					outputVolume = value;

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored encrypted under "RTPPort". The getter decrypts what it reads, the setter encrypts
		/// before writing, and the cache holds the plain text.
		/// </summary>
		public static string RtpStartPort
		{
			// get
			get 
			{ 
				// The raw registry value is passed to Decrypt even when it is missing, so what a
				// missing port yields depends on GCrypt.Decrypt. If Decrypt returns null, the
				// getter returns an empty string and the registry is read again next time.
				if (rtpStartPort == null) rtpStartPort = crypter.Decrypt((string) registry.GetValue("RTPPort"));
				if (rtpStartPort != null) return rtpStartPort;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					// Encrypt runs before SetValue. An exception thrown by Encrypt is therefore
					// handled only if it is one of the five caught types; otherwise it propagates
					// and nothing is written or cached.
					registry.SetValue("RTPPort", crypter.Encrypt(value));
					registry.Flush();
					rtpStartPort = value;

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored encrypted under "RtpPortLow". Nothing here keeps it at or below RtpPortHigh,
		/// because each bound is stored and cached on its own.
		/// </summary>
		public static string RtpPortLow
		{
			// get
			get 
			{ 
				if (rtpPortLow == null) rtpPortLow = crypter.Decrypt((string) registry.GetValue("RtpPortLow"));
				if (rtpPortLow != null) return rtpPortLow;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("RtpPortLow", crypter.Encrypt(value));
					registry.Flush();
					rtpPortLow = value;

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored encrypted under "RtpPortHigh". The value is text, so any ordering against
		/// RtpPortLow has to be checked after the caller parses both.
		/// </summary>
		public static string RtpPortHigh
		{
			// get
			get 
			{ 
				if (rtpPortHigh == null) rtpPortHigh = crypter.Decrypt((string) registry.GetValue("RtpPortHigh"));
				if (rtpPortHigh != null) return rtpPortHigh;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("RtpPortHigh", crypter.Encrypt(value));
					registry.Flush();
					rtpPortHigh = value;

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored encrypted under "SIPPort". It follows the same decrypt-on-read and
		/// encrypt-on-write path as the RTP port settings.
		/// </summary>
		public static string SipPort
		{
			// get
			get 
			{ 
				if (sipPort == null) sipPort = crypter.Decrypt((string) registry.GetValue("SIPPort"));
				if (sipPort != null) return sipPort;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("SIPPort", crypter.Encrypt(value));
					registry.Flush();
					sipPort = value;

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored encrypted under the one-letter name "s". The cache keeps the decrypted text, so
		/// repeated gets skip both the registry and Decrypt.
		/// </summary>
		public static string Skin
		{
			// get
			get 
			{ 
				if (skin == null) skin = (crypter.Decrypt((string) registry.GetValue("s")));
				if (skin != null) return skin;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("s", crypter.Encrypt(value));
					registry.Flush();
					skin = value;

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Defaults to true: with no stored value the cache stays null, and the getter reports the
		/// setting as enabled. Once a value is stored, only the exact text "True" keeps it enabled.
		/// For example, a stored "False" gives false, a stored "true" also gives false because
		/// Equals is case-sensitive, and no stored value gives true.
		/// </summary>
		public static bool KeyPressBeep
		{
			// get
			get 
			{
				if (beep == null) beep = crypter.Decrypt((string) registry.GetValue("beep"));
				// While nothing is stored, this getter re-reads and re-decrypts the registry on
				// every call, because a null result is never cached.
				return (beep == null || beep.Equals(true.ToString()));
			}
			// set
			set
			{
				try 
				{
					// valueText and value.ToString() give the same text, "True" or "False", so the
					// cache always holds the same text that is encrypted and stored.
					string valueText = value? true.ToString(): false.ToString();
					// Here the cache is assigned before Flush. An exception from Flush therefore
					// leaves the new value cached, and later gets return it.
					registry.SetValue("beep", crypter.Encrypt(valueText));
					beep = value.ToString();
					registry.Flush();
				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored as plain text under "autoUpdate" and defaults to true when missing. For example,
		/// no stored value gives true, and a stored "False" gives false.
		/// </summary>
		public static bool AutoUpdate
		{
			// get
			get 
			{
				if (autoUpdate == null) autoUpdate = (string) registry.GetValue("autoUpdate");
				return (autoUpdate == null || autoUpdate.Equals(true.ToString()));
			}
			// set
			set
			{
				try 
				{
					// Unlike KeyPressBeep, this text is written unencrypted, so the registry holds
					// "True" or "False" directly.
					string valueText = value? true.ToString(): false.ToString();
					registry.SetValue("autoUpdate", valueText);
					autoUpdate = value.ToString();
					registry.Flush();
				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Defaults to false: only a stored value equal to "True" enables it. No stored value and
		/// any other text both give false.
		/// </summary>
		public static bool AutoStart
		{
			// get
			get 
			{ 
				if (autostart == null) autostart = (string) registry.GetValue("autostart");
				return autostart != null && autostart.Equals(true.ToString());
			}
			// set
			set
			{
				try 
				{
					string valueText = value? true.ToString(): false.ToString();
					registry.SetValue("autostart", valueText);
					autostart = value.ToString();
					registry.Flush();
				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored as plain text under "minimizedStart" with the same false default as AutoStart. It
		/// is independent of AutoStart; neither setter changes the other.
		/// </summary>
		public static bool MinimizedStart
		{
			// get
			get 
			{
				if (minimizedStart == null) minimizedStart = (string) registry.GetValue("minimizedStart");
				return (minimizedStart != null && minimizedStart.Equals(true.ToString()));
			}
			// set
			set
			{
				try 
				{
					string valueText = value? true.ToString(): false.ToString();
					registry.SetValue("minimizedStart", valueText);
					minimizedStart = value.ToString();
					registry.Flush();
				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored encrypted under "ec" and defaults to false when missing. Only a decrypted value
		/// of "True" turns it on.
		/// </summary>
		public static bool EchoCanceling
		{
			// get
			get 
			{
				if (echoCanceling == null) echoCanceling = crypter.Decrypt((string)registry.GetValue("ec"));
				return (echoCanceling != null && echoCanceling.Equals(true.ToString()));
			}
			// set
			set
			{
				try 
				{
					string valueText = value? true.ToString(): false.ToString();
					registry.SetValue("ec", crypter.Encrypt(valueText));
					// In this setter Flush runs before the cache is updated, so a failing Flush
					// keeps the old cached value.
					registry.Flush();
					echoCanceling = value.ToString();
				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored encrypted under "sipAuth". The cache holds the decrypted text and is assigned
		/// before Flush.
		/// </summary>
		public static string SipAuth
		{
			// get
			get 
			{ 
				if (sipAuth == null) sipAuth = (crypter.Decrypt((string) registry.GetValue("sipAuth")));
				if (sipAuth != null) return sipAuth;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("sipAuth", crypter.Encrypt(value));
					sipAuth = value;
					registry.Flush();

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// The getter returns true without touching the registry or the useSipAuth cache, so a
		/// value written by the setter does not change what this property returns. The setter still
		/// encrypts the text and stores it under "useSipAuth".
		/// </summary>
		public static bool UseSipAuth
		{
			// get
			get // Forced since it has bad values sometimes!
			{
				return true;
			}
			// set
			set { try 
				 {
					 string valueText = value? true.ToString(): false.ToString();
					 registry.SetValue("useSipAuth", crypter.Encrypt(valueText));
					 useSipAuth = value.ToString();
					 registry.Flush();
				 } 
				 catch (ArgumentNullException) 
				 {
					 MessageBox.Show("Argument null.");
				 }
				 catch (ArgumentException) 
				 {
					 MessageBox.Show("Wrong argument.");
				 }
				 catch (ObjectDisposedException) 
				 {
					 MessageBox.Show("Registry closed to early?!");
				 }
				 catch (UnauthorizedAccessException) 
				 {
					 MessageBox.Show("Registry readonly.");
				 }
				 catch (SecurityException) 
				 {
					 MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				 }
			}
		}
		/// <summary>
		/// Stored encrypted under "sipProxy". Its getter and setter follow the same path as
		/// SipAuth, including caching before Flush.
		/// </summary>
		public static string SipProxy
		{
			// get
			get 
			{ 
				if (sipProxy == null) sipProxy = (crypter.Decrypt((string) registry.GetValue("sipProxy")));
				if (sipProxy != null) return sipProxy;
				return string.Empty;
			}
			// set
			set
			{
				try 
				{
					registry.SetValue("sipProxy", crypter.Encrypt(value));
					sipProxy = value;
					registry.Flush();

				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored encrypted under "ol" and defaults to true. For example, no stored value gives
		/// true, and a decrypted "False" gives false.
		/// </summary>
		public static bool UseOutlook
		{
			// get
			get 
			{
				if (useOutlook == null) useOutlook = crypter.Decrypt((string)registry.GetValue("ol"));
				return (useOutlook == null || useOutlook.Equals(true.ToString()));
			}
			// set
			set
			{
				try 
				{
					string valueText = value? true.ToString(): false.ToString();
					registry.SetValue("ol", crypter.Encrypt(valueText));
					registry.Flush();
					useOutlook = value.ToString();
				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored encrypted under "useSipProxy" and defaults to true when missing. It is separate
		/// from SipProxy, so an empty proxy string can coexist with this setting being true.
		/// </summary>
		public static bool UseSipProxy
		{
			// get
			get 
			{
				if (useSipProxy == null) useSipProxy = crypter.Decrypt((string) registry.GetValue("useSipProxy"));
				return (useSipProxy == null || useSipProxy.Equals(true.ToString()));
			}
			// set
			set
			{
				try 
				{
					string valueText = value? true.ToString(): false.ToString();
					registry.SetValue("useSipProxy", crypter.Encrypt(valueText));
					useSipProxy = value.ToString();
					registry.Flush();
				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		public static bool DisableSIP
		{
			// Returns false without reading the registry or the disableSIP cache, whatever the
			// setter last stored.
			get 
			{
				return false;  // Can now always use SIP
			}
			// The setter still encrypts and writes the flag under "disableSIP" and updates the
			// cache, even though the getter above ignores both.
			set 
			{ 
				try 
				{
					string valueText = value? true.ToString(): false.ToString();
					registry.SetValue("disableSIP", crypter.Encrypt(valueText));
					disableSIP = value.ToString();
					registry.Flush();
				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		/// <summary>
		/// Stored encrypted under "c". Unlike the other string settings, a missing value makes the
		/// getter return null rather than an empty string, so callers must handle null.
		/// </summary>
		public static string Codecs
		{
			// get
			get 
			{ 
				if (codecs == null) codecs = crypter.Decrypt((string) registry.GetValue("c"));
				if (codecs != null) return codecs;
				return null;
			}
			// set
			set
			{ 
				try 
				{
					registry.SetValue("c", crypter.Encrypt(value));
					// The cache is set before Flush, so after a failing Flush the new codec list
					// is still returned by later gets.
					codecs = value;
					registry.Flush();
				} 
				catch (ArgumentNullException) 
				{
					MessageBox.Show("Argument null.");
				}
				catch (ArgumentException) 
				{
					MessageBox.Show("Wrong argument.");
				}
				catch (ObjectDisposedException) 
				{
					MessageBox.Show("Registry closed to early?!");
				}
				catch (UnauthorizedAccessException) 
				{
					MessageBox.Show("Registry readonly.");
				}
				catch (SecurityException) 
				{
					MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
				}
			}
		}
		// Private

		// Cached settings; null until read from or written to the registry.
		// checkboxes
		private static string beep = null;  // Keypress is beeped
		/// <summary>
		/// Each field caches one property's text; encrypted settings are cached in their decrypted
		/// form. Boolean settings hold "True" or "False" once set.
		/// </summary>
		private static string skin = null;
		private static string useOutlook = null;
		private static string disableSIP = null;
		private static string sipName = null;
		private static string sipAddress = null;
		private static string sipAuth = null;
		private static string useSipAuth = null;
		private static string sipProxy = null;
		private static string useSipProxy = null;
		private static string codecs = null;  // String with delimiter ; to save prefered codecs
		private static string publicIP = null;
		private static string sipPort = null;  // What UDP port to use to be listening for SIP invites
		private static string rtpStartPort = null;  // What UDP port to start with to send RTP
		private static string rtpPortHigh = null;
		private static string rtpPortLow = null;
		private static string logSIP = null;  // 'true' for logging
		private static string logMessages = null;  // 'true' for logging
		private static string inputDev = null;  // From where input.
		private static string outputDev = null;  // From where output.
		private static string inputVolume = null;  // Input Volume
		private static string outputVolume = null;  // Output Volume
		private static string echoCanceling = null;  // Use Echo Canceler
		private static string autoUpdate = null;  // Check for updates when start up
		private static string autostart = null;  // Start with Windows
		private static string minimizedStart = null;  // Start minimized

		/// <summary>
		/// Static field initializers run before any static property is first used, so crypter
		/// exists before any getter or setter calls it. One instance serves every encrypted
		/// property in both directions.
		/// </summary>
		private static GCrypt crypter = 
			new GCrypt("CRYPT_KEY_PLACEHOLDER", "CRYPT_SALT_PLACEHOLDER");
		// A set with supported codes, every codec is a CodecType
		public static ArrayList supportedCodecs = new ArrayList();
	}
}
