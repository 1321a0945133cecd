/*
 * Holds a static IntersectsFast method that takes a frustum and a box; its body is empty, so a
 * call returns without doing anything.
 */
using Microsoft.Xna.Framework;
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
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
