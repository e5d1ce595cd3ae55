/*
 * Finds which Google Play services client can connect on this device, trying activity recognition
 * first and location services second, and stores the winner in the "global" preferences under
 * speed_service_type. CheckService answers from the stored result when there is one and otherwise
 * starts a probe. StartService steps through the candidates, using CurrentServiceTest as its
 * position, and OnConnectionFailed advances to the next one. OnConnected records the result, fires
 * OnSpeedServiceConnection and, during a probe, disconnects again. Only an activity recognition
 * connection made outside a probe registers for updates, which go to ActivityRecognitionService,
 * and StopService removes them and resets the position.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.Gms.Common.Apis;
using Android.Gms.Location;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using System;

namespace BravaTra.Droid.Utils
{
    [Service(Name = "BravaTra.Droid.Utils.SpeedTrackUtil")]
    [IntentFilter(new[] { "BravaTra.Droid.Utils.SpeedTrackUtil" })]
    public class SpeedTrackUtil : BroadcastReceiver, GoogleApiClient.IConnectionCallbacks, GoogleApiClient.IOnConnectionFailedListener
    {
        public event System.EventHandler OnSpeedServiceConnection;
        public event System.EventHandler OnSpeedServiceConnectionFailed;

        public string ServiceType;

        // Interval in milliseconds between activity updates, so 10000 asks for one about every ten
        // seconds.
        private const int UPDATE_TIME = 10000;
        public const string SERVICE_ACTIVITY_RECOGNITION = "activity_recognition";
        public const string SERVICE_GPS = "gps";

        // Holds the candidate being tried: null before any attempt, then the activity recognition
        // name, then the gps name.
        private string CurrentServiceTest;
        // True while a probe runs; a connection is then only recorded and closed, with no updates
        // requested.
        private bool CheckOnly;

        public GoogleApiClient googleApiClient;

        public void CheckService()
        {
            // A stored result ends the check at once with the success event, and nothing connects.
            ServiceType = RetrieveSpeedCheckResult();
            if (ServiceType != null)
            {
                if (OnSpeedServiceConnection != null)
                {
                    OnSpeedServiceConnection(this, null);
                }
                return;
            }
            CheckOnly = false;
            if (ServiceType != null && googleApiClient != null)
            {
                if (OnSpeedServiceConnection != null)
                {
                    OnSpeedServiceConnection(this, null);
                }
                return;
            }
            // With nothing stored, StartService runs as a probe.
            CheckOnly = true;
            StartService();
        }

        public void StartService()
        {
            // A service that is already chosen and has a client is left alone.
            if (ServiceType != null && googleApiClient != null)
            {
                return;
            }
            // Any client from an earlier candidate is disconnected and released before the next
            // one is built.
            if (googleApiClient != null)
            {
                googleApiClient.Disconnect();
                googleApiClient.Dispose();
                googleApiClient = null;
            }
            // On a device where both connections fail, the first call finds null and tries
            // activity recognition. Its failure calls back here with the activity recognition name
            // and tries location services. That failure arrives with the gps name and fires
            // OnSpeedServiceConnectionFailed.
            switch (CurrentServiceTest)
            {
                case SERVICE_ACTIVITY_RECOGNITION:
                    {
                        CurrentServiceTest = SERVICE_GPS;
                        googleApiClient = new GoogleApiClient.Builder(Android.App.Application.Context)
                            .AddApi(LocationServices.API)
                            .AddConnectionCallbacks(this)
                            .AddOnConnectionFailedListener(this)
                            .Build();
                        googleApiClient.Connect();
                        break;
                    }
                case SERVICE_GPS:
                    {
                        // CurrentServiceTest stays at gps, so later calls keep reporting failure
                        // until StopService resets it.
                        CheckOnly = false;
                        if (OnSpeedServiceConnectionFailed != null)
                        {
                            OnSpeedServiceConnectionFailed(this, null);
                        }
                        break;
                    }
                default:
                    {
                        CurrentServiceTest = SERVICE_ACTIVITY_RECOGNITION;
                        googleApiClient = new GoogleApiClient.Builder(Android.App.Application.Context)
                            .AddApi(ActivityRecognition.API)
                            .AddConnectionCallbacks(this)
                            .AddOnConnectionFailedListener(this)
                            .Build();
                        googleApiClient.Connect();
                        break;
                    }
            }
        }

        public void StopService()
        {
            if (googleApiClient != null)
            {
                // The intent and request code match those used when requesting updates, so the
                // pending intent refers to the same registration.
                Intent intent = new Intent(Android.App.Application.Context, typeof(com.quavilor.galdebex.services.ActivityRecognitionService));
                PendingIntent pendingIntent = PendingIntent.GetService(Android.App.Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent);

                // Only an activity recognition client holds updates; a location services client
                // lacks that API.
                if (CurrentServiceTest == SERVICE_ACTIVITY_RECOGNITION)
                {
                    ActivityRecognition.ActivityRecognitionApi.RemoveActivityUpdates(googleApiClient, pendingIntent);
                }

                googleApiClient.Disconnect();
                googleApiClient.Dispose();
                googleApiClient = null;
            }
            // Reset so the next StartService tries activity recognition again.
            CurrentServiceTest = null;
            ServiceType = null;
        }

        public override void OnReceive(Context context, Intent intent)
        {
        }

        void GoogleApiClient.IConnectionCallbacks.OnConnected(Bundle connectionHint)
        {
            if (!CheckOnly && CurrentServiceTest == SERVICE_ACTIVITY_RECOGNITION)
            {
                Intent intent = new Intent(Android.App.Application.Context, typeof(com.quavilor.galdebex.services.ActivityRecognitionService));
                PendingIntent pendingIntent = PendingIntent.GetService(Android.App.Application.Context, 0, intent, PendingIntentFlags.UpdateCurrent);
                // Each update is delivered by starting ActivityRecognitionService through the
                // pending intent.
                ActivityRecognition.ActivityRecognitionApi.RequestActivityUpdates(googleApiClient, UPDATE_TIME, pendingIntent);
            }
            // Saved after the success event fires, so a handler can tell a first connection from a
            // stored one. On a probe the client is then stopped, which clears ServiceType in memory
            // but leaves it stored in preferences.
            ServiceType = CurrentServiceTest;
            if (OnSpeedServiceConnection != null)
            {
                OnSpeedServiceConnection(this, null);
            }
            StoreSpeedCheckResult();
            if (CheckOnly)
            {
                // A probe disconnects right away; the stored result lets CheckService answer next
                // time without connecting.
                StopService();
                CheckOnly = false;
            }
        }

        void GoogleApiClient.IConnectionCallbacks.OnConnectionSuspended(int cause)
        {
            if (googleApiClient != null)
            {
                // A suspended connection is retried on the same client instead of moving to the
                // next candidate.
                googleApiClient.Reconnect();
            }
        }

        void GoogleApiClient.IOnConnectionFailedListener.OnConnectionFailed(ConnectionResult result)
        {
            // Clearing the type lets StartService pass its early return and move to the next
            // candidate.
            ServiceType = null;
            StartService();
        }

        public string RetrieveSpeedCheckResult()
        {
            ISharedPreferences preferences = Android.App.Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
            // Returns null when no probe has succeeded yet, which CheckService treats as unknown.
            return preferences.GetString("speed_service_type", null);
        }

        private void StoreSpeedCheckResult()
        {
            ISharedPreferences preferences = Android.App.Application.Context.GetSharedPreferences("global", FileCreationMode.Private);
            ISharedPreferencesEditor editor = preferences.Edit();
            editor.PutString("speed_service_type", ServiceType);
            editor.Commit();
        }
    }
}
