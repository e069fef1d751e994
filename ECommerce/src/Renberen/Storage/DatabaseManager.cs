/*
 * Local SQLite store for the saved login, user notification settings and a log of failed order
 * transactions. Each instance takes its connection from the platform ISQLite service and makes
 * sure the four tables exist, so callers such as Account create a fresh instance per call.
 * UserLogin is kept to a single row: saveSession empties the table before inserting, and
 * getSession reads the first row. Session and cart values are copied from AppSettings at save time
 * and read back into it on recovery.
 */
using System;
using System.Linq;
using Renberen.DbContext;
using Xamarin.Forms;
using Renberen.Entidades;

namespace Renberen.Storage
{
	public class DatabaseManager
	{
		SQLite.SQLiteConnection db;
		public DatabaseManager()
		{
			// Runs on every construction; sqlite-net's CreateTable creates a table only when it is
			// missing and otherwise leaves existing rows alone.
			db = DependencyService.Get<Interfaces.ISQLite>().GetConnection();
			db.CreateTable<UserLogin>();
			db.CreateTable<UserSettings>();
			db.CreateTable<OrdersTransactionsLog>();
			db.CreateTable<Business>();
		}

		public void saveSession(string email, string id, string passwordHash, string phoneNumber, bool IsAuthenticated, string AuthenticationType = "store")
		{
                // Emptying UserLogin first keeps at most one saved session, the one written here.
                this.destroySession();
                UserLogin _session = db.Table<UserLogin>().Where(user => user.Email.Equals(email)).FirstOrDefault();
                if (_session == null)
                {
                    db.Insert(new UserLogin()
                    {
                        Id = id,
                        Email = email,
                        PasswordHash = passwordHash,
                        LoginDate = DateTime.Now,
                        IsAuthenticated = IsAuthenticated,
                        AuthenticationType = AuthenticationType,
                        PhoneNumber = phoneNumber,
                        SessionId = AppSettings.SessionId,
                        CartCookie = AppSettings.CartCookie
                    });
                }
                else
                {
                    _session.LoginDate = DateTime.Now;
                    db.Update(_session);
                }
		}

        public void UpdateUserPassword(string passwordhash, string id)
        {
                // When no row has this id, nothing is changed.
                UserLogin _session = db.Table<UserLogin>().Where(user => user.Id.Equals(id)).FirstOrDefault();
                if(_session != null)
                {
                    _session.PasswordHash = passwordhash;
                    db.Update(_session);
                }
        }

		public void SaveUserSettings(UserSettings userSettings)
		{
			// The first save for a user turns all four notifications on, whatever the caller
			// passed; later saves copy the language and the four flags onto the existing row.
			UserSettings _userSettings = db.Table<UserSettings>().Where(userSet => userSet.UserId.Equals(userSettings.UserId)).FirstOrDefault();
			if (_userSettings == null)
			 {
					userSettings.AllowNotifyNewProducts = true;
					userSettings.AllowNotifyOrderStatusChanges = true;
					userSettings.AllowNotifyPriceChanges = true;
					userSettings.AllowNotifyDiscounts = true;

					db.Insert(userSettings);
			 }
			else
			 {
					_userSettings.Languaje = userSettings.Languaje;
					_userSettings.AllowNotifyNewProducts = userSettings.AllowNotifyNewProducts;
					_userSettings.AllowNotifyOrderStatusChanges = userSettings.AllowNotifyOrderStatusChanges;
					_userSettings.AllowNotifyPriceChanges = userSettings.AllowNotifyPriceChanges;
					_userSettings.AllowNotifyDiscounts = userSettings.AllowNotifyDiscounts;
					db.Update(_userSettings);
			}
		}

		public UserSettings GetUserSettings()
		{
					// Settings are keyed by the current user id from Function.getUserId.
					string userId = Function.getUserId();
					return db.Table<UserSettings>().Where(userSet => userSet.UserId.Equals(userId)).FirstOrDefault();
		}

		public UserLogin getSession()
		{
			// Returns null when no session is saved.
			return db.Table<UserLogin>().Select(user => user).FirstOrDefault();
		}

		public void UpdateSession(UserLogin session)
		{
					db.Update(session);
		}

		/// <summary>
		/// Returns true only when a saved row existed and got the current cart cookie; no row or an
		/// exception gives false.
		/// </summary>
		public bool UpdateCartCookie()
		{
			try
			{
				UserLogin UserSession = getSession();
				if (UserSession != null)
				{
					UserSession.CartCookie = Function.getCartCookie();
					this.UpdateSession(UserSession);
					return true;
				}
			}
			catch (Exception ex)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Rows are matched on Id together with BusinessId. A new entry is inserted as given; an
		/// existing one gets its count increased and its date stamped. For counts 1 to 3 WaitTime
		/// is set to 15, the minutes in the TimeSpan; for example, a count going from 3 to 4 keeps
		/// its earlier WaitTime.
		/// </summary>
		public void MergeFailedTransaction(OrdersTransactionsLog transactLog)
		{
					OrdersTransactionsLog _transact = db.Table<OrdersTransactionsLog>().Where(t => t.Id.Equals(transactLog.Id) && t.BusinessId == transactLog.BusinessId).FirstOrDefault();
					if (_transact == null)
					{
								db.Insert(transactLog);
					}
					else
					{
								_transact.NumFailedTransaction++;
								_transact.LastTransactionDate = DateTime.Now;
								if (_transact.NumFailedTransaction >= 1 && _transact.NumFailedTransaction <= 3)
								{
										_transact.WaitTime = new TimeSpan(0, 15, 0).TotalMinutes;
								}
								db.Update(_transact); 
					}
		}

		public OrdersTransactionsLog GetTransactionLog()
		{
						// The log's Id is compared with the current user's id, so AppSettings.User
						// must be set.
						return db.Table<OrdersTransactionsLog>().Where(_transact => _transact.Id.Equals(AppSettings.User.Id) && _transact.BusinessId == AppSettings.BusinessId).FirstOrDefault();
		}

		public void DestroyFailedTransactionLog()
		{
					// Clears the log for every user and business, not only the current one.
					db.DeleteAll<OrdersTransactionsLog>();
		}

		public void destroySession()
		{
			try
			{
				// Delete failures are ignored, so callers continue as if the session were gone.
				db.DeleteAll<UserLogin>();
			}
			catch (Exception ex) { }
		}

	}
}
