// Stand-in for the Java interop base of Xamarin.Android (Java.Lang.Object, ICharSequence) and the small
// Android.OS, Android.Net, Android.Runtime and Android.Util types the app uses.
using System;
using System.Linq;

namespace Java.Lang
{
    /// <summary>Base of every "Java" object; here it holds nothing, so Dispose only ends its use.</summary>
    public class Object : IDisposable
    {
        public void Dispose() { }

        public static Object FromArray<T>(T[] items) => new JavaArray(items.Cast<object>().ToArray());

        public T[] ToArray<T>() => ((JavaArray)this).Items.Cast<T>().ToArray();
    }

    public interface ICharSequence : IDisposable { }

    sealed class JavaArray : Object
    {
        public readonly object[] Items;
        public JavaArray(object[] items) { Items = items; }
    }

    sealed class JavaString : Object, ICharSequence
    {
        readonly string s;
        public JavaString(string s) { this.s = s; }
        public override string ToString() => s;
    }
}

namespace Android
{
    public static class Resource
    {
        public static class Id
        {
            public const int Home = 16908332;
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly System.Collections.Generic.Dictionary<string, string> values = new();
        public void PutString(string key, string value) => values[key] = value;
    }

    /// <summary>The device's identity, read off the machine the device runs on.</summary>
    public static class Build
    {
        public static string Manufacturer => "Linux";
        public static string Model => Environment.MachineName;

        public static class VERSION
        {
            public static string Release => Environment.OSVersion.Version.ToString();
        }
    }

    public interface IBinder { }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => text;
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; } = 720;
        public float Density { get; } = 2f;
    }
}

// Namespaces the app imports but takes nothing from.
namespace Android.Text.Style { class Unused { } }
namespace Android.Hardware.Camera2 { class Unused { } }
namespace Android.AccessibilityServices { class Unused { } }
namespace Android.Provider { class Unused { } }
