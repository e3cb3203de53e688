/*
 * Reads today's step total from Google Fit for the page. ReadStepCount reads with the same account
 * and options that GetAuthority asks consent for, and keeps the total in _StepCount. HealthHelper
 * reports the value from the last finished read, which is 0 before any read.
 */
using System.Threading.Tasks;
using Android.Gms.Auth.Api.SignIn;
using Android.Gms.Fitness;
using Android.Gms.Fitness.Data;
using CYLAREX;
using CYLAREX.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(HealthHelper_Android))]
namespace CYLAREX.Droid
{
    /// <summary>
    /// Today's step count from Google Fit. Consent is asked from MainActivity under REQUEST_OAUTH,
    /// and OnActivityResult completes MainActivity.SignInAcct with the answer.
    /// </summary>
    public class HealthHelper_Android : IHealthHelper
    {
        int _StepCount;

        FitnessOptions _FitnessOptions
        {
            // A new options object is built on each use, asking read access to step-count deltas
            // only.
            get { return FitnessOptions.InvokeBuilder().AddDataType(DataType.TypeStepCountDelta, FitnessOptions.AccessRead).Build(); }
        }

        public Task<bool> GetAuthority()
        {
            var activity = MainActivity.CurrentActivity;
            var account = GoogleSignIn.GetAccountForExtension(activity, _FitnessOptions);
            if (GoogleSignIn.HasPermissions(account, _FitnessOptions))
            {
                return Task.FromResult(true);
            }
            // Each request replaces SignInAcct, so the activity's answer completes only the latest
            // caller's task.
            activity.SignInAcct = new TaskCompletionSource<bool>();
            GoogleSignIn.RequestPermissions(activity, MainActivity.REQUEST_OAUTH, account, _FitnessOptions);
            return activity.SignInAcct.Task;
        }

        public async Task ReadStepCount()
        {
            var activity = MainActivity.CurrentActivity;
            var history = FitnessClass.GetHistoryClient(activity, GoogleSignIn.GetAccountForExtension(activity, _FitnessOptions));
            var dataSet = await history.ReadDailyTotalAsync(DataType.TypeStepCountDelta);
            // An empty daily total, as on a day with no recorded steps, gives 0; otherwise the
            // first data point's steps field is used.
            _StepCount = dataSet.IsEmpty ? 0 : dataSet.DataPoints[0].GetValue(Field.FieldSteps).AsInt();
        }

        public HealthInfo HealthHelper()
        {
            return new HealthInfo { Steps = _StepCount };
        }
    }
}
