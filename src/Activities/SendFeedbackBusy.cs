/*
 * Shows a busy screen that waits three seconds so the user can cancel, then posts the feedback
 * values it received as intent extras to a web form and hands off to a completion screen. OnCreate
 * starts SendValuesDelayed without awaiting it. The WebClient field is shared by that method,
 * CancelSendValues and the completion handler. The cancelled flag tells the resumed method that a
 * cancel happened during the wait. An upload that succeeds or fails with an error leads to
 * SendFeedbackComplete, whose button and back key both lead to Home.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using BravaTra.Droid.Constants;
using BravaTra.Droid.Fragments;
using BravaTra.Droid.Utils;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Threading.Tasks;

namespace BravaTra.Droid.Activities
{
    [Activity(Label = "SendFeedbackBusy", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.App.Other")]
    public class SendFeedbackBusy : AppCompatActivity
    {
        private static readonly string TAG = typeof(SendFeedbackBusy).FullName;

        /// <summary>
        /// Created in SendValuesDelayed before the wait and set back to null by CancelSendValues; a
        /// null value means there is nothing to cancel.
        /// </summary>
        private WebClient wc;
        private Button cancelButton;
        /// <summary>
        /// Set by the cancel button before CancelSendValues runs, so the code after the
        /// three-second wait returns instead of using a disposed client.
        /// </summary>
        private bool cancelled;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.feedback_processing);

            cancelButton = FindViewById<Button>(Resource.Id.cancelButton);
            cancelButton.Click += OnCancelButtonClick;

            base.OnCreate(savedInstanceState);

            // Not awaited: OnCreate returns as soon as the method reaches its delay.
            SendValuesDelayed();
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            cancelled = true;
            CancelSendValues();
        }

        async void SendValuesDelayed()
        {
            Android.Util.Log.Debug(TAG, "SendValuesDelayed");
            ToastCustom.Show(Android.App.Application.Context, "waiting for cancel", ToastLength.Short);

            // Each form field is copied from the intent extra with the same key; a missing extra
            // gives a null value under that key.
            NameValueCollection parameters = new NameValueCollection();
            parameters.Add("entry.905900224", this.Intent.GetStringExtra("entry.905900224"));
            parameters.Add("entry.943528219", this.Intent.GetStringExtra("entry.943528219"));
            parameters.Add("entry.2121775982", this.Intent.GetStringExtra("entry.2121775982"));
            parameters.Add("entry.1366371345", this.Intent.GetStringExtra("entry.1366371345"));
            parameters.Add("entry.160843869", this.Intent.GetStringExtra("entry.160843869"));
            parameters.Add("entry.1458048202", this.Intent.GetStringExtra("entry.1458048202"));
            parameters.Add("entry.1662115524", this.Intent.GetStringExtra("entry.1662115524"));
            parameters.Add("entry.1556124308", this.Intent.GetStringExtra("entry.1556124308"));
            parameters.Add("entry.478755674", this.Intent.GetStringExtra("entry.478755674"));
            parameters.Add("entry.687493439", this.Intent.GetStringExtra("entry.687493439"));
            parameters.Add("entry.510645955", this.Intent.GetStringExtra("entry.510645955"));
            parameters.Add("entry.954641759", this.Intent.GetStringExtra("entry.954641759"));

            // The client and its handler are set up before the delay, so a cancel during the wait
            // finds a client to cancel and dispose.
            wc = new WebClient();
            wc.UploadValuesCompleted += OnSendValuesComplete;

            // Three-second window in which the cancel button can stop the send.
            await Task.Delay(3000);

            // Covers a cancel during the delay. The WebClient already exists, so CancelSendValues
            // has disposed it and closed the screen. Leaving the screen with back cancels too.
            if (cancelled || IsFinishing) return;

            ToastCustom.Show(Android.App.Application.Context, "sending data", ToastLength.Short);
            // Posts the values form-encoded to the address in FEEDBACK_FORM_URL, or to the
            // built-in form address when that variable is unset; the reply arrives in
            // OnSendValuesComplete.
            wc.UploadValuesAsync(new System.Uri(System.Environment.GetEnvironmentVariable("FEEDBACK_FORM_URL") ?? "https://docs.google.com/forms/d/e/FEEDBACK_FORM_ID/formResponse"), parameters);
        }

        private void CancelSendValues()
        {
            Android.Util.Log.Debug(TAG, "CancelSendValues 1");
            // Returns without leaving the screen when no client exists yet.
            if (wc == null) return;
            wc.CancelAsync();
            wc.Dispose();
            wc = null;
            Android.Util.Log.Debug(TAG, "CancelSendValues 2");
            // Closes the busy screen, which also stops the wait path through its IsFinishing
            // check.
            OnBackPressed();
        }

        private void OnSendValuesComplete(object sender, UploadValuesCompletedEventArgs e)
        {
            // A cancelled upload returns to the previous screen, while an upload that fails with
            // an error still moves on to the completion screen, just as a success does.
            if (e.Cancelled)
            {
                Android.Util.Log.Debug(TAG, "Cancelled");
                ToastCustom.Show(Android.App.Application.Context, "Cancelled", ToastLength.Short);
                OnBackPressed();
            }
            else if (e.Error != null)
            {
                ToastCustom.Show(Android.App.Application.Context, "data sent, but with error", ToastLength.Short);
                Android.Util.Log.Debug(TAG, "upload complete, but error occurred");
                Android.Util.Log.Debug(TAG, "error : " + e.Error.Message);
                StartActivity(typeof(SendFeedbackComplete));
                Finish();
            }
            else
            {
                // The server reply comes back as bytes and is decoded as UTF-8 only for the log.
                string result = System.Text.Encoding.UTF8.GetString(e.Result);
                Android.Util.Log.Debug(TAG, "result : " + result);
                ToastCustom.Show(Android.App.Application.Context, "data sent, complete", ToastLength.Short);
                Android.Util.Log.Debug(TAG, "upload complete, show complete screen");
                StartActivity(typeof(SendFeedbackComplete));
                Finish();
            }
        }
    }

    [Activity(Label = "SendFeedbackComplete", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/Theme.App.Other")]
    public class SendFeedbackComplete : AppCompatActivity
    {
        private Button completeButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            SetContentView(Resource.Layout.feedback_done);

            completeButton = FindViewById<Button>(Resource.Id.completeButton);
            completeButton.Click += OnCompleteButtonClick;

            base.OnCreate(savedInstanceState);
        }

        private void OnCompleteButtonClick(object sender, EventArgs e)
        {
            StartActivity(typeof(Home));
            Finish();
        }

        /// <summary>
        /// Back goes to Home instead of the busy screen, which finished itself before starting this
        /// one.
        /// </summary>
        public override void OnBackPressed()
        {
            StartActivity(typeof(Home));
            Finish();
        }
    }
}
