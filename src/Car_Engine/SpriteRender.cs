/*
 * Draws billboards for map objects, flags, particles and plain point sprites as user primitives.
 * The constructor loads the textures and fills two shared scratch arrays, each of 6000 vertices
 * (1000 quads of six vertices), with fixed texture coordinates. Each draw call then writes only
 * positions, and colours where needed, for the quads it emits, and draws Count*2 triangles from
 * the start of the array. Most billboards turn only around the vertical Z axis. They face the
 * horizontal direction from the camera, whose position comes from inverting the view matrix.
 * Because the arrays are shared, each method finishes its draw before another one overwrites them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Car_Engine
{
public class SpriteRender
{

    public SpriteRender(Options _Options, GraphicsDevice _GraphicsDevice, ContentManager _Content)
    {
        Options = _Options;
        GraphicsDevice = _GraphicsDevice;
        // Flag is the texture DrawFlags uses; Dust is the default texture for the particle Draw.
        Flag = _Content.Load <Texture2D>("Flag");
        // The order of these Add calls sets the mapping from DrawObjects' _Texture index to a
        // texture.
        MapObjectsTextures.Add(_Content.Load <Texture2D>("MapObjects\\Tree0"));
        MapObjectsTextures.Add(_Content.Load <Texture2D>("MapObjects\\Tree1"));
        MapObjectsTextures.Add(_Content.Load <Texture2D>("MapObjects\\Tree2"));
        MapObjectsTextures.Add(_Content.Load <Texture2D>("MapObjects\\Tree3"));
        MapObjectsTextures.Add(_Content.Load <Texture2D>("MapObjects\\Tree4"));
        MapObjectsTextures.Add(_Content.Load <Texture2D>("MapObjects\\Column"));
        MapObjectsTextures.Add(_Content.Load <Texture2D>("MapObjects\\Cone"));
        Dust = _Content.Load <Texture2D>("Particals\\Dust");
        Effect = new AlphaTestEffect(GraphicsDevice);
        BasicEffect = new BasicEffect(GraphicsDevice);

        // A unit quad stands in the Y-Z plane from z=0 to z=1, with V=1 on the bottom edge, built
        // as two triangles.
        VertexPositionTexture[] Vertices = new VertexPositionTexture[6];
        float HalfSize = 0.5f;
        Vertices[0] = new VertexPositionTexture(new Vector3(0, -HalfSize, 0), new Vector2(0, 1));
        Vertices[1] = new VertexPositionTexture(new Vector3(0, HalfSize, 0), new Vector2(1, 1));
        Vertices[2] = new VertexPositionTexture(new Vector3(0, -HalfSize, 1), new Vector2(0, 0));
        Vertices[3] = new VertexPositionTexture(new Vector3(0, -HalfSize, 1), new Vector2(0, 0));
        Vertices[4] = new VertexPositionTexture(new Vector3(0, HalfSize, 1), new Vector2(1, 0));
        Vertices[5] = new VertexPositionTexture(new Vector3(0, HalfSize, 0), new Vector2(1, 1));
        Sprite = new VertexBuffer(GraphicsDevice, typeof(VertexPositionTexture), Vertices.Length, BufferUsage.WriteOnly);
        Sprite.SetData <VertexPositionTexture> (Vertices);

        // Each quad's six vertices run bottom-left, bottom-right, top-left, top-left, top-right,
        // bottom-right. The draw methods write positions in this same order, so these UVs are
        // never rewritten.
        VertexPT = new VertexPositionTexture[3000 * 2];
        for (int I = 0; I < VertexPT.Length / 6; I++)
        {
            VertexPT[I * 6] = new VertexPositionTexture(new Vector3(), new Vector2(0, 1));
            VertexPT[I * 6 + 1] = new VertexPositionTexture(new Vector3(), new Vector2(1, 1));
            VertexPT[I * 6 + 2] = new VertexPositionTexture(new Vector3(), new Vector2(0, 0));
            VertexPT[I * 6 + 3] = new VertexPositionTexture(new Vector3(), new Vector2(0, 0));
            VertexPT[I * 6 + 4] = new VertexPositionTexture(new Vector3(), new Vector2(1, 0));
            VertexPT[I * 6 + 5] = new VertexPositionTexture(new Vector3(), new Vector2(1, 1));
        }

        VertexPCT = new VertexPositionColorTexture[3000 * 2];
        // The bound is taken from VertexPT, which has the same 6000 length.
        for (int I = 0; I < VertexPT.Length / 6; I++)
        {
            // White is only the starting colour; DrawFlags and the particle Draw overwrite it for
            // each quad they emit.
            VertexPCT[I * 6] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(0, 1));
            VertexPCT[I * 6 + 1] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(1, 1));
            VertexPCT[I * 6 + 2] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(0, 0));
            VertexPCT[I * 6 + 3] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(0, 0));
            VertexPCT[I * 6 + 4] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(1, 0));
            VertexPCT[I * 6 + 5] = new VertexPositionColorTexture(new Vector3(), Color.White, new Vector2(1, 1));
        }

    }

    /// <summary>
    /// Draws every object with T above 100 whose box is in the frustum, as a billboard using
    /// MapObjectsTextures[_Texture]. It returns at once when _Texture is past the end of the list.
    /// </summary>
    public void DrawObjects(List <MapObject> _Objects, Track _Track, Matrix _View, Matrix _Proj, BoundingFrustum _CameraFrustum, int _Texture)
    {
        if (MapObjectsTextures.Count <= _Texture)
            return;

        Effect.View = _View;
        Effect.Projection = _Proj;
        Effect.VertexColorEnabled = false;
        // With AlphaTestEffect's default comparison, texels with alpha of 100 or less are
        // discarded, so they write no depth under the opaque blend.
        Effect.ReferenceAlpha = 100;
        Effect.Texture = MapObjectsTextures[_Texture];

        GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        GraphicsDevice.RasterizerState = RasterizerState.CullNone;
        GraphicsDevice.BlendState = BlendState.Opaque;
        GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;

        // The inverse of the view matrix maps the view-space origin to the camera position in the
        // world.
        Vector3 Start = Vector3.Transform(Vector3.Zero, Matrix.Invert(_View));
        Vector3 Size = new Vector3(3.0f, 3.0f, 10.0f);

        int Count = 0;
        for (int I = 0; I < _Objects.Count; I++)
        {
            MapObject MO = _Objects[I];
            
            // Map coordinates are scaled by MeterInPixel into world units. The base is set 0.5
            // below the track height at that point.
            Vector3 Position = new Vector3(MO.X, MO.Y, 0) * _Track.MeterInPixel;
            Position.Z = _Track.GetHeigh(new Vector2(Position.X, Position.Y)) - 0.5f;

            // The size depends on the list index rather than the object. For example, I=3 gives
            // scale 5+3=8, so the half-width is 20 and the height 80.
            Size = new Vector3(2.5f, 2.5f, 10.0f) * (5 + I % 8);

            // Types 254 and 253 replace the size and lift the base. For 254 the half-width is
            // 0.125/1.5≈0.083 and the height ≈1.33.
            if (MO.T == 254)
            {            
                Size = new Vector3(0.5f / 4, 0.5f / 4, 2.0f)/1.5f;
                Position.Z += 0.4f;
            }

            if (MO.T == 253)
            {            
                Size = new Vector3(1.0f, 1.0f, 2.0f);
                Position.Z += 0.55f;
            }

            // The box spans ±Size.X and ±Size.Y around the base and Size.Z upward. It is used only
            // for the frustum test.
            BoundingBox BB = new BoundingBox(Position - new Vector3(Size.X, Size.Y, 0.0f), Position + Size);

                if (_CameraFrustum.Intersects(BB))
                {
                    Vector3 SpriteDir = Position - Start;
                    SpriteDir.Z = 0;
                    SpriteDir.Normalize();

                    // The perpendicular to the horizontal view direction, scaled to Size.X, gives
                    // the quad's half-width vector.
                    Vector2 Offset = new Vector2(-SpriteDir.Y, SpriteDir.X) * Size.X;

                    // Objects at 100 or below are flags, left to DrawFlags. Drawing also needs
                    // Options.MapObjects. The capacity test admits at most 1000 quads; any more
                    // are dropped.
                    if (MO.T > 100)
                        if (Options.MapObjects == true)
                        if (Count * 6 + 5 < VertexPT.Length)
                    {
                        VertexPT[Count * 6].Position = new Vector3(-Offset, 0) + Position;
                        VertexPT[Count * 6 + 1].Position = new Vector3(Offset, 0) + Position;
                        VertexPT[Count * 6 + 2].Position = new Vector3(-Offset, Size.Z) + Position;
                        VertexPT[Count * 6 + 3].Position = new Vector3(-Offset, Size.Z) + Position;
                        VertexPT[Count * 6 + 4].Position = new Vector3(Offset, Size.Z) + Position;
                        VertexPT[Count * 6 + 5].Position = new Vector3(Offset, 0) + Position;

                        Count++;
                    }
                }
        }

        // The pass is applied even when Count is 0. Each quad is two triangles.
        Effect.CurrentTechnique.Passes[0].Apply();
        if (Count != 0)
        GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, VertexPT, 0, Count * 2);
    }

    /// <summary>
    /// Draws every object with T up to 100 as a flag billboard 6 wide and 22 tall, tinted by a
    /// colour derived from T. There is no frustum test.
    /// </summary>
    public void DrawFlags(List <MapObject> _Objects, Track _Track, Matrix _View, Matrix _Proj)
    {
        Effect.View = _View;
        Effect.Projection = _Proj;
        Effect.ReferenceAlpha = 100;

        GraphicsDevice.DepthStencilState = DepthStencilState.Default;
        GraphicsDevice.RasterizerState = RasterizerState.CullNone;
        GraphicsDevice.BlendState = BlendState.Opaque;
        GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;

        Vector3 Start = Vector3.Transform(Vector3.Zero, Matrix.Invert(_View));
        Vector3 Size = new Vector3(3.0f, 3.0f, 10.0f);
        int Count = 0;
        for (int I = 0; I < _Objects.Count; I++)
        {
            MapObject MO = _Objects[I];
            
            Vector3 Position = new Vector3(MO.X, MO.Y, 0) * _Track.MeterInPixel;
            Position.Z = _Track.GetHeigh(new Vector2(Position.X, Position.Y)) - 0.5f;

            Vector3 SpriteDir = Position - Start;
            SpriteDir.Z = 0;
            SpriteDir.Normalize();

            // Offset has unit length here; the component-wise multiply with Size below scales it.
            Vector2 Offset = new Vector2(-SpriteDir.Y, SpriteDir.X);

            if (MO.T <= 100)
            {
                int Type = MO.T;

                // Type 2 shares type 1's colour.
                if (Type == 2)
                    Type = 1;

                // For example, type 1 gives (12345%256, 1234%256, 123%256) = (57, 210, 123).
                Color TeamColor = new Color(Type * 12345 % 256, Type * 1234 % 256, Type * 123 % 256);

                Size = new Vector3(3.0f, 3.0f, 22.0f);
                // The component-wise product puts the bottom edge at ±3 horizontally and the top
                // edge 22 above the base.
                VertexPCT[Count * 6].Position = new Vector3(-Offset, 0) * Size + Position;
                VertexPCT[Count * 6 + 1].Position = new Vector3(Offset, 0) * Size + Position;
                VertexPCT[Count * 6 + 2].Position = new Vector3(-Offset, 1) * Size + Position;
                VertexPCT[Count * 6 + 3].Position = new Vector3(-Offset, 1) * Size + Position;
                VertexPCT[Count * 6 + 4].Position = new Vector3(Offset, 1) * Size + Position;
                VertexPCT[Count * 6 + 5].Position = new Vector3(Offset, 0) * Size + Position;

                VertexPCT[Count * 6].Color = TeamColor;
                VertexPCT[Count * 6 + 1].Color = TeamColor;
                VertexPCT[Count * 6 + 2].Color = TeamColor;
                VertexPCT[Count * 6 + 3].Color = TeamColor;
                VertexPCT[Count * 6 + 4].Color = TeamColor;
                VertexPCT[Count * 6 + 5].Color = TeamColor;

                Count++;
            }
        }

        // Vertex colour is switched on so each quad's TeamColor tints the Flag texture. It is set
        // before Apply so the pass uses it.
        Effect.VertexColorEnabled = true;
        Effect.Texture = Flag;

        Effect.CurrentTechnique.Passes[0].Apply();
        if (Count != 0)
        GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, VertexPCT, 0, Count * 2);
    }

    /// <summary>
    /// Draws the particles with the Dust texture.
    /// </summary>
    public void Draw(Particals _Particals, Track _Track, Matrix _View, Matrix _Proj)
    {
        Draw(_Particals, _Track, _View, _Proj, Dust);
    }

    /// <summary>
    /// Draws each particle as an alpha-blended billboard. Its size grows with P.Time and its
    /// brightness falls as Time nears LiveTime. Depth is read but not written, so particles do not
    /// hide one another.
    /// </summary>
    public void Draw(Particals _Particals, Track _Track, Matrix _View, Matrix _Proj, Texture2D _Texture)
    {
        Effect.View = _View;
        Effect.Projection = _Proj;
        Effect.VertexColorEnabled = true;
        // A reference of 0 discards only fully transparent texels; blending handles the rest.
        Effect.ReferenceAlpha = 0;
        Effect.Texture = _Texture;
        // This diffuse tint stays on the shared Effect afterwards, because DrawObjects and
        // DrawFlags do not reset it.
        Effect.DiffuseColor = new Vector3(1.0f, 0.95f, 0.9f);

        GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
        GraphicsDevice.RasterizerState = RasterizerState.CullNone;
        GraphicsDevice.BlendState = BlendState.AlphaBlend;
        GraphicsDevice.SamplerStates[0] = SamplerState.PointClamp;

        Vector3 Start = Vector3.Transform(Vector3.Zero, Matrix.Invert(_View));
        int Count = 0;

        foreach (Particals.Partical P in _Particals.ParticalsList)
        {
            Vector3 Position = P.Position;
            // For example, Time 0.3 gives a quad 1.0 wide per side-offset and 1.0 tall.
            float Size = P.Time + 0.7f;
            // For example, 0.04 of life left gives 1.5*0.2=0.3. From about 0.111 left upward, the
            // cap of 0.5 applies. Color.White times this scales alpha too, so the sprite fades as
            // well as darkens.
            float Brightness = (float)(Math.Sqrt(P.LiveTime - P.Time)) * 1.5f;

            if (Brightness > 0.5f) Brightness = 0.5f;
            var CL = Color.White * Brightness;

            // The particle's Z is taken as a height above the track and becomes world height here.
            Position.Z += _Track.GetHeigh(new Vector2(Position.X, Position.Y));

            Vector3 SpriteDir = Position - Start;
            
            // The quad moves 0.3 units toward the camera along the full 3D line of sight, before
            // the direction is flattened for the facing.
            Position += Vector3.Normalize(-SpriteDir) * 0.3f;

            SpriteDir.Z = 0;
            SpriteDir.Normalize();

            Vector2 Offset = new Vector2(-SpriteDir.Y, SpriteDir.X);

            VertexPCT[Count * 6].Position = new Vector3(-Offset, 0) * Size + Position;
            VertexPCT[Count * 6 + 1].Position = new Vector3(Offset, 0) * Size + Position;
            VertexPCT[Count * 6 + 2].Position = new Vector3(-Offset, 1) * Size + Position;
            VertexPCT[Count * 6 + 3].Position = new Vector3(-Offset, 1) * Size + Position;
            VertexPCT[Count * 6 + 4].Position = new Vector3(Offset, 1) * Size + Position;
            VertexPCT[Count * 6 + 5].Position = new Vector3(Offset, 0) * Size + Position;
            VertexPCT[Count * 6].Color = CL;
            VertexPCT[Count * 6 + 1].Color = CL;
            VertexPCT[Count * 6 + 2].Color = CL;
            VertexPCT[Count * 6 + 3].Color = CL;
            VertexPCT[Count * 6 + 4].Color = CL;
            VertexPCT[Count * 6 + 5].Color = CL;

            // After quad index 999 fills the last six vertices, it is counted and the loop stops.
            // At most 1000 particles are drawn, and the rest are skipped.
            if (Count * 6 + 6 >= VertexPCT.Length)
            {
                Count++;
                break;
            }
            Count++;
        }


        Effect.CurrentTechnique.Passes[0].Apply();
        if (Count != 0)
            GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, VertexPCT, 0, Count * 2);
    }

    /// <summary>
    /// Writes a quad centred on each point in _Sprites but draws only the first _Count. All the
    /// quads share one facing, taken from the view matrix instead of each sprite's own direction.
    /// </summary>
    public void Draw(List <Vector3> _Sprites, int _Count, float _Size, Texture2D _Texture, Matrix _View, Matrix _Proj)
    {
        // An empty list or a zero count draws nothing.
        if (_Sprites.Count == 0 || _Count == 0)
            return;

        Vector3 Origin = Vector3.Transform(Vector3.Zero, Matrix.Invert(_View));
        // UnitZ transformed by the transposed view gives the view's third column, the camera's Z
        // axis in world space. Flattening it gives the common facing.
        Vector3 Normal = Vector3.Transform(Vector3.UnitZ, Matrix.Transpose(_View));
        Vector3 Size = new Vector3(_Size);

        for (int I = 0; I < _Sprites.Count; I++)
        {
            Vector3 C = _Sprites[I];
            Vector3 SpriteDir = Normal;
            SpriteDir.Z = 0;
            SpriteDir.Normalize();

            Vector2 Offset = new Vector2(-SpriteDir.Y, SpriteDir.X);

            // The vertical runs from -_Size to +_Size, so each quad is 2*_Size tall and wide and
            // centred on C.
            VertexPT[I * 6].Position = new Vector3(-Offset, -1) * Size + C;
            VertexPT[I * 6 + 1].Position = new Vector3(Offset, -1) * Size + C;
            VertexPT[I * 6 + 2].Position = new Vector3(-Offset, 1) * Size + C;
            VertexPT[I * 6 + 3].Position = new Vector3(-Offset, 1) * Size + C;
            VertexPT[I * 6 + 4].Position = new Vector3(Offset, 1) * Size + C;
            VertexPT[I * 6 + 5].Position = new Vector3(Offset, -1) * Size + C;
        }

        // BasicEffect is used here without vertex colour. TextureEnabled must be on for the
        // texture to be sampled.
        BasicEffect.Texture = _Texture;
        BasicEffect.TextureEnabled = true;
        BasicEffect.World = Matrix.Identity;
        BasicEffect.View = _View;
        BasicEffect.Projection = _Proj;

        BasicEffect.CurrentTechnique.Passes[0].Apply();

        GraphicsDevice.BlendState = BlendState.AlphaBlend;
        GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
        GraphicsDevice.RasterizerState = RasterizerState.CullNone; 
        
        {
            // This draws _Count quads from the start of VertexPT, so _Count must not exceed the
            // number of sprites written above.
            GraphicsDevice.DrawUserPrimitives<VertexPositionTexture>(PrimitiveType.TriangleList, VertexPT, 0, _Count * 2);
        }
    }

    private VertexBuffer Sprite;
    /// <summary>
    /// The shared scratch vertices belong to whichever draw method runs. Their contents are valid
    /// only until the next draw method writes them.
    /// </summary>
    private VertexPositionTexture[] VertexPT;
    private VertexPositionColorTexture[] VertexPCT;
    private Texture2D Flag ; 
    private Texture2D Dust;
    private GraphicsDevice GraphicsDevice;
    private AlphaTestEffect Effect;
    private BasicEffect BasicEffect;
    /// <summary>
    /// A position in this list is the _Texture value passed to DrawObjects.
    /// </summary>
    private List <Texture2D> MapObjectsTextures = new List <Texture2D>();
    /// <summary>
    /// The MapObjects flag switches the tree and object billboards in DrawObjects.
    /// </summary>
    private Options Options; 
}
};
