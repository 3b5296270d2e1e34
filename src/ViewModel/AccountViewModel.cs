/*
 * Keeps sign-in and account form state as BehaviorSubjects, together with the current user, the
 * app settings and signals for presenting screens. The constructor follows the account service's
 * token stream: it clears the password and loads the user for each token with a positive user id,
 * so CurrentUser follows sign-in and sign-out. The enablement observables recompute from the field
 * subjects as the properties are set. The sign-in, quick sign-in and create-account actions read
 * the fields' current values and return observables that yield one result.
 */
using GalaSoft.MvvmLight;
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Disposables;

namespace TALDANIA.ViewModel
{
	public class AccountViewModel : ViewModelBase
	{
		public IDeviceService DeviceService;
        public IAccountService AccountService;
		public IOfflineContentService OfflineContentService;
        public IViewModelLocator ViewModelLocator;
        public IStoryService StoryService;

        private BehaviorSubject<string> _firstName = new BehaviorSubject<string>("");
		private BehaviorSubject<string> _lastName = new BehaviorSubject<string>("");
		private BehaviorSubject<string> _emailOrPhone = new BehaviorSubject<string>("");
		private BehaviorSubject<string> _password = new BehaviorSubject<string>("");

		public BehaviorSubject<User> CurrentUser = new BehaviorSubject<User>(null);
		public BehaviorSubject<Settings> Settings = new BehaviorSubject<Settings>(null);

		public Subject<bool> PresentCreateAccount = new Subject<bool>();
		public Subject<bool> PresentSignIn = new Subject<bool>();
        public Subject<bool> PresentQuickSignIn = new Subject<bool>();

		private DisposeBag DisposeBag = new DisposeBag ();

		public AccountViewModel (IDeviceService deviceService, IAccountService accountService, IOfflineContentService offlineContentService)
		{
			DeviceService = deviceService;
            AccountService = accountService;
			OfflineContentService = offlineContentService;
			Settings.OnNext(AccountService.AppSettings());

			DisposeBag.Add (AccountService
				.CurrentToken()
				.Select (token => 
				{
					_password.OnNext ("");

					// Switch drops a user fetch still running when a newer token arrives, and a
					// null token or a non-positive user id yields a null user.
					if (token != null && token.UserId > 0)
					{
						return AccountService.CurrentUser ();
					}
					return Observable.Return<User> (null);
				})
                .Switch ()
				.Subscribe (user => 
				{
					CurrentUser.OnNext(user);
				}));
		}

		public string FirstName
		{
			get { return _firstName.Value; }
			set { _firstName.OnNext (value); }
		}

		public string LastName
		{
			get { return _lastName.Value; }
			set { _lastName.OnNext (value); }
		}

		public string EmailOrPhone
		{
			get { return _emailOrPhone.Value; }
			set { _emailOrPhone.OnNext (value); }
		}

		public string Password
		{
			get { return _password.Value; }
			set { _password.OnNext (value); }
		}

        public IObservable<bool> SignOut()
		{
			return AccountService.SignOut();
		}

		public IObservable<bool> ChangingUser()
		{
			// Emits true only when a signed-in user's id differs from the previous one. For ids 5,
			// null, 5, 7: the null is dropped, the repeated 5 is removed, Skip(1) drops the first
			// 5, and only 7 produces true.
			return CurrentUser
				.Where(user => user != null)
				.Select(user => user.Id)
				.DistinctUntilChanged()
				.Skip(1)
				.Select(_ => true);
		}

		public IObservable<bool> SignInActionEnabled 
		{
			get
			{
				// Both subjects start as empty strings, so this emits false on subscription until
				// both fields are filled.
				return _emailOrPhone.CombineLatest (_password,
					(emailOrPhone, password) =>
					emailOrPhone.Length > 0 && password.Length > 0);
			}
		}

		public IObservable<User> SignIn()
		{
			// The result of AuthenticateUser is ignored, and the user is fetched once it emits;
			// the field values are read at call time.
			return AccountService.AuthenticateUser(_emailOrPhone.Value, _password.Value)
				.SelectMany((success) => AccountService.CurrentUser())
				.Select (user => 
				{
					CurrentUser.OnNext(user);
					return user;
				})
				.Take (1);
		}

		public IObservable<User> SignInWithToken(string token)
		{
			// Unlike SignIn, this does not push the user into CurrentUser itself.
			return AccountService.AuthenticateUser(token)
				.SelectMany((success) => AccountService.CurrentUser())
				.Select (user => {return user;})
				.Take (1);
		}

        public IObservable<bool> RequestQuickSignInActionEnabled 
		{
			get
			{
				return _emailOrPhone.Select (emailOrPhone =>	emailOrPhone.Length > 0);
			}
		}

        public IObservable<bool> RequestQuickSignIn()
		{
			// The subject replays its value at once, and Take(1) keeps the first result. An edit
			// to the field while waiting still starts another request.
			return _emailOrPhone.SelectMany(emailOrPhone => AccountService.RequestQuickAuthentication(emailOrPhone))
                .Take (1);
		}

        public IObservable<bool> CreateAccountActionEnabled
		{
			get
            {
                return _emailOrPhone.CombineLatest(_firstName, _lastName, _password, (emailOrPhone, firstName, lastName, password) =>
                    !String.IsNullOrEmpty(emailOrPhone) && !String.IsNullOrEmpty(firstName) && !String.IsNullOrEmpty(lastName) && !String.IsNullOrEmpty(password));
			}
		}

		public IObservable<User> CreateAccount()
		{
            // CombineLatest over the subjects emits their current values at once, and Take(1)
            // snapshots them so later edits do not create more accounts.
            return _emailOrPhone.CombineLatest (_firstName, _lastName, _password.Take(1), (emailOrPhone, firstName, lastName, password) =>
					new Tuple<string, string, string, string> (emailOrPhone, firstName, lastName, password))
				.Take (1)
                .Select(tuple => AccountService.CreateUserAccount(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4))
                .Switch()
                .Select(user =>
                {
                    // A null result from CreateUserAccount emits null; otherwise SignIn runs with
                    // the current email or phone and password.
                    return user == null ? Observable.Return<User>(null) : SignIn();
                }).Switch();
		}

		public IObservable<bool> IsGuest ()
		{
			// Also true for the initial null, before any user has loaded.
			return this.CurrentUser.Select (arg => arg == null);
		}
	}
}
