/*
 * Runs the login screen: OnCreate resolves the online and storage services from the container,
 * binds the views, and wires the keyboard Done action and the login button to Login and the help
 * button to Help. Login checks that both fields are filled and calls the online service with the
 * name, the pin parsed as an int and the device id. It then maps the returned messages either to
 * an error banner drawn by changeScreenToRed or to the terms or dashboard screens. Meanwhile,
 * setupPdfButtons fetches two PDF links and reveals each button only when its link is non-empty,
 * and a click opens that link through openUrl.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using expo.Droid.Helpers;
using expo.Models;
using expo.Services;
using System.Linq;
using System.Threading.Tasks;
using Unity;

namespace expo.Droid
{
    [Activity(Label = "Expo", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme="@style/Theme.Splash")]
    public class LoginActivity : expo.Droid.Activities.BaseActivity
    {
        //Deklaracje zmiennych aktywności

        private IOnlineService serviceOnline;
        private TextView textErrorLogin;

        private Button loginButton;
        private ImageButton helpButton;
        private EditText username;
        private EditText pin;
        private Button welcomePdfButton;
        private Button prizesPdfButton;
        private string prizesPdfUrl;
        private string welcomePdfUrl;
        private IStorageService serviceStorage;
        /// <summary>
        /// Static, so it is shared by every instance of this class; Login sets it to true just
        /// before starting the dashboard.
        /// </summary>
        protected static bool SignedIn;

        protected override void OnResume()
        {
            base.OnResume();
        }

        /// <summary>
        /// Ta metoda jest wywoływania w momencie uruchamiania aktywności
        /// </summary>
        /// <param name="savedInstanceState"></param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            // Both services must be resolved before any handler below can run Login, which uses
            // them.
            serviceOnline = ServiceContainer.Current.Resolve<IOnlineService>();
            serviceStorage = ServiceContainer.Current.Resolve<IStorageService>();

            SetContentView(Resource.Layout.Login);

            username = FindViewById<EditText>(Resource.Id.userName);
            pin = FindViewById<EditText>(Resource.Id.pin);
            welcomePdfButton = FindViewById<Button>(Resource.Id.welcomePdfButton);
            prizesPdfButton = FindViewById<Button>(Resource.Id.prizesPdfButton);

            // Both buttons stay hidden until setupPdfButtons finds a non-empty link for each one.
            welcomePdfButton.Visibility = ViewStates.Gone;
            prizesPdfButton.Visibility = ViewStates.Gone;

            // The lambdas read the URL fields at click time, so they pick up values that
            // setupPdfButtons sets later.
            welcomePdfButton.Click += (sender, e) => openUrl(welcomePdfUrl);
            prizesPdfButton.Click += (sender, e) => openUrl(prizesPdfUrl);

            //Obsługa logowania przez przycsk gotowości w klawiaturze
            pin.EditorAction += (sender, e) =>
            {
                // Only the Done action logs in; any other action is marked unhandled, so the
                // editor's default handling runs.
                if (e.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    // Login is started without awaiting, so its bool result is discarded here and
                    // in the button handler.
                    Login().ConfigureAwait(false);
                }
                else {
                    e.Handled = false;
                }
            };
            //Obsługa logowania przez click logowania
            var loginButton = FindViewById<Button>(Resource.Id.loginButton);
            // The local variable declared above shadows the loginButton field, which stays null
            // until changeScreenToRed looks the view up again.
            loginButton.Click += (object sender, System.EventArgs e) =>
            {
                Login().ConfigureAwait(false);
            };

            //Obsługa okna pomocy
            var helpButton = FindViewById<AppCompatImageButton>(Resource.Id.helpButton);
            helpButton.Click += (object sender, System.EventArgs e) =>
            {
                Help();
            };

            // OnCreate does not await this, so it returns while the two link requests are still
            // running.
            setupPdfButtons();
        }

        private void openUrl(string url) {
            var uri = Android.Net.Uri.Parse(url);
            // ActionView lets the system pick an app that can show the link.
            var intent = new Intent(Intent.ActionView, uri);
            StartActivity(intent);
        }

        private async Task setupPdfButtons() {
            try
            {
                // An exception from either request jumps to the empty catch and skips both
                // visibility checks, so both buttons stay hidden.
                prizesPdfUrl = await service.PrizesPdfUrl();
                welcomePdfUrl = await service.WelcomePdfUrl();
                if (!string.IsNullOrEmpty(welcomePdfUrl)) {
                    welcomePdfButton.Visibility = ViewStates.Visible;
                }
                if (!string.IsNullOrEmpty(prizesPdfUrl))
                {
                    prizesPdfButton.Visibility = ViewStates.Visible;
                }
            }
            catch { 
            }

        }

        public override void OnBackPressed()
        {
            // The flag is never set to true, so a back press is ignored and the back key cannot
            // leave this screen.
            bool availableToClose = false;

            if (availableToClose)
                base.OnBackPressed();
        }

    

        /// <summary>
        /// This also fills the helpButton, loginButton and textErrorLogin fields, which OnCreate
        /// leaves unset.
        /// </summary>
        private void changeScreenToRed()
        {
            //REALIZACJA ZMIANY KOLORU NA CZERWONY
            helpButton = FindViewById<ImageButton>(Resource.Id.helpButton);
            loginButton = FindViewById<Button>(Resource.Id.loginButton);
            textErrorLogin = FindViewById<TextView>(Resource.Id.textEroor);

            helpButton.SetImageResource(Resource.Drawable.ic_action_help_red);
            loginButton.SetTextColor(Android.Graphics.Color.White);
            textErrorLogin.Visibility = Android.Views.ViewStates.Visible;
            textErrorLogin.SetBackgroundResource(Resource.Drawable.login_error);
            // The banner shows the username error when there is one, otherwise the pin error;
            // checkNoEmptyInput sets one and clears the other first.
            if (username.Error == null)
            {
                textErrorLogin.Text = pin.Error;
            }
            else
            {
                textErrorLogin.Text = username.Error;
            }
            textErrorLogin.SetTextColor(Android.Graphics.Color.White);
        }

        private bool checkNoEmptyInput()
        {
            // The text is compared with string.Empty, so a name of only spaces passes. The
            // username is checked first, so with both fields empty only "Empty Login" appears.
            if (username.Text == string.Empty)
            {
                username.SetError("Empty Login", null);
                pin.Error = null;
                changeScreenToRed();
                return false;
            }
            else if (pin.Text == string.Empty)
            {
                username.Error = null;
                pin.SetError("Empty Pin", null);
                changeScreenToRed();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Wyświetlanie błędu(Przy wprowadzaniu niepoprawnych lub niepełnych danych logowania)
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool DisplayError(string message)
        {
            // The view changes are posted to the UI thread whichever thread calls this.
            RunOnUiThread(() =>
            {
                username.Error = message;
                changeScreenToRed();
                var input = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
                input.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, 0);
            });
            // It always returns false, so Login can report the failure in a single return
            // statement.
            return false;
        }


        /// <summary>
        /// Wyświetlania okna pomocy
        /// </summary>
        private void Help()
        {
            Intent intent = new Intent(this, typeof(expo.Droid.Activities.HelpActivity));
            StartActivity(intent);
        }

        private async Task<bool> Login()
        {
            ValidationResult result = null;
            if (checkNoEmptyInput())
            {
                var deviceid = serviceStorage.GetDeviceId();

                ProgressDialog dialog = null;

                // The callback stores the dialog so it can be hidden after the call; if the
                // callback never runs, dialog stays null and nothing is hidden.
                this.ShowProgressWithMessage("Please wait...", (dlg) =>
                {
                    dialog = dlg;
                });

                // A pin that is no int, or a failed call, leaves the result null: a system error.
                try
                {
                    result = await serviceOnline.Login(username.Text, System.Convert.ToInt32(pin.Text), deviceid);
                }
                catch { }

                if (dialog != null)
                    this.HideAndCancel(dialog);

                if (result == null || result.Messages == null)
                    return DisplayError(Messages.loginSystemError);

                // The checks run in a fixed order and the first match wins. A result carrying both
                // EventClosed and InValid shows only "Event is closed now".
                if (result.Messages.Any(m => m == ValidationMessage.EventClosed))
                    return DisplayError("Event is closed now");

                if (result.Messages.Any(m => m == ValidationMessage.InValid))
                    return DisplayError(Messages.loginBadDetails);

                if (result.Messages.Any(m => m == ValidationMessage.NotActivated))
                    return DisplayError(Messages.loginNotActive);

                if (result.isValid() && result.NeedsDataRefresh)
                {
                    // The data file download runs in the background without waiting, so the
                    // navigation below is not delayed.
                    Task.Run(() => serviceOnline.getAllDatafiles().ConfigureAwait(false));
                }

                // A user yet to accept the terms gets the terms screen. This check does not return,
                // so the dashboard may also start below when the result is valid.
                if (result.Messages.Any(m => m == ValidationMessage.NotAcceptedTermsConditions))
                {
                    var intentTerms = new Intent(this, typeof(expo.Droid.Activities.TermsAndConditionsActivity));
                    StartActivity(intentTerms);
                }

                if (result.isValid())
                {
                    var intentNext = new Intent(this, typeof(expo.Droid.Activities.DashboardActivity));

                    SignedIn = true;
                    StartActivity(intentNext);
                    // Finish closes this activity, so going back from the dashboard does not
                    // return to the login screen.
                    this.Finish();
                }

				// This line is reached for every outcome past the error checks, whether or not a
				// screen was started, and Login then returns true; empty input returns false
				// without starting a sync.
				ApplicationSupport.StartSync();
                return true;
            }
            return false;
        }
    }
}
