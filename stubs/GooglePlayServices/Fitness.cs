// Stand-in for Google Play services Auth and Fitness: a plain sign-in service, the account's consent and the day's steps from the device profile's "google".
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Stubs;

namespace Android.Gms.Auth.Api.SignIn
{
    public interface IGoogleSignInOptionsExtension : Android.Runtime.IJavaObject { }

    public class GoogleSignInAccount : Java.Lang.Object
    {
        static bool granted;
        static GoogleSignInAccount() { Phone.Resetting += () => granted = false; }
        internal static bool Granted => granted || Phone.Get("google.granted", false);
        internal static void Grant() => granted = true;
    }

    public static class GoogleSignIn
    {
        public static GoogleSignInAccount GetAccountForExtension(Context context, IGoogleSignInOptionsExtension extension) => new GoogleSignInAccount();

        public static bool HasPermissions(GoogleSignInAccount account, IGoogleSignInOptionsExtension extension) => GoogleSignInAccount.Granted;

        /// <summary>
        /// No consent screen is shown: the answer comes from the profile's google.consent, and a
        /// grant made here is cleared when the phone resets.
        /// </summary>
        public static void RequestPermissions(Activity activity, int requestCode, GoogleSignInAccount account, IGoogleSignInOptionsExtension extension)
        {
            Phone.Print("window", "Google account consent: read step count");
            var consent = Phone.Get("google.consent", false);
            if (consent) GoogleSignInAccount.Grant();
            activity.SendResult(requestCode, consent ? Result.Ok : Result.Canceled, null);
        }
    }
}

namespace Android.Gms.Fitness
{
    using Android.Gms.Fitness.Data;

    public class FitnessOptions : Java.Lang.Object, Android.Gms.Auth.Api.SignIn.IGoogleSignInOptionsExtension
    {
        public const int AccessRead = 0;

        public static Builder InvokeBuilder() => new Builder();

        public class Builder
        {
            /// <summary>
            /// Both arguments are ignored, so the built options carry no scopes and every
            /// permission check rests on GoogleSignInAccount.Granted alone.
            /// </summary>
            public Builder AddDataType(DataType dataType, int access) => this;
            public FitnessOptions Build() => new FitnessOptions();
        }
    }

    public static class FitnessClass
    {
        public static HistoryClient GetHistoryClient(Context context, Android.Gms.Auth.Api.SignIn.GoogleSignInAccount account) => new HistoryClient();
    }

    public class HistoryClient : Java.Lang.Object
    {
        public Task<DataSet> ReadDailyTotalAsync(DataType dataType)
        {
            var answer = new TaskCompletionSource<DataSet>();
            Phone.Post(() =>
            {
                if (!Android.Gms.Auth.Api.SignIn.GoogleSignInAccount.Granted) answer.SetException(new Java.Lang.Exception("4: SIGN_IN_REQUIRED"));
                else answer.SetResult(new DataSet(Phone.Get("google.steps", 0)));
            });
            return answer.Task;
        }
    }
}

namespace Android.Gms.Fitness.Data
{
    public class DataType : Java.Lang.Object
    {
        public static readonly DataType TypeStepCountDelta = new DataType();
    }

    public class Field : Java.Lang.Object
    {
        public static readonly Field FieldSteps = new Field();
    }

    public class Value : Java.Lang.Object
    {
        readonly int value;
        internal Value(int value) { this.value = value; }
        public int AsInt() => value;
    }

    public class DataPoint : Java.Lang.Object
    {
        readonly int steps;
        internal DataPoint(int steps) { this.steps = steps; }
        public Value GetValue(Field field) => new Value(steps);
    }

    public class DataSet : Java.Lang.Object
    {
        internal DataSet(int steps) { DataPoints = steps > 0 ? new List<DataPoint> { new DataPoint(steps) } : new List<DataPoint>(); }
        public bool IsEmpty => DataPoints.Count == 0;
        public IList<DataPoint> DataPoints { get; }
    }
}
