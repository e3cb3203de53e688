namespace CYLAREX.Droid
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.0.99")]
    public partial class Resource
    {
        static Resource()
        {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Drawable
        {
            public const int push_icon = 0x7f020000;
        }

        public partial class Id
        {
            public const int close_iv = 0x7f050000;
            public const int line = 0x7f050001;
            public const int toolbar_item_photo_library = 0x7f050002;
        }

        public partial class Layout
        {
            public const int customOverlayView = 0x7f030000;
        }
    }
}
