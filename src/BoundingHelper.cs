using Microsoft.Xna.Framework;
using Android.Runtime;
using Microsoft.Xna.Framework.Storage;
using Android.Util;
using Bundle = Android.OS.Bundle;
using Java.Lang;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Java.Interop;
namespace Car_Engine
    {
    /// <summary>
    /// Класс, для работы с BoundingBox и BoundingFrustum
    /// </summary>
    public class BoundingHelper
        {
        public static void IntersectsFast(BoundingFrustum _Frustum,BoundingBox _BB)
            {
            }
        }
    }
