// Stand-in for Plugin.CurrentActivity: once initialised with the application, it follows the resumed activity.
namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation
    {
        Android.App.Application application;

        public void Init(Android.App.Application application) => this.application = application;

        public Android.App.Activity Activity => application == null ? null : Android.App.Activity.Resumed;
    }
}
