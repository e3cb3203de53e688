/*
 * A launcher screen that starts MainActivity and finishes itself at once; NoHistory also keeps it
 * off the back stack.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace CYLAREX.Droid
{
    [Activity(MainLauncher = true, NoHistory = true)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            StartActivity(new Intent(this, typeof(MainActivity)));
            Finish();
        }
    }
}
