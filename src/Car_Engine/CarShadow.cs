/*
 * Draws a car's shadow as a textured grid laid over the track surface. DrawToTrack samples the
 * track height under a 3×3 grid of cells centred on the car and writes two triangles per cell into
 * the shared Vertex buffer. It maps the shadow texture onto them through a transform that follows
 * the car's heading and wheel layout. The car's height above the ground sets both the shadow's
 * opacity and its width, and no shadow is drawn once the car is high enough. The buffer and effect
 * are created once in the constructor and reused on every call.
 */
namespace Car_Engine
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class CarShadow
    {
        /// <summary>
        /// Six vertices per grid cell, forming two triangles. The array is sized from Size once in
        /// the constructor, so Size must not change afterwards or the fill loop indexes past its
        /// end.
        /// </summary>
        public VertexPositionTexture[] Vertex;
        public BasicEffect BasicEffect;
        public GraphicsDevice GraphicsDevice;
        public int Size = 3;

        public CarShadow(GraphicsDevice _GraphicsDevice)
        {
            this.Vertex = new VertexPositionTexture[this.Size * this.Size * 6];
            this.GraphicsDevice = _GraphicsDevice;
            this.BasicEffect = new BasicEffect(this.GraphicsDevice);
        }

        public void DrawToTrack(Car _Car, Texture2D _Texture, Track _Track, Matrix _View, Matrix _Proj)
        {
            Vector2 Center = new Vector2(_Car.Physics.Position.X, _Car.Physics.Position.Y);
            float CarRotationZ = _Car.Physics.CarRotationZ + MathHelper.PiOver2;
            float TexSize = 6;
            // Height of the car above the track under its centre, less 0.5. Divisor drops by 0.2
            // per unit: height 2.5 gives 0.5, and height 5 or more gives 0 or less, so nothing is
            // drawn. A car lower than 0.5 would push it above 1, hence the clamp.
            float height = _Car.Physics.Position.Z - _Track.GetHeigh(Center) - 0.5f;
            float Divisor = 1 - height * 0.2f;
            if (Divisor <= 0)
            {
                return;
            }

            if (Divisor > 1)
            {
                Divisor = 1;
            }

            float WidthEx;
            float HeightEx;
            float WheelsXOffset = 0f;
            float WheelsYOffset = 0f;
            float FrontWheelsX = 0f;
            // Averages the absolute wheel offsets along X and along Y. FrontWheelsX is the signed
            // X mean divided by a further 6, which shifts the texture along Y when the wheels sit
            // off-centre.
            for (int i = 0; i < _Car.Physics.Wheels.Count; i++)
            {
                WheelsXOffset += Math.Abs(_Car.Physics.Wheels[i].Position.X);
                WheelsYOffset += Math.Abs(_Car.Physics.Wheels[i].Position.Y);
                FrontWheelsX += _Car.Physics.Wheels[i].Position.X;
            }

            WheelsXOffset /= _Car.Physics.Wheels.Count;
            WheelsYOffset /= _Car.Physics.Wheels.Count;
            FrontWheelsX /= _Car.Physics.Wheels.Count * 6;
            // A higher car lowers Divisor and so raises WidthEx. For example, with a mean X offset
            // of 1.25, Divisor 1 gives 1.0 and Divisor 0.5 gives about 1.33, compressing the
            // texture along that axis.
            WidthEx = 2.5f / (WheelsXOffset * (Divisor + 1));
            HeightEx = 0.8f / WheelsYOffset;

            // XNA applies row-vector matrices left to right. Texture coordinates are first moved
            // so (0.5, 0.5) becomes the origin, then rotated against the car heading, scaled,
            // shifted by FrontWheelsX and moved back. Rotation and scaling therefore happen about
            // the texture centre.
            Matrix TransformationMatrix = Matrix.CreateTranslation(new Vector3(-0.5f, -0.5f, 0)) *
                                          Matrix.CreateRotationZ(-CarRotationZ) *
                                          Matrix.CreateScale(new Vector3(HeightEx, WidthEx, 0)) *
                                          Matrix.CreateTranslation(0, FrontWheelsX, 0) * 
                                          Matrix.CreateTranslation(new Vector3(0.5f, 0.5f, 0));

            // With TexSize 6 and Size 3, each cell is 2 world units and 1/3 of the texture wide.
            // Shifting Center by 3 makes the grid span the car position ±3 on both axes.
            float Offset = TexSize / Size;
            float Offset2 = 1.0f / Size;
            Center -= Vector2.One * 0.5f * TexSize;
            for (int ii = 0; ii < Size; ii++)
            {
                for (int i = 0; i < Size; i++)
                {
                    float h = 0f;

                    Vector2 P1 = Center + new Vector2(ii, i) * Offset;
                    Vector2 P2 = Center + new Vector2(ii + 1, i) * Offset;
                    Vector2 P3 = Center + new Vector2(ii, i + 1) * Offset;
                    Vector2 P4 = Center + new Vector2(ii + 1, i + 1) * Offset;

                    // Each corner takes the track height at its own position, so the shadow
                    // follows the ground's shape instead of lying flat.
                    Vector3 P1W = new Vector3(P1, _Track.GetHeigh(P1) + h);
                    Vector3 P2W = new Vector3(P2, _Track.GetHeigh(P2) + h);
                    Vector3 P3W = new Vector3(P3, _Track.GetHeigh(P3) + h);
                    Vector3 P4W = new Vector3(P4, _Track.GetHeigh(P4) + h);

                    P1 = new Vector2(ii, i) * Offset2;
                    P2 = new Vector2(ii + 1, i) * Offset2;
                    P3 = new Vector2(ii, i + 1) * Offset2;
                    P4 = new Vector2(ii + 1, i + 1) * Offset2;

                    P1 = Vector2.Transform(P1, TransformationMatrix);
                    P2 = Vector2.Transform(P2, TransformationMatrix);
                    P3 = Vector2.Transform(P3, TransformationMatrix);
                    P4 = Vector2.Transform(P4, TransformationMatrix);

                    // Cell (ii, i) owns slots (ii + 3i)*6 through +5. It holds triangles P1-P2-P3
                    // and P2-P4-P3, which share the diagonal P2-P3.
                    this.Vertex[(ii + (this.Size * i)) * 6] = new VertexPositionTexture(P1W, P1);
                    this.Vertex[(ii + (this.Size * i)) * 6 + 1] = new VertexPositionTexture(P2W, P2);
                    this.Vertex[(ii + (this.Size * i)) * 6 + 2] = new VertexPositionTexture(P3W, P3);
                    this.Vertex[(ii + (this.Size * i)) * 6 + 3] = new VertexPositionTexture(P2W, P2);
                    this.Vertex[(ii + (this.Size * i)) * 6 + 4] = new VertexPositionTexture(P4W, P4);
                    this.Vertex[(ii + (this.Size * i)) * 6 + 5] = new VertexPositionTexture(P3W, P3);
                }
            }

            this.BasicEffect.Texture = _Texture;
            this.BasicEffect.TextureEnabled = true;
            this.BasicEffect.World = Matrix.Identity;
            this.BasicEffect.View = _View;
            this.BasicEffect.Projection = _Proj;
            this.BasicEffect.LightingEnabled = false;
            this.BasicEffect.VertexColorEnabled = false;
            // The same Divisor that narrows the shadow also sets its opacity, so the shadow fades
            // as the car rises.
            this.BasicEffect.Alpha = Divisor;
            this.BasicEffect.CurrentTechnique.Passes[0].Apply();

            // Depth testing is off so the shadow, drawn at the track's own height, is not rejected
            // against the track's depth. Culling is off so both windings draw. These device states
            // stay set for whatever draws next.
            this.GraphicsDevice.DepthStencilState = DepthStencilState.None;
            this.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            this.GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            // Vertex.Length / 3 is the triangle count: 54 vertices give 18 triangles.
            this.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList, this.Vertex, 0, this.Vertex.Length / 3); 
        }
    }
}
