using CYLAREX;
using CYLAREX.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Brightness_Android))]
namespace CYLAREX.Droid
{
    /// <summary>
    /// The brightness of the activity's window, from 0 to 1; -1 follows the phone's setting.
    /// </summary>
    public class Brightness_Android : IBrightness
    {
        public void SetBrightness(float brightness)
        {
            var window = MainActivity.CurrentActivity.Window;
            var attributes = window.Attributes;
            attributes.ScreenBrightness = brightness;
            window.Attributes = attributes;
        }

        public float GetBrightness()
        {
            return MainActivity.CurrentActivity.Window.Attributes.ScreenBrightness;
        }
    }
}
