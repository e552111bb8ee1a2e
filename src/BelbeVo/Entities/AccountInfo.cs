using System;
using System.Collections;
using BelbeVo.Settings;
using BelbeVo.Debug;
using BelbeVo.com.welvotec.www;

namespace BelbeVo.Entities
{
	/// <summary>
	/// The signed-in account: pin and password from the registry, the rest from the calling service.
	/// The service's settings are read on first use, and again after a failed read.
	/// </summary>
	public class AccountInfo
	{
		private static AccountInfo instance = null;
		private WelvotecAccountSettings account = null;
		private ArrayList locations;

		private AccountInfo()
		{
			locations = new ArrayList();
			locations.Add(new Country("SE", "Sweden"));
			locations.Add(new Country("NO", "Norway"));
			locations.Add(new Country("DK", "Denmark"));
			locations.Add(new Country("FI", "Finland"));
			locations.Add(new Country("DE", "Germany"));
			locations.Add(new Country("GB", "United Kingdom"));
			locations.Add(new Country("US", "United States"));
		}

		public static AccountInfo GetInstance()
		{
			if (instance == null) instance = new AccountInfo();
			return instance;
		}

		private WelvotecAccountSettings Account
		{
			get
			{
				if (account == null)
				{
					try
					{
						account = WebServiceHandler.GetInstance().GetAccountInfo(Pin, Password);
					}
					catch (Exception e)
					{
						MyDebug.GetInstance().Write("Unable to read account info: " + e.Message);
					}
					if (account == null) return new WelvotecAccountSettings();
				}
				return account;
			}
		}

		private static string text(string s)
		{
			if (s == null) return string.Empty;
			return s;
		}

		public string Pin
		{
			get { return WelvotecRegistrySetting.Pin; }
		}

		public string Password
		{
			get { return WelvotecRegistrySetting.Password; }
			set { WelvotecRegistrySetting.Password = value; }
		}

		public string DisplayName
		{
			get { return text(Account.displayName); }
			set { Account.displayName = value; }
		}

		public string Email
		{
			get { return text(Account.email); }
			set { Account.email = value; }
		}

		public string Landline
		{
			get { return text(Account.landline); }
			set { Account.landline = value; }
		}

		public string Mobile
		{
			get { return text(Account.mobile); }
			set { Account.mobile = value; }
		}

		/// <summary>
		/// A country code, one of Locations.
		/// </summary>
		public string Location
		{
			get { return text(Account.location); }
			set { Account.location = value; }
		}

		/// <summary>
		/// The SIP address to register, user@host.
		/// </summary>
		public string RegisterAddress
		{
			get { return text(Account.sipAddress); }
		}

		public ArrayList Locations
		{
			get { return locations; }
		}

		/// <summary>
		/// Sends the changed fields back to the service; faults reach the caller.
		/// </summary>
		public void saveInfo()
		{
			WebServiceHandler.GetInstance().SaveAccountInfo(Pin, Password, Account);
		}

		public void updatePassword(string oldPassword, string newPassword)
		{
			WebServiceHandler.GetInstance().UpdatePassword(Pin, oldPassword, newPassword);
		}
	}
}
