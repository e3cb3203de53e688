using Xamarin.Forms;

namespace CYLAREX
{
    /// <summary>
    /// Scans a code with the camera, or from a gallery image when the user asks for one, answers the
    /// page's call with the text and leaves.
    /// </summary>
    public class ScannerPage : ContentPage
    {
        readonly string _CallId;

        public ScannerPage(string callId)
        {
            _CallId = callId;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            var imagePicker = DependencyService.Get<IImagePicker>();
            var text = await imagePicker.ScanAsync();
            if (text == "@KTBOPENGALLERY@")
            {
                text = await imagePicker.DecodeImageAsync();
            }
            WebViewRequestHandler.Instance.SendResponse("success", _CallId, text);
            await Navigation.PopAsync();
        }
    }
}
