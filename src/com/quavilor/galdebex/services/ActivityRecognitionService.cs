/*
 * Receives activity recognition updates as intents, takes the most probable activity from each one
 * and starts BackgroundService with an extra naming that activity. Vehicle and bicycle results
 * always pass on together with their confidence. An on-foot result needs a confidence of at least
 * CONFIDENT and a still result at least 30. The other known kinds are dropped. The types list only
 * turns a type number into a readable name for the debug log.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Location;
using Android.OS;
using System.Collections.Generic;

namespace com.quavilor.galdebex.services
{
    [Service(Label = "ActivityRecognitionService")]
    [IntentFilter(new string[] { "com.quavilor.galdebex.services.ActivityRecognitionService" })]
    public class ActivityRecognitionService : IntentService
    {
        // Minimum confidence for passing on an on-foot result.
        private const int CONFIDENT = 50;

        private List<string> types;
        private static readonly string TAG = typeof(ActivityRecognitionService).FullName;
        private IBinder binder;

        public ActivityRecognitionService()
        {
            // Indexed by the activity type number, so the order must follow those numbers; it is
            // used only for logging.
            this.types = new List<string>
                {
                    "vehicle",
                    "bicycle",
                    "onfoot",
                    "still",
                    "unknown",
                    "tilting",
                    "not_defined_6",
                    "walking",
                    "running",
                };
        }

        protected override void OnHandleIntent(Intent intent)
        {
            Android.Util.Log.Debug(TAG, "OnHandleIntent : " + intent);
            // Intents without a recognition result are ignored.
            if (ActivityRecognitionResult.HasResult(intent))
            {
                ActivityRecognitionResult result = ActivityRecognitionResult.ExtractResult(intent);
                OnDetectedActivity(result.MostProbableActivity);
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            Android.Util.Log.Debug(TAG, "OnBind : " + intent);
            // A new binder is made on each bind, and it only hands back this service instance.
            binder = new ActivityRecognitionServiceBinder(this);
            return binder;
        }

        void OnDetectedActivity(DetectedActivity activity)
        {
            int type = activity.Type;
            int confident = activity.Confidence;

            Intent service = new Intent(this, typeof(BackgroundService));

            // Types outside the list are logged by their number instead of a name.
            if (activity.Type != -1 && activity.Type < this.types.Count)
            {
                Android.Util.Log.Debug(TAG, "On Detected Activity, type : " + this.types[type] + ", confidence : " + confident);
            }
            else
            {
                Android.Util.Log.Debug(TAG, "On Detected Activity, type : " + type + ", confidence : " + confident);
            }

            switch (type)
            {
                case DetectedActivity.InVehicle:

                    service.PutExtra("extra_activity_confidence", confident);
                    service.PutExtra("extra_activity", "activity_vehicle");
                    this.StartService(service);
                    break;

                case DetectedActivity.OnBicycle:

                    service.PutExtra("extra_activity_confidence", confident);
                    service.PutExtra("extra_activity", "activity_bicycle");
                    this.StartService(service);
                    break;

                case DetectedActivity.OnFoot:

                    // For example, on foot at confidence 45 is dropped, while still at 45 passes
                    // its lower bar of 30 and is sent.
                    if (confident < CONFIDENT)
                    {
                        return;
                    }
                    // On foot and still are sent without the confidence extra, unlike vehicle and
                    // bicycle.
                    service.PutExtra("extra_activity", "activity_on_foot");
                    this.StartService(service);
                    break;

                case DetectedActivity.Still:

                    if (confident < 30)
                    {
                        return;
                    }
                    service.PutExtra("extra_activity", "activity_still");
                    this.StartService(service);
                    break;

                // These kinds are recognised but start nothing.
                case DetectedActivity.Unknown:
                case DetectedActivity.Tilting:
                case DetectedActivity.Walking:
                case DetectedActivity.Running:

                    break;

                default:

                    Android.Util.Log.Debug(TAG, "Unknown activity-type, not in constants : " + activity.Type + ", confidence : " + confident);
                    break;
            }
        }
    }

    public class ActivityRecognitionServiceBinder : Binder
    {
        private readonly com.quavilor.galdebex.services.ActivityRecognitionService service;

        public ActivityRecognitionServiceBinder(com.quavilor.galdebex.services.ActivityRecognitionService service)
        {
            this.service = service;
        }

        public com.quavilor.galdebex.services.ActivityRecognitionService GetActivityRecognitionService()
        {
            return service;
        }
    }
}
