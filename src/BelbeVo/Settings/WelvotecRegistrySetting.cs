/*
 * Keeps a set of user settings as encrypted strings under one current-user registry key, each
 * behind a static property. A getter reads its named value once, decrypts it through the shared
 * crypter and caches the plain text in a static field, so later reads skip the registry. A setter
 * encrypts the new value, writes and flushes it, and updates the cache. Registry failures in a
 * setter are shown in a message box instead of being thrown. Since the cache is filled once per
 * process, changes made to the registry by other means are not seen after the first successful
 * read.
 */
using System;
using Microsoft.Win32;
using BelbeVo.Utils;

namespace BelbeVo.Settings
{
    public class WelvotecRegistrySetting
    {
        /// <summary>
        /// Returns the password in plain text, or an empty string when nothing could be read, so
        /// callers never get null.
        /// </summary>
        public static string Password
        {
            get
            {
                // The cache stays null after a miss, so every get retries the registry until a
                // value decrypts.
                if (pwd == null)
                {
                    // GetValue gives null when the value does not exist. The string cast throws
                    // InvalidCastException if the value has a non-string registry type.
                    pwd = crypter.Decrypt((string)registry.GetValue("pwd"));
                }

                if (pwd == null)
                {
                    return string.Empty;
                }
                else
                {
                    return pwd;
                }
            }
            // The cache changes only after SetValue and Flush succeed, so after a caught failure
            // the getter keeps returning the old value.
            set
            {
                try
                {
                    registry.SetValue("pwd", crypter.Encrypt(value));
                    registry.Flush();
                    pwd = value;
                }
                catch (ArgumentNullException ane)
                {
                    // Each caught exception is shown and swallowed, and the setter returns
                    // normally, so callers cannot tell that the write did not happen.
                    System.Windows.Forms.MessageBox.Show("Argument null.");
                }
                catch (ArgumentException ae)
                {
                    System.Windows.Forms.MessageBox.Show("Wrong argument.");
                }
                catch (ObjectDisposedException ode)
                {
                    System.Windows.Forms.MessageBox.Show("Registry closed to early?!");
                }
                catch (UnauthorizedAccessException uae)
                {
                    System.Windows.Forms.MessageBox.Show("Registry readonly.");
                }
                catch (System.Security.SecurityException se)
                {
                    System.Windows.Forms.MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
                }
            }
        }

        /// <summary>
        /// Follows the same read-once, decrypt-and-cache pattern as Password, stored under the
        /// "cbs" value.
        /// </summary>
        public static string CallbackState
        {
            get
            {
                if (callbackState == null)
                {
                    callbackState = crypter.Decrypt((string)registry.GetValue("cbs"));
                }

                if (callbackState == null)
                {
                    return string.Empty;
                }
                else
                {
                    return callbackState;
                }
            }
            set
            {
                try
                {
                    registry.SetValue("cbs", crypter.Encrypt(value));
                    registry.Flush();
                    callbackState = value;
                }
                catch (ArgumentNullException ane)
                {
                    System.Windows.Forms.MessageBox.Show("Argument null.");
                }
                catch (ArgumentException ae)
                {
                    System.Windows.Forms.MessageBox.Show("Wrong argument.");
                }
                catch (ObjectDisposedException ode)
                {
                    System.Windows.Forms.MessageBox.Show("Registry closed to early?!");
                }
                catch (UnauthorizedAccessException uae)
                {
                    System.Windows.Forms.MessageBox.Show("Registry readonly.");
                }
                catch (System.Security.SecurityException se)
                {
                    System.Windows.Forms.MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
                }
            }
        }

        /// <summary>
        /// Created or opened with write access when the class is first used, then shared by every
        /// property. If this fails, the type initializer fails and every member of the class throws
        /// TypeInitializationException.
        /// </summary>
        protected static RegistryKey registry = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Welvotec\BelbeVo\settings");
        /// <summary>
        /// Plain-text caches, one per property. Null means not yet read, or that the last read
        /// found nothing usable.
        /// </summary>
        private static string pin = null;
        private static string pwd = null;
        private static string keepPassword = null;
        private static string rate = null;
        private static string callbackState = null;
        private static string expire = null;

        /// <summary>
        /// One crypter built with fixed arguments encrypts every value written and decrypts every
        /// value read, for all properties.
        /// </summary>
        private static GCrypt crypter = new GCrypt("<passphrase>", "<salt>");

        /// <summary>
        /// Follows the Password pattern, stored under the "pin" value.
        /// </summary>
        public static string Pin
        {
            get
            {
                if (pin == null)
                {
                    pin = crypter.Decrypt((string)registry.GetValue("pin"));
                }

                if (pin == null)
                {
                    return string.Empty;
                }
                else
                {
                    return pin;
                }
            }
            set
            {
                try
                {
                    registry.SetValue("pin", crypter.Encrypt(value));
                    registry.Flush();
                    pin = value;
                }
                catch (ArgumentNullException ane)
                {
                    System.Windows.Forms.MessageBox.Show("Argument null.");
                }
                catch (ArgumentException ae)
                {
                    System.Windows.Forms.MessageBox.Show("Wrong argument.");
                }
                catch (ObjectDisposedException ode)
                {
                    System.Windows.Forms.MessageBox.Show("Registry closed to early?!");
                }
                catch (UnauthorizedAccessException uae)
                {
                    System.Windows.Forms.MessageBox.Show("Registry readonly.");
                }
                catch (System.Security.SecurityException se)
                {
                    System.Windows.Forms.MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
                }
            }
        }



        /// <summary>
        /// Stored under "r". Unlike the other string setters, this one updates the cache before
        /// Flush, so an exception from Flush leaves the new value cached while the message box
        /// reports the error.
        /// </summary>
        public static string Rate
        {
            get
            {
                if (rate == null)
                {
                    rate = crypter.Decrypt((string)registry.GetValue("r"));
                }

                if (rate == null)
                {
                    return string.Empty;
                }
                else
                {
                    return rate;
                }
            }
            set
            {
                try
                {
                    registry.SetValue("r", crypter.Encrypt(value));
                    rate = value;
                    registry.Flush();
                }
                catch (ArgumentNullException ane)
                {
                    System.Windows.Forms.MessageBox.Show("Argument null.");
                }
                catch (ArgumentException ae)
                {
                    System.Windows.Forms.MessageBox.Show("Wrong argument.");
                }
                catch (ObjectDisposedException ode)
                {
                    System.Windows.Forms.MessageBox.Show("Registry closed to early?!");
                }
                catch (UnauthorizedAccessException uae)
                {
                    System.Windows.Forms.MessageBox.Show("Registry readonly.");
                }
                catch (System.Security.SecurityException se)
                {
                    System.Windows.Forms.MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
                }
            }
        }

        /// <summary>
        /// Stored as the encrypted text of a bool under "k". The getter is true only when the
        /// decrypted text equals true.ToString(), so a missing, undecryptable or other value reads
        /// as false.
        /// </summary>
        public static bool KeepPassword
        {
            get
            {

                // The cache holds text, not a bool, so the same null-means-retry rule as the
                // string properties applies.
                if (keepPassword == null)
                {
                    keepPassword = crypter.Decrypt((string)registry.GetValue("k"));
                }

                return (keepPassword != null && keepPassword.Equals(true.ToString()));
            }
            set
            {
                try
                {
                    // Both val and the cache hold the bool's ToString form, "True" or "False",
                    // which is the text the getter compares against.
                    string val = value ? true.ToString() : false.ToString();
                    // The cache is set before the registry write, so it changes even when the
                    // write then fails and a message box is shown.
                    keepPassword = value.ToString();
                    registry.SetValue("k", crypter.Encrypt(val));
                    registry.Flush();
                }
                catch (ArgumentNullException ane)
                {
                    System.Windows.Forms.MessageBox.Show("Argument null.");
                }
                catch (ArgumentException ae)
                {
                    System.Windows.Forms.MessageBox.Show("Wrong argument.");
                }
                catch (ObjectDisposedException ode)
                {
                    System.Windows.Forms.MessageBox.Show("Registry closed to early?!");
                }
                catch (UnauthorizedAccessException uae)
                {
                    System.Windows.Forms.MessageBox.Show("Registry readonly.");
                }
                catch (System.Security.SecurityException se)
                {
                    System.Windows.Forms.MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
                }
            }
        }


        /// <summary>
        /// Unlike the other getters, this one tells two cases apart. An absent "grk" value returns
        /// an empty string, while a value that is present but does not decrypt returns null.
        /// Licence.createLicenceReg relies on that difference to seed a new expiry only in the
        /// first case.
        /// </summary>
        public static string Expire
        {
            get
            {
                if (expire == null)
                {
                    object exp_x = registry.GetValue("grk");

                    if (exp_x == null)
                    {
                        // The cache stays null here, so the registry is checked again on the next
                        // read.
                        return string.Empty;
                    }

                    expire = crypter.Decrypt((string)exp_x);

                    if (expire == null)
                    {
                        // Returning null directly skips the empty-string fallback below, so this
                        // is the only path by which a getter in this class yields null.
                        return null;
                    }
                }

                // Past the block above, the cache is non-null whichever way it was reached.
                if (expire == null)
                {
                    return string.Empty;
                }
                else
                {
                    return expire;
                }
            }
            set
            {
                try
                {
                    // Licence writes yyyy-MM-dd text here, the form its parser splits on '-' into
                    // year, month and day.
                    registry.SetValue("grk", crypter.Encrypt(value));
                    registry.Flush();
                    expire = value;
                }
                catch (ArgumentNullException ane)
                {
                    System.Windows.Forms.MessageBox.Show("Argument null.");
                }
                catch (ArgumentException ae)
                {
                    System.Windows.Forms.MessageBox.Show("Wrong argument.");
                }
                catch (ObjectDisposedException ode)
                {
                    System.Windows.Forms.MessageBox.Show("Registry closed to early?!");
                }
                catch (UnauthorizedAccessException uae)
                {
                    System.Windows.Forms.MessageBox.Show("Registry readonly.");
                }
                catch (System.Security.SecurityException se)
                {
                    System.Windows.Forms.MessageBox.Show("You are not permitted to write to registry.", "Permission denied");
                }
            }
        }
    }
}
