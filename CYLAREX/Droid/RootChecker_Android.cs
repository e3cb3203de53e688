/*
 * Reports whether the device looks rooted, using the RootBeer library's checks except the BusyBox
 * one.
 */
using Android.App;
using CYLAREX.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(RootChecker_Android))]
namespace CYLAREX.Droid
{
    public class RootChecker_Android : IRootChecker
    {
        private Com.Scottyab.Rootbeer.RootBeer __rootBeer;
        /// <summary>
        /// Creates the RootBeer instance on first use with the application context and reuses it
        /// afterwards.
        /// </summary>
        private Com.Scottyab.Rootbeer.RootBeer _rootBeer
        {
            get {
                if (__rootBeer == null)
                {
                    __rootBeer = new Com.Scottyab.Rootbeer.RootBeer(Android.App.Application.Context);
                }

                return __rootBeer;
            }
        }


        public RootChecker_Android()
        {
        }
        public bool IsRooted()
        {
            return _rootBeer.IsRootedWithoutBusyBoxCheck;
        }
    }
}
