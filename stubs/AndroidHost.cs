// Stand-in for the Android host (Android.Content.Intent, Android.Net.Uri and MonoGame's
// AndroidGameActivity behind Game.Activity), which the desktop build does not have.
// StartActivity writes the intent's action and data to the console instead of opening them.
using System;

namespace Android.Net
{
    public class Uri
    {
        public string Text;

        public static Uri Parse(string _Text)
        {
            return new Uri() { Text = _Text };
        }

        public override string ToString()
        {
            return Text;
        }
    }
}

namespace Android.Content
{
    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public string Action;
        public Android.Net.Uri Data;

        public Intent(string _Action)
        {
            Action = _Action;
        }

        public Intent SetData(Android.Net.Uri _Data)
        {
            Data = _Data;
            return this;
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public class AndroidGameActivity
    {
        public void StartActivity(Android.Content.Intent _Intent)
        {
            Console.WriteLine("StartActivity " + _Intent.Action + " " + _Intent.Data);
        }
    }

    public static class AndroidGameActivityHost
    {
        static readonly AndroidGameActivity Current = new AndroidGameActivity();

        extension(Game)
        {
            /// <summary>
            /// The activity the game runs in (Game.Activity on Android)
            /// </summary>
            public static AndroidGameActivity Activity => Current;
        }
    }
}
