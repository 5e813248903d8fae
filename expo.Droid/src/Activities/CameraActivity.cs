/*
 * Declares a portrait-locked activity whose creation only runs the base setup, with no layout or
 * views of its own.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace expo.Droid.Activities
{
    [Activity(Label = "CameraActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class CameraActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
