/*
 * Turns the stored expiry setting into a date. The first time no expiry is stored, it saves the
 * given date as the expiry instead.
 */
using BelbeVo;

using System;
using System.Globalization;


namespace BelbeVo.Settings
{
    public class Licence
    {
        public Licence()
        {
        }

        public static DateTime createLicenceReg(DateTime when)
        {
            // A null Expire means a stored value exists but did not decrypt; the current time is
            // returned and nothing is written.
            if (WelvotecRegistrySetting.Expire == null)
            {
                return DateTime.Now;
            }

            if (WelvotecRegistrySetting.Expire == string.Empty)
            {
                // An empty Expire means nothing is stored yet. The date is saved in yyyy-MM-dd
                // form with the invariant culture, the same form the split below expects.
                WelvotecRegistrySetting.Expire = when.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                return when;
            }

            string[] expire = WelvotecRegistrySetting.Expire.Split(new char[] { '-' });

            if (expire == null)
            {
                return DateTime.Now;
            }

            // The parts are read as year, month and day. The time of day is zero, so a stored
            // expiry always reads back as midnight.
            DateTime ret = new DateTime(int.Parse(expire[0]), int.Parse(expire[1]), int.Parse(expire[2]), 0, 0, 0);

            return ret;
        }
    }
}
