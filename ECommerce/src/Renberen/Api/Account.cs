/*
 * Wraps the server's account endpoints for login, social sign-in, profile update, sign-up and
 * password recovery, and restores a saved session at startup. Each call encrypts its outgoing
 * values with EncryptorRSA under AppSettings.Hash and posts them through GetJsonApi. The outcome
 * is written into shared state: AppSettings.User and AppSettings.SessionId in memory, and the
 * single UserLogin row kept by DatabaseManager. recoverSession reads that row and replays Login or
 * AuthenticationSocialNetworks with the stored credential, so what is saved as PasswordHash must
 * be exactly what those methods accept back. Most failures are absorbed inside each method and
 * come out as an empty User, null or a localized message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Renberen.Entidades;
using Renberen.Storage;
using Renberen.Encryptor;
using Xamarin.Auth;
using System.Net.Http;
using Newtonsoft.Json;
using AppResources.Extensions;

namespace Renberen.Api
{
	/// <summary>
	/// Every working member is static, so all state lives in AppSettings and the local database
	/// rather than in an instance.
	/// </summary>
	public class Account
	{
		/// <summary>
		/// isCypherPassword says whether password is already encrypted; recoverSession passes true
		/// with the stored value so it is not encrypted a second time. The result is never null: a
		/// null reply or any exception yields an empty User.
		/// </summary>
		public async static Task<User> Login(string userEmail, string password, bool isCypherPassword, bool rememberMe=false)
		{
			User _user = new User();
			DatabaseManager _DbContext = new DatabaseManager();
		    
            string businessId = string.Empty;
            string _userEmail = string.Empty;

            try
            {
                _userEmail = EncryptorRSA.encrypter(userEmail, AppSettings.Hash, 1024, multisourceSupport: true);
                // The encrypted form is what gets saved below, which is why a later replay can
                // send the stored value unchanged.
                if (!isCypherPassword)
                {
                    password = EncryptorRSA.encrypter(input: password, cypherKey: AppSettings.Hash, 1024, multisourceSupport: true);
                }

                businessId = EncryptorRSA.encrypter(AppSettings.BusinessId, AppSettings.Hash, 1024, multisourceSupport: true);

                // The three encrypted values go into a form body in the order email, password,
                // businessId.
                _user = await GetJsonApi.PostResult<User>("App/Authentication", string.Format("email={0}&password={1}&businessId={2}", _userEmail, password, businessId));

                if (_user != null)
                {
                            if (_user.IsAuthenticated)
                            {
                                // The row is written only when rememberMe is set, and it keeps the
                                // plain email alongside the encrypted password; saveSession clears
                                // any earlier row, so only the latest login is remembered.
                                if (rememberMe)
                                {
                                    _DbContext.saveSession(userEmail, _user.Id, password, _user.PhoneNumber, _user.IsAuthenticated, AuthenticationType: "store");
                                }
                            }
                            else
                            {
                                // A rejected login removes any saved session so recoverSession
                                // will not replay it.
                                _DbContext.destroySession();
                            }

                            // AppSettings.User is replaced even when the server says the user is
                            // not authenticated.
                            AppSettings.User = _user;
                            if (AppSettings.IsEnteredAnonymously)
                            {
                                AppSettings.User.Email = userEmail;//saving the email to offer resource updates.
                            }

                            // Runs for rejected users too, as long as the server returned a user
                            // object.
                            await Function.UpsertSession(_user.Id);
                }
                else
                {
                    _DbContext.destroySession();
                }

			}
			catch (Exception e) { }
			return _user ?? new User();
		}

		/// <summary>
		/// provider is also stored as AuthenticationType, and recoverSession only replays "google"
		/// and "facebook". Unlike Login, the access token is sent and saved unencrypted, the
		/// session is saved on every successful sign-in with no rememberMe choice, and encryption
		/// uses multisourceSupport false.
		/// </summary>
		public async static Task<User> AuthenticationSocialNetworks(string email, string accessToken, string userName, string lastName, string provider)
		{
			User _user = new User();
			DatabaseManager _DbContext = new DatabaseManager();
			string _userEmail = string.Empty;
			string businessId = string.Empty;

			try
			{
				_userEmail = EncryptorRSA.encrypter(email, AppSettings.Hash,1024, false);
				businessId = EncryptorRSA.encrypter (AppSettings.BusinessId, AppSettings.Hash, 1024, multisourceSupport: false);

				// Sent as a JSON body rather than form fields; userName and lastName are passed
				// through unencrypted.
				_user = await GetJsonApi.PostAsJsonAsync<User>("App/AuthenticationSocialNetworks", JsonConvert.SerializeObject(new
				{
					
					email = _userEmail,
					accessToken = accessToken,
					businessId = businessId,
				    userName = userName,
					lastName = lastName,
					provider = provider
				}));

				if (_user != null)
				{
					if (_user.IsAuthenticated)
					{
						_DbContext.saveSession(email, _user.Id, accessToken, _user.PhoneNumber, _user.IsAuthenticated, AuthenticationType: provider);
					}
					else
					{
						_DbContext.destroySession();
					}

					AppSettings.User = _user;
					if (AppSettings.IsEnteredAnonymously)
					{
						AppSettings.User.Email = email;//saving the email to offer resource updates.
					}

					await Function.UpsertSession(_user.Id);
				}
				else
				{
					_DbContext.destroySession();
				}
			}
			catch(Exception e)
			{ }
			return _user ?? new User();
		}
		
		/// <summary>
		/// Returns a localized message rather than a status: OK gives accountUpdate and refreshes
		/// the in-memory user, Conflict gives incorrectPassword, and any other status or exception
		/// gives errorUpdate.
		/// </summary>
		public async static Task<string> updateAccount(string userName, string surname, string phoneNumber, string currentPassword, string password)
		{

			DatabaseManager _DbContext = new DatabaseManager();
			string _userName = string.Empty;
			string _surname = string.Empty;
			string encryptedpassword=string.Empty;
			string _currentpassword = string.Empty;
			string _businessid=string.Empty;
			string _phoneNumber = string.Empty;
			string response=string.Empty;
			try
			{
			    _userName = EncryptorRSA.encrypter(userName, AppSettings.Hash,1024, multisourceSupport: true);
				_surname = EncryptorRSA.encrypter(surname, AppSettings.Hash, 1024, multisourceSupport: true);
				_currentpassword = EncryptorRSA.encrypter(currentPassword, AppSettings.Hash, 1024, multisourceSupport: true);
				_phoneNumber = EncryptorRSA.encrypter(phoneNumber, AppSettings.Hash, 1024, multisourceSupport: true);
				// A null or empty new password is sent as it is, and in that case the stored local
				// credential is left untouched.
				encryptedpassword = string.IsNullOrEmpty(password) ? password : EncryptorRSA.encrypter(password, AppSettings.Hash, 1024, multisourceSupport: true);

				// AppSettings.User must already be set because its Id is read here; if it is null
				// the call throws and the method returns errorUpdate.
				using (var httpResponse = await GetJsonApi.GetPostResult("App/UpdateAccount", String.Format("userId={0}&userName={1}&lastName={2}&currentPassord={3}&password={4}&phoneNumber={5}", AppSettings.User.Id, _userName, _surname, _currentpassword, encryptedpassword, _phoneNumber)))
				{
					if (httpResponse.StatusCode == System.Net.HttpStatusCode.OK)
					{
						response = AppResources.Extensions.Resources.GetString("accountUpdate");
						// The in-memory user keeps the plain values while the server received
						// encrypted ones.
						AppSettings.User.LastName = surname;
						AppSettings.User.UserName = userName;
						AppSettings.User.PhoneNumber = phoneNumber;
						if (!string.IsNullOrEmpty(password))
						{
							// Keeps the stored credential in step with the server, so a later
							// session replay through Login sends the new password.
							_DbContext.UpdateUserPassword(encryptedpassword, AppSettings.User.Id);

						}
					}
					else if (httpResponse.StatusCode == System.Net.HttpStatusCode.Conflict)
					{
						response = AppResources.Extensions.Resources.GetString("incorrectPassword");
					}
					else
					{
						response = AppResources.Extensions.Resources.GetString("errorUpdate");
					}
				}
			}
			catch (Exception e)
			{
				response = AppResources.Extensions.Resources.GetString("errorUpdate");
			}
			return response;
		}

		/// <summary>
		/// Returns null when there is no usable saved session; otherwise it chooses a replay path
		/// by AuthenticationType: store, Google or Facebook, or an anonymous "ANONIMO" row.
		/// </summary>
		public async static Task<User> recoverSession()
		{
			User _result = null;
			UserLogin _session = new UserLogin();
			DatabaseManager _DbContext = new DatabaseManager();

			try
			{
				_session = _DbContext.getSession();
				if (_session != null)
				{
					// Restored before any replay because AuthenticationSocialNetworks rewrites the
					// row through saveSession, which copies SessionId and CartCookie from
					// AppSettings.
					AppSettings.SessionId = _session.SessionId;
					AppSettings.CartCookie = _session.CartCookie;

					if (_session.IsAuthenticated)
					{
						if (_session.AuthenticationType.Equals("store"))
						{
							AppSettings.AuthenticationType = "store";
							// rememberMe is false since the row already exists; if the server
							// rejects the login, Login itself deletes the row.
							_result = await Account.Login(_session.Email, _session.PasswordHash,true,rememberMe:false);
							if (_result != null)
							{
								if (_result.IsAuthenticated)
								{
									// Email and Id come from the saved row, overriding whatever
									// the server returned.
									_result.Email = _session.Email;
									_result.Id = _session.Id;
								}
								else
								{
									return null;
								}
							}
						}
						else if (_session.AuthenticationType.Equals("google") || (_session.AuthenticationType.Equals("facebook") && reAuthentication(_session.PasswordHash)))
						{
							// Google sessions are replayed directly; Facebook ones only when
							// reAuthentication confirms that the stored token is still valid,
							// otherwise control reaches the final else and null is returned.
							AppSettings.AuthenticationType = _session.AuthenticationType;
							_result = await Account.AuthenticationSocialNetworks(_session.Email, _session.PasswordHash, "", "", _session.AuthenticationType);
							// As for the store, a session the server no longer accepts is not recovered.
							if (!_result.IsAuthenticated)
							{
								return null;
							}
							if (_session.AuthenticationType.Equals("facebook"))
							{
								// The replay passed empty names, so display names are fetched from
								// the provider with the stored token.
								ECommerce.Model.FacebookUser _facebookUser = Function.GetUserInfoFacebook(_session.PasswordHash);
								_result.UserName = _facebookUser.first_name;
								_result.LastName = _facebookUser.last_name;
							}
							else
							{
								ECommerce.Model.InfoGoogleUser _infoGoogleUser = Function.GetUserInfoGoogle(_session.PasswordHash);
								_result.UserName = _infoGoogleUser.DisplayName;
								_result.LastName = "";
							}
							_result.Email = _session.Email;
						}
						else
						{
							return null;
						}
					}
					else
					{
						// Unauthenticated rows whose email is not "ANONIMO" fall through and the
						// method returns null.
						if (!_session.IsAuthenticated && _session.Email.Equals("ANONIMO"))
						{
							// Each anonymous start gets a fresh id, "_APP_" followed by a new
							// GUID.
							AppSettings.SessionId = String.Format("_APP_{0}", Guid.NewGuid().ToString());
							await Api.Sessions.InsertSession(_session.Email);

							_result = new User();
							_result.Id = _session.Email;
							_result.Email = _session.Email;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception drops the saved session so the next start does not repeat the same
				// failure.
				_DbContext.destroySession();
				_result = null;
			}

			return _result;
		}

		/// <summary>
		/// Asks the Facebook Graph token-info endpoint, whose base can be overridden by the
		/// FACEBOOK_GRAPH environment variable, about the token. It returns true only when the
		/// reply has an access_token equal to the one sent; a null reply, a missing key, a network
		/// error or a parse error all give false.
		/// </summary>
		private static bool reAuthentication(string accessToken)
		{
            try
            {
                Dictionary<string, string> facebookReturn = JsonConvert.DeserializeObject<Dictionary<string, string>>(Function.getResponse((Environment.GetEnvironmentVariable("FACEBOOK_GRAPH") ?? "https://graph.facebook.com/") + "oauth/access_token_info?access_token=" + accessToken));

                if (facebookReturn != null)
                {
                    if (facebookReturn.ContainsKey("access_token"))
                    {
                        if (facebookReturn["access_token"].Equals(accessToken))
                        {
                            return true;

                        }
                        else
                        {
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }

                }
                else
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                return false;
            }
		}

		/// <summary>
		/// dataUser must contain userName, lastName, email, password, businessId and phoneNumber; a
		/// missing key throws and an empty User is returned. Unlike Login, businessId comes from
		/// the caller rather than AppSettings.
		/// </summary>
		public async static System.Threading.Tasks.Task<Renberen.Entidades.User> CreateAccount(Dictionary<string, string> dataUser)
		{
			Renberen.Entidades.User _result = new Renberen.Entidades.User();
			string _email = string.Empty;
			string businessId = string.Empty;
			string encryptedpassword = string.Empty;
			string _username = string.Empty;
			string _lastname = string.Empty;
			string _phoneNumber = string.Empty;
			
			DatabaseManager _DbContext = new DatabaseManager();
			try
			{
				_username = EncryptorRSA.encrypter(input: dataUser["userName"], cypherKey: AppSettings.Hash, 1024, multisourceSupport: true);
				_lastname = EncryptorRSA.encrypter(input: dataUser["lastName"], cypherKey: AppSettings.Hash, 1024, multisourceSupport: true);
				_email = EncryptorRSA.encrypter(input: dataUser["email"], cypherKey: AppSettings.Hash, 1024, multisourceSupport: true);
				encryptedpassword = EncryptorRSA.encrypter(input: dataUser["password"], cypherKey: AppSettings.Hash, 1024, multisourceSupport: true);
				businessId = EncryptorRSA.encrypter (input: dataUser["businessId"], cypherKey: AppSettings.Hash, 1024, multisourceSupport: true);
				_phoneNumber = EncryptorRSA.encrypter(input: dataUser["phoneNumber"], cypherKey: AppSettings.Hash, 1024, multisourceSupport: true);
				_result = await GetJsonApi.PostResult<Renberen.Entidades.User>("App/CreateAccount", "email=" + _email + "&password=" + encryptedpassword + "&businessId=" + businessId + "&userName=" + _username + "&lastName=" + _lastname + "&phoneNumber=" + (_phoneNumber ?? string.Empty));
				// A session is kept only when the server authenticated the user and reports that
				// the account did not exist before, which marks a new sign-up.
				if (_result.IsAuthenticated && !_result.Exists)
				{
					await Function.UpsertSession (_result.Id);
					// Stores the email as returned by the server, together with the encrypted
					// password that later replays send.
					_DbContext.saveSession(email: _result.Email, id: _result.Id, passwordHash: encryptedpassword, phoneNumber: _result.PhoneNumber, IsAuthenticated: true, AuthenticationType: "store");
				}
			}
			catch (Exception ex)
			{
				_result = new Renberen.Entidades.User();
			}
			return _result;
		}

		/// <summary>
		/// Builds the authenticator for a Facebook OAuth2 dialog that asks for the email scope; it
		/// returns null if construction throws, so callers must check before presenting it.
		/// </summary>
		public static OAuth2Authenticator loginFacebook()
		{
			OAuth2Authenticator auth = null;
			try
			{
				auth = new OAuth2Authenticator("YOUR_FACEBOOK_APP_ID", "email", new Uri("https://www.facebook.com/v2.9/dialog/oauth"), new Uri("https://www.facebook.com/connect/login_success.html"));
            }
            catch (Exception ex)
			{ }

			return auth;
		}

		/// <summary>
		/// Returns either the server's string or an exception message, so callers get text in both
		/// cases and cannot tell them apart by type.
		/// </summary>
		public static async Task<string> forgotPassword(string email)
		{
			
			string response = string.Empty;
			string json = string.Empty;
			try 
			{
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("email", EncryptorRSA.encrypter(email, AppSettings.Hash, 1024, multisourceSupport: true));
                dic.Add("businessId", EncryptorRSA.encrypter(AppSettings.BusinessId, AppSettings.Hash, 1024, multisourceSupport: true));
                dic.Add("BusinessURL", EncryptorRSA.encrypter(AppSettings.ForgotPasswordURL, AppSettings.Hash, 1024, multisourceSupport: true));
                // AppSettings.Business must be loaded; if it is null the resulting exception
                // message is what gets returned.
                dic.Add("businessName", EncryptorRSA.encrypter(AppSettings.Business.BusinessName, AppSettings.Hash, 1024, multisourceSupport: true));
                // The language code is the only value sent unencrypted.
                dic.Add("lng", AppSettings.Language);

                json = JsonConvert.SerializeObject(dic);
                // The whole dictionary travels as one form field named json.
                response = await GetJsonApi.PostResult<string>("App/ForgotPassword", "json=" + json);
			}
			catch (Exception ex)
			{
				response = ex.Message;
			}

			return response;
		}

		public Account()
		{ }


	}
}
