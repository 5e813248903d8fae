/*
 * Shows the terms and conditions, fetched as HTML from the online service, and lets the user
 * accept or reject them. Accepting records acceptance for the current user and moves to the
 * dashboard, while rejecting returns to login. OnCreate resolves the service and user from the
 * container before the terms load starts. A local setActivityIndicator shows or hides one progress
 * dialog on the UI thread around each service call.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Webkit;
using Android.Widget;
using expo.Droid.Helpers;
using expo.Services;
using System;
using System.Threading.Tasks;
using Unity;

namespace expo.Droid.Activities
{
    [Activity(Label = "Terms And Conditions", Theme = "@style/Theme.customHeader")]
    public class TermsAndConditionsActivity : AppCompatActivity
    {
        IOnlineService serviceOnline;
        expo.Models.User currentUser;
        Button acceptedTerms, rejectedTerms;
        ProgressDialog LoadingPleaseWaitDialog;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TermsAndConditions);

            Android.Support.V7.Widget.Toolbar toolbar = (Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.toolbarMainPage);
            SetSupportActionBar(toolbar);

            TextView title = FindViewById<TextView>(Resource.Id.toolbarTitle);
            title.Text = "Terms & Conditions";

            //Services
            serviceOnline = ServiceContainer.Current.Resolve<IOnlineService>();
            currentUser = serviceOnline.CurrentUser; //Current user

            this.ShowTerms().ConfigureAwait(false);


            acceptedTerms = FindViewById<Button>(Resource.Id.acceptedTerms);
            acceptedTerms.Click += delegate
            {
                acceptTC().ConfigureAwait(false);
            };
            rejectedTerms = FindViewById<Button>(Resource.Id.rejectedTerms);
            rejectedTerms.Click += delegate
            {
                rejectedTC();
            };

        }

        /// <summary>
        /// Works through RunOnUiThread so the async methods can call it after an await. Hiding acts
        /// on the dialog from the latest show, so calls need to pair true then false.
        /// </summary>
        void setActivityIndicator(bool status)
        {
            RunOnUiThread(() =>
            {
                if (status)
                {
                    LoadingPleaseWaitDialog = new ProgressDialog(this);
                    LoadingPleaseWaitDialog.SetMessage("Please wait...");
                    LoadingPleaseWaitDialog.SetCancelable(false);
                    LoadingPleaseWaitDialog.Show();
                }
                else
                {
                    LoadingPleaseWaitDialog.Hide();
                    LoadingPleaseWaitDialog.Cancel();
                }
            });
        }

        /// <summary>
        /// The WebView is filled after the await, and finally hides the dialog even if fetching
        /// fails. The error still ends the returned task, which OnCreate does not await.
        /// </summary>
        private async Task ShowTerms()
        {
            setActivityIndicator(true);
            try
            {
                var terms = await serviceOnline.getTermsAndConditions();
                WebView webView = FindViewById<WebView>(Resource.Id.termsOfUse);
                webView.LoadData(terms, "text/html", "charset=utf-8");
            }
            finally
            {
                setActivityIndicator(false);
            }
        }

        /// <summary>
        /// A false result or any exception keeps the user on this screen; the exception is
        /// swallowed here and finally still hides the dialog.
        /// </summary>
        private async Task acceptTC()
        {
            try
            {
                setActivityIndicator(true);
                var acceptedTerm = await serviceOnline.AcceptTC(currentUser.Id);

                if (acceptedTerm == true)
                {
                    Intent intent = new Intent(this, typeof(DashboardActivity));
                    StartActivity(intent);
                    // Finishing removes the terms screen, so going back from the dashboard does
                    // not return to it.
                    this.Finish();
                }
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                setActivityIndicator(false);
            }
        }

        /// <summary>
        /// Opens login and finishes this activity, so going back does not return to the terms; the
        /// dialog is shown and hidden within the same call.
        /// </summary>
        private void rejectedTC()
        {
            var dialog = new ProgressDialog(this);
            this.setActivityIndicator(true, dialog);
            Intent intent = new Intent(this, typeof(LoginActivity));
            StartActivity(intent);
            this.Finish();
            this.setActivityIndicator(false, dialog);
        }
    }
}
