/*
 * Loads a track from a folder of files (checkpoints, object markers, a float height map, a byte
 * material map and an optional map image), derives per-cell normals, colours a map texture and a
 * mini map, and passes heights and normals to TrackVertex to build vertex buffers. At run time it
 * answers height, normal and material queries in world meters by scaling positions through
 * MeterInPixel and the grid size. It renders the terrain as an 8x8 grid of chunks whose detail
 * level CameraUpdate picks each frame from camera distance and frustum visibility. Wheel skid
 * marks go into a pair of render targets that are swapped after each Begin/Draw/End trace cycle.
 * The constructor's load order matters: normals need heights, and the generated map texture and
 * mini map need both the material map and the heights or normals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Car_Engine
{
    public class Track
    {
        #region Paramethers

        /// <summary>
        /// Starts from defaults set in the constructor; LoadOptionsFromImage replaces it with
        /// values decoded from pixel bytes.
        /// </summary>
        public MapOptions Options;

        /// <summary>
        /// Comes from Map.png when present, otherwise generated from Material. ResetTrace copies it
        /// into the trace target, and Draw uses it when wheel traces are off.
        /// </summary>
        public Texture2D MapTexture;
        /// <summary>
        /// Built by CreateTypeTexture, which packs four neighbouring material codes into each
        /// texel's RGBA channels.
        /// </summary>
        public Texture2D TypeTexture;

        /// <summary>
        /// Set only when ReflectionMap.png exists and stays null otherwise, which is why Dispose
        /// checks it.
        /// </summary>
        public Texture2D ReflectionsTexture;

        /// <summary>
        /// Row-major grid indexed as x + HeightDataSize * y. GetHeigh and GenNormals multiply its
        /// values by H, while DoStep and CreateMiniMap use them unscaled.
        /// </summary>
        private float[] HeightData;
        /// <summary>
        /// Side length of the height grid. After a successful load it is forced to 512; if the file
        /// is absent it keeps its previous value.
        /// </summary>
        private int HeightDataSize;

        /// <summary>
        /// One detail level per terrain chunk in the 8x8 grid, written by CameraUpdate; -1 marks a
        /// chunk outside the view frustum.
        /// </summary>
        private int[] Quality = new int[64];

        /// <summary>
        /// Per chunk, the camera's horizontal distance to the chunk centre minus half a chunk side,
        /// in meters; Draw compares it with 50 to choose a shader technique.
        /// </summary>
        private float[] Distance = new float[64];

        /// <summary>
        /// One material code byte per cell, row-major, MaterialSize cells on a side.
        /// </summary>
        private byte[] Material;
        private int MaterialSize;

        private Texture2D HMap;

        private IndexBuffer MapIndexByffer;

        /// <summary>
        /// World meters per height-map cell. Every world-to-grid conversion divides by it.
        /// </summary>
        public float MeterInPixel;

        /// <summary>
        /// Vertical scale applied to the stored height values.
        /// </summary>
        public float H;

        /// <summary>
        /// One normal per height cell, filled by GenNormals. The last row and column stay zero
        /// vectors.
        /// </summary>
        private Vector3[] Normals;

        private List<Point>[] Pointers = new List<Point>[6];

        /// <summary>
        /// Eight lists indexed by category: 0 holds checkpoint end markers, 1 to 5 hold code-255
        /// objects spread by pixel index, 6 holds code 254 and 7 holds code 253.
        /// </summary>
        public List<List<MapObject>> Objects = new List<List<MapObject>>(new List<MapObject>[] { new List<MapObject>(), new List<MapObject>(), new List<MapObject>(), new List<MapObject>(), new List<MapObject>(), new List<MapObject>(), new List<MapObject>(), new List<MapObject>() });

        /// <summary>
        /// Gates in world meters, indexed by SetCarToStart.
        /// </summary>
        public List<Checkpoint> Checkpoints = new List<Checkpoint>();

        /// <summary>
        /// WheelTrace and WheelTraceTemp form a ping-pong pair. BeginDrawTrace copies WheelTrace
        /// into WheelTraceTemp, new marks are drawn onto WheelTraceTemp, and EndDrawTrace swaps the
        /// two.
        /// </summary>
        private RenderTarget2D WheelTrace;
        private RenderTarget2D WheelTraceTemp;
        private List<RenderTarget2D> WheelTraces = new List<RenderTarget2D>();

        /// <summary>
        /// Width x Height texture with one texel per height cell. It is also bound as the "Mask"
        /// parameter of MapEffect.
        /// </summary>
        public Texture2D MiniMap;

        /// <summary>
        /// Side length of the height grid in cells, used for world-to-grid scaling and for the
        /// chunk layout. It is 512 after construction.
        /// </summary>
        public int Width;
        public int Height;

        private GraphicsDevice GraphicsDevice;
        private BasicEffect BasicEffect;
        private Effect MapEffect;
        private TrackContent TrackContent;
        private TrackVertex TrackVertex;
        private string MapFolder;

        private SpriteBatch SpriteBatch;

        /// <summary>
        /// Settings read at draw time: track quality level, wheel-trace drawing and map texturing.
        /// </summary>
        private Options EOptions;

        private Texture2D MaterialTexture;

        #endregion

        #region Init

        struct VertexPositionColorNormalTexture : IVertexType
        {
            public Vector3 Position;
            public Color Color;
            public Vector3 Normal;
            public Vector2 Texture;

            
            public VertexPositionColorNormalTexture(Vector3 pos, Color c, Vector3 n, Vector2 tex)
            {
                this.Position = pos;
                this.Color = c;
                this.Normal = n;
                this.Texture = tex;
            }

            VertexDeclaration IVertexType.VertexDeclaration
            {
                get
                {
                    return VertexDeclaration;
                }
            }
            /// <summary>
            /// Offsets follow field order and size: a 12-byte Vector3 at 0, a 4-byte packed Color
            /// at 12, a Vector3 at 16 and a Vector2 at 28, which gives a 36-byte vertex. Reordering
            /// the struct fields requires matching offsets.
            /// </summary>
            public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
           (
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                 new VertexElement(12, VertexElementFormat.Color, VertexElementUsage.Color, 0),
                new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
               new VertexElement(16 + 12, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
           );

        }

        /// <summary>
        /// Map settings with a fixed 36-byte binary form that Save writes and the byte-array
        /// constructor reads.
        /// </summary>
        public class MapOptions
        {
            public float MetersInPixel { get; set; }
            public float Heihgt { get; set; }
            public Vector3 SunPosition { get; set; }
            public Color SunColor { get; set; }

            public int TextureHMapK { get; set; }

            public int HMapWidth;
            public int HMapHeight;
            /// <summary>
            /// Defaults used when no stored options are read; the Track constructor overwrites most
            /// of them.
            /// </summary>
            public MapOptions()
            {
                this.MetersInPixel = 1;
                this.Heihgt = 50;

                Vector3 sp = new Vector3(1, 1, 0.7f);
                sp.Normalize();

                this.SunPosition = sp;

                this.SunColor = new Color(255, 216, 0);


                this.TextureHMapK = 1;
            }

            public byte[] Save()
            {
                // The size adds up to 36 bytes: two floats, three sun-position floats, four colour
                // bytes, width and height ints, and the texture factor int.
                byte[] Data = new byte[4 + 4 + 12 + 4 + 2 * 4 + 4];


                // Buffer.BlockCopy copies the raw float bytes in machine byte order, which is the
                // order BitConverter uses when reading them back.
                Buffer.BlockCopy(new float[] { this.MetersInPixel }, 0, Data, 0, 4);

                Buffer.BlockCopy(new float[] { this.Heihgt }, 0, Data, 4, 4);

                Buffer.BlockCopy(new float[] { this.SunPosition.X, this.SunPosition.Y, this.SunPosition.Z }, 0, Data, 4 + 4, 12);

                byte[] c = new byte[4];
                c[0] = this.SunColor.R;
                c[1] = this.SunColor.G;
                c[2] = this.SunColor.B;
                c[3] = this.SunColor.A;

                Buffer.BlockCopy(c, 0, Data, 4 + 4 + 12, 4);



                // HMapWidth sits at byte 24 and HMapHeight at byte 28, matching the offsets the
                // reading constructor uses.
                Buffer.BlockCopy(new int[] { this.HMapWidth, this.HMapHeight }, 0, Data, 4 + 4 + 12 + 4, 2 * 4);



                Buffer.BlockCopy(new int[] { this.TextureHMapK }, 0, Data, 4 + 4 + 12 + 4 + 2 * 4, 4);

                return Data;
            }

            /// <summary>
            /// Reads the layout Save writes, starting at _Start, so _Data needs at least _Start +
            /// 36 bytes. SunColor comes from bytes _Start + 20 to _Start + 23 in R, G, B, A order.
            /// </summary>
            public MapOptions(byte[] _Data, int _Start)
            {
                MetersInPixel = BitConverter.ToSingle(_Data, _Start);

                Heihgt = BitConverter.ToSingle(_Data, _Start + 4);

                SunPosition = new Vector3(BitConverter.ToSingle(_Data, _Start + 8), BitConverter.ToSingle(_Data, _Start + 8 + 4), BitConverter.ToSingle(_Data, _Start + 8 + 8));

                SunColor = new Color((int)_Data[_Start + 8 + 12], (int)_Data[_Start + 8 + 13], (int)_Data[_Start + 8 + 14], (int)_Data[_Start + 8 + 15]);

                HMapWidth = BitConverter.ToInt32(_Data, _Start + 24);
                HMapHeight = BitConverter.ToInt32(_Data, _Start + 28);

                TextureHMapK = BitConverter.ToInt32(_Data, _Start + 32);
            }
        }

        /// <summary>
        /// LoadCheckpoints multiplies Position by 512, so it is a fraction of the grid side, and
        /// passes Rotation to Cos and Sin as radians.
        /// </summary>
        struct SCheckpoint
        {
            public Vector2 Position;
            public float Rotation;
        }

        /// <summary>
        /// Sets options and scale first, then loads the data files in dependency order, logging a
        /// timestamp and forcing a garbage collection between heavy steps. With the default
        /// _SizeHeight of 2, H becomes 300; _SizeHorizontal becomes MeterInPixel.
        /// </summary>
        public Track(string _Folder, GraphicsDevice _GraphicsDevice, SpriteBatch _SpriteBatch, Options _EOptions, Microsoft.Xna.Framework.Content.ContentManager _Content, TrackContent _TC, float _SizeHeight = 2, float _SizeHorizontal = 2)
        {
            this.GraphicsDevice = _GraphicsDevice;
            this.SpriteBatch = _SpriteBatch;

            this.BasicEffect = _TC.BasicEffect;
            this.MapEffect = _TC.MapEffect;
            this.TrackVertex = _TC.TrackVertex;

            this.TrackContent = _TC;

            this.MapFolder = _Folder;

            this.EOptions = _EOptions;

            this.MaterialTexture = _TC.MaterialTexture;

            Options = new MapOptions();
            Options.Heihgt = 150.0f * _SizeHeight;
            Options.HMapHeight = 512;
            Options.HMapWidth = 512;
            Options.SunColor = Color.Orange;
            Options.SunPosition = Vector3.Normalize(new Vector3(1, 1, 1));
            Options.TextureHMapK = 1;
            Options.MetersInPixel = _SizeHorizontal;

     
                // Width and Height end at 512. CameraUpdate derives its chunk columns as Width /
                // 64, which gives the 8 columns Draw loops over only at this size.
                Width = Options.HMapWidth;
                Height = Options.HMapHeight;
            Width = 512;
            Height = 512;


            // LoadCheckpoints scales gate ends by MeterInPixel, so these copies must be made
            // before it runs.
            MeterInPixel = Options.MetersInPixel;
            H = Options.Heihgt;

            LoadCheckpoints(_Folder);
           // objects_shadows stays null, so LoadMapTexture applies no object-shadow darkening
           // during construction.
           Color[] objects_shadows = null;
           LoadObjects(_Folder);

            // Ticks % 100000000 / 10000000 gives the seconds within a ten-second window with
            // sub-second precision, because one tick is 100 ns.
            Console.WriteLine("Start load HMap: " + DateTime.Now.ToString() + "   " + (DateTime.Now.Ticks % 100000000L) / 10000000.0f);
           LoadHeightMap(_Folder);
           GC.Collect();

            Console.WriteLine("Start gen Normals: " + DateTime.Now.ToString() + "   " + (DateTime.Now.Ticks % 100000000L) / 10000000.0f);
           // Needs HeightData and HeightDataSize from LoadHeightMap.
           GenNormals();
           GC.Collect();

            Console.WriteLine("Start load Material: " + DateTime.Now.ToString() + "   " + (DateTime.Now.Ticks % 100000000L) / 10000000.0f);
           // Throws if the material file is missing, which aborts the whole construction.
           LoadMaterial(_Folder);
           GC.Collect();

            Console.WriteLine("Start load Reflections: " + DateTime.Now.ToString() + "   " + (DateTime.Now.Ticks % 100000000L) / 10000000.0f);

            Console.WriteLine("Start load Texture: " + DateTime.Now.ToString() + "   " + (DateTime.Now.Ticks % 100000000L) / 10000000.0f);
          // The generated-texture path reads Material and Normals, so both loads above must come
          // first.
          LoadMapTexture(_Folder, objects_shadows);
            GC.Collect();


            Console.WriteLine("Start load VB: " + DateTime.Now.ToString() + "   " + (DateTime.Now.Ticks % 100000000L) / 10000000.0f);
            TrackVertex.UpdateVertexs(this.HeightData, this.Normals);
            GC.Collect();

            Console.WriteLine("Start create Mini Map: " + DateTime.Now.ToString() + "   " + (DateTime.Now.Ticks % 100000000L) / 10000000.0f);
            // Reads Material and HeightData, so it runs after both are loaded.
            CreateMiniMap();

            Console.WriteLine("Loading Complite: " + DateTime.Now.ToString() + "   " + (DateTime.Now.Ticks % 100000000L) / 10000000.0f);

        }
        #endregion

        #region Loads



        /// <summary>
        /// Treats the pixels of HMap as a byte stream: an int options length, the options at byte
        /// 4, then an int object-data length. The total header size is converted into whole texture
        /// rows and returned as a pixel count. Example: with HMapWidth 512 and TextureHMapK 1 a row
        /// holds 2048 bytes, so 36 + 100 + 8 = 144 bytes round up to one row, which returns 512.
        /// </summary>
        private Color[] LoadOptionsFromImage(ref int _OptionsDataLenth)
        {
            Color[] c = new Color[HMap.Width * HMap.Height];
            HMap.GetData<Color>(c);

            byte[] data = new byte[c.Length * 4];

            for (int i = 0; i < c.Length; i++)
            {
                data[i * 4 + 0] = c[i].R;
                data[i * 4 + 1] = c[i].G;
                data[i * 4 + 2] = c[i].B;
                data[i * 4 + 3] = c[i].A;
            }

            int OptionsDataLenth = BitConverter.ToInt32(data, 0);

            Options = new MapOptions(data, 4);

            int ObjectDataLenth = BitConverter.ToInt32(data, 4 + OptionsDataLenth);

            _OptionsDataLenth = OptionsDataLenth + ObjectDataLenth + 8;

            // Uses the width just decoded into Options, not the previous options.
            int twoBytesHeight = _OptionsDataLenth / (Options.HMapWidth * Options.TextureHMapK * 4);

            if (_OptionsDataLenth % (Options.HMapWidth * Options.TextureHMapK * 4) != 0)
            {
                twoBytesHeight++;
            }

            _OptionsDataLenth = twoBytesHeight * (Options.HMapWidth * Options.TextureHMapK);

            return c;
        }

        /// <summary>
        /// Returns the pixels of ObjectsShadows.png, or null when the file is absent.
        /// LoadMapTexture uses their red channel as a darkening factor.
        /// </summary>
        private Color[] LoadObjectsShadows(string _Folder)
        {
            Color[] objects_shadows = null;

            if (AndroidFileIO.DataHalperAndroid.FileExist(Path.Combine(_Folder, "ObjectsShadows.png")))
            {
                using (Stream stream = AndroidFileIO.DataHalperAndroid.ReadFileToStream(Path.Combine(_Folder, "ObjectsShadows.png")))
                {
                    using (Texture2D tex = Texture2D.FromStream(GraphicsDevice, stream))
                    {
                        objects_shadows = new Color[tex.Width * tex.Height];
                        tex.GetData<Color>(objects_shadows);
                    }
                }
            }
            return objects_shadows;
        }

        /// <summary>
        /// Scans Objects.png and turns every pixel with a nonzero red channel into a MapObject at
        /// its pixel coordinates, sorted into Objects by code.
        /// </summary>
        private void LoadObjects(string _Folder)
        {
            if (AndroidFileIO.DataHalperAndroid.FileExist(Path.Combine(_Folder, "Objects.png")))
            {
                using (Stream stream = AndroidFileIO.DataHalperAndroid.ReadFileToStream(Path.Combine(_Folder, "Objects.png")))
                {
                    using (Texture2D tex = Texture2D.FromStream(GraphicsDevice, stream))
                    {
                        byte[] data = new byte[tex.Width * tex.Height * 4];
                        Color[] dataa = new Color[tex.Width * tex.Height];

                        tex.GetData<Color>(dataa);

                        for (int i = 0; i < dataa.Length; i++)
                        {
                            data[i * 4 + 0] = dataa[i].R;
                            data[i * 4 + 1] = dataa[i].G;
                            data[i * 4 + 2] = dataa[i].B;
                            data[i * 4 + 3] = dataa[i].A;
                        }

                        int iii = 0;

                        for (int I = 0; I < tex.Width; I++)
                        {
                            for (int J = 0; J < tex.Height; J++)
                            {
                                if (data[iii * 4 + 0] > 0)
                                {
                                    MapObject o = new MapObject();
                                    o.X = J;
                                    o.Y = I;
                                    o.T = data[iii * 4 + 0];
                                    if (o.T == 255)
                                    {
                                        // Code-255 objects are spread across lists 1 to 5 by pixel
                                        // index; for example, pixel 7 goes to list 7 % 5 + 1 = 3.
                                        // Other nonzero codes besides 253 to 255 create an object
                                        // that is not stored.
                                        Objects[(iii % 5) + 1].Add(o);
                                    }
                                    if (o.T == 254)
                                    {
                                        Objects[6].Add(o);
                                    }
                                    if (o.T == 253)
                                    {
                                        Objects[7].Add(o);
                                    }
                                }
                                iii++;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds a gate per record with ends 8 cells either side of the centre, perpendicular to
        /// Rotation. Example: Position (0.5, 0.5) and Rotation 0 give centre (256, 256), LeftEnd
        /// (256, 264) and RightEnd (256, 248).
        /// </summary>
        private void LoadCheckpoints(string _Folder)
        {
            AndroidFileIO.File f = new AndroidFileIO.File();

            if (f.Exists(Path.Combine(_Folder, "Checkpoints")))
            {
                SCheckpoint[] Data = Data_Helper.DataHalper.ByteArrayToStructArray<SCheckpoint>(f.ReadAllBytes(Path.Combine(_Folder, "Checkpoints")));
                for (int i = 0; i < Data.Length; i++)
                {
                    Vector2 Center = Data[i].Position * 512;
                    Vector2 LeftEnd = Center + new Vector2((float)Math.Cos(Data[i].Rotation + MathHelper.PiOver2), (float)Math.Sin(Data[i].Rotation + MathHelper.PiOver2)) * 8;

                    Vector2 RightEnd = Center + new Vector2((float)Math.Cos(Data[i].Rotation - MathHelper.PiOver2), (float)Math.Sin(Data[i].Rotation - MathHelper.PiOver2)) * 8;

                    // The Checkpoint receives its ends in meters, while the marker objects below
                    // keep truncated cell coordinates.
                    Checkpoints.Add(new Checkpoint(RightEnd * MeterInPixel, LeftEnd * MeterInPixel));

                    MapObject o = new MapObject();
                    o.X = (int)LeftEnd.X;
                    o.Y = (int)LeftEnd.Y;
                    // T stores the gate index as a byte, so indices above 255 wrap around.
                    o.T = (byte)i;
                    Objects[0].Add(o);

                    o = new MapObject();
                    o.X = (int)RightEnd.X;
                    o.Y = (int)RightEnd.Y;
                    o.T = (byte)i;
                    Objects[0].Add(o);
                }
                return;
            }
            else
            {
                // Without a Checkpoints file, three fixed gates with small coordinates are used so
                // the list is never empty.
                Checkpoints.Add(new Checkpoint(new Vector2(0.4f, 0.4f), new Vector2(0.5f, 0.5f)));
                Checkpoints.Add(new Checkpoint(new Vector2(0.1f, 0.1f), new Vector2(0.2f, 0.3f)));

                Checkpoints.Add(new Checkpoint(new Vector2(0.2f, 0.3f), new Vector2(0.2f, 0.2f)));

            }
        }

        /// <summary>
        /// Reads a square grid of 32-bit floats. Adding 0.001 before truncating keeps a square root
        /// that lands just below an integer from losing one. Example: 1048576 bytes hold 262144
        /// floats, which gives a side of 512.
        /// </summary>
        private float[] LoadHeightMap(string _Folder)
        {
            // If the file is missing, HeightData stays an all-zero 512x512 array and the method
            // returns null.
            HeightData = new float[512 * 512];
            float[] data = null;
            if (AndroidFileIO.DataHalperAndroid.FileExist(Path.Combine(_Folder, "HeightMap512")))
            {
                byte[] d = AndroidFileIO.DataHalperAndroid.ReadFile(Path.Combine(_Folder, "HeightMap512"));

                HeightDataSize = (int)(Math.Sqrt(d.Length / 4) + 0.001);

                data = new float[HeightDataSize * HeightDataSize];
                Buffer.BlockCopy(d, 0, data, 0, d.Length);

                HeightData = data;
                // The side is then fixed at 512 whatever size was read.
                HeightDataSize = 512;
            }
            return data;
        }

        /// <summary>
        /// One byte per cell on a square grid, so the side is the square root of the byte count;
        /// for example, 1048576 bytes give 1024.
        /// </summary>
        private void LoadMaterial(string _Folder)
        {
             if (AndroidFileIO.DataHalperAndroid.FileExist(Path.Combine(_Folder, "MaterialMapFinal")))
            {
                byte[] d = AndroidFileIO.DataHalperAndroid.ReadFile(Path.Combine(_Folder, "MaterialMapFinal"));
                
                MaterialSize = (int)(Math.Sqrt(d.Length) + 0.001);

                Material = d;
            }
            else
                throw new FileNotFoundException("Track material map not found", Path.Combine(_Folder, "MaterialMapFinal"));
        }

        /// <summary>
        /// Uses Map.png directly when it exists. Otherwise it colours a MaterialSize square by
        /// material code and shades it with the terrain normals. It returns the generated pixels,
        /// or null when the image was loaded.
        /// </summary>
        private Color[] LoadMapTexture(string _Folder, Color[] objects_shadows)
        {
            Color[] colors = null;

            if (AndroidFileIO.DataHalperAndroid.FileExist(Path.Combine(_Folder, "Map.png")))
            {
                using (Stream stream = AndroidFileIO.DataHalperAndroid.ReadFileToStream(Path.Combine(_Folder, "Map.png")))
                {
                    MapTexture = Texture2D.FromStream(GraphicsDevice, stream);
                }
            }
            else
            {
                MapTexture = new Texture2D(GraphicsDevice, MaterialSize, MaterialSize);
                colors = new Color[MapTexture.Width * MapTexture.Height];

                for (int i = 0; i < colors.Length; i++)
                {
                    // Codes outside 0 to 6 leave the pixel at default transparent black.
                    switch (Material[i])
                    {
                        case 0:
                            // Multiplying a Color scales all four channels, alpha included.
                            colors[i] = new Color(0, 148, 255) * 0.3f;
                            break;

                        case 1:
                            colors[i] = new Color(166, 90, 66);
                            break;

                        case 2:
                            colors[i] = Color.Green;
                            break;

                        case 3:
                            colors[i] = new Color(227, 162, 122);
                            break;

                        case 4:
                            colors[i] = new Color(100, 100, 100);
                            break;

                        case 5:
                            colors[i] = new Color(60, 70, 40);
                            break;
                        case 6:
                            colors[i] = new Color(120, 120, 120);
                            break;

                    }

                    // The shading uses a fixed (1,1,1) direction, not Options.SunPosition.
                    Vector3 sunPos = new Vector3(1, 1, 1);
                    sunPos.Normalize();

                    // Material.Length / Normals.Length is the area ratio between the two grids,
                    // and its square root is the side ratio. Example: a 1024-square material over
                    // 512-square normals gives k = 2.
                    int k = Material.Length / Normals.Length;
                    k = (int)Math.Sqrt(k);

                    // Maps material pixel i to the normal cell covering it. With k = 2 and Width
                    // 512, material (10, 6) is i = 6154: 6154 / 2 % 512 = 5 is the column and 6154
                    // / 4 / 512 * 512 = 1536 is the row offset, which gives cell (5, 3).
                    Vector3 normal = Normals[i / k % (Width) + i / k / k / (Width) * (Width)];
                    // Zero vectors come from the last row and column, which GenNormals never
                    // writes; they are treated as facing straight up.
                    if (normal == Vector3.Zero) normal = Vector3.UnitZ;
                    normal.Normalize();
                    // The brightness factor runs from 0.1 to 1.1. Flat ground with the normalized
                    // (1,1,1) sun gives a dot product of about 0.577, so the factor is about
                    // 0.889.
                    colors[i] *= Vector3.Dot(normal, sunPos) * 0.5f + 0.6f;

                    if (objects_shadows != null)
                    {
                        // The shadow image is indexed by the normal-grid cell, so it needs at
                        // least Width x Width pixels.
                        colors[i] *= (float)objects_shadows[i / k % (Width) + i / k / k / (Width) * (Width)].R / 255.0f;
                    }
                }
                MapTexture.SetData<Color>(colors);
            }

           

            return colors;
        }

        /// <summary>
        /// Loads the optional reflection texture; nothing changes when ReflectionMap.png is absent.
        /// </summary>
        private void LoadReflectionsTexture(string _Folder)
        {
            if (AndroidFileIO.DataHalperAndroid.FileExist(Path.Combine(_Folder, "ReflectionMap.png")))
            {
                using (Stream stream = AndroidFileIO.DataHalperAndroid.ReadFileToStream(Path.Combine(_Folder, "ReflectionMap.png")))
                {
                    ReflectionsTexture = Texture2D.FromStream(GraphicsDevice, stream);
                }
            }
        }
 


        /// <summary>
        /// Each texel packs the material codes of itself, its right neighbour, its lower neighbour
        /// and its diagonal neighbour into R, G, B and A. Neighbours are clamped at the last column
        /// and row. colors is overwritten and needs MapTexture.Width * MapTexture.Height entries,
        /// and Material must share MapTexture's side.
        /// </summary>
        private void CreateTypeTexture(Color[] colors)
        {
            TypeTexture = new Texture2D(GraphicsDevice, MapTexture.Width, MapTexture.Height);

            for (int i = 0; i < TypeTexture.Width; i++)
            {
                for (int j = 0; j < TypeTexture.Height; j++)
                {
                    int i1 = (i + 0) + (TypeTexture.Width * (j + 0));
                    int i2 = (Math.Min((i + 1), TypeTexture.Width - 1)) + (TypeTexture.Width * (j + 0));
                    int i3 = (i + 0) + (TypeTexture.Width * (Math.Min((j + 1), TypeTexture.Height - 1)));
                    int i4 = (Math.Min((i + 1), TypeTexture.Width - 1)) + (TypeTexture.Width * (Math.Min((j + 1), TypeTexture.Height - 1)));

                    colors[i + TypeTexture.Width * j] = new Color((int)this.Material[i1], (int)this.Material[i2], (int)this.Material[i3], (int)this.Material[i4]);
                }
            }
            TypeTexture.SetData<Color>(colors);
        }

        /// <summary>
        /// Produces one texel per height cell. Water (code 0) gets a faint blue, road cells show
        /// their height as grey, and all other cells stay transparent. Material is sampled at the
        /// top-left cell of each k x k block.
        /// </summary>
        private void CreateMiniMap()
        {
            MiniMap = new Texture2D(GraphicsDevice, Width, Height);
            Color[] cdata = new Color[this.Width * this.Height];


            // Same side-ratio derivation as in LoadMapTexture: for a 1024-square material and a
            // 512-square mini map, k = 2.
            int k = Material.Length / cdata.Length;
            k = (int)Math.Sqrt(k);

            for (int i = 0; i < cdata.Length; i++)
            {
                cdata[i] = new Color(0, 0, 0, 0);
                // Example with k = 2: mini-map cell (5, 3) reads material index 5*2 + 3*512*4 =
                // 6154, which is material cell (10, 6).
                if (Material[(i % Width) * k + (i / Width) * Width * k * k] == 0)
                {
                    cdata[i] = new Color(0, 148, 255) * 0.2f;
                }
                // The road test runs second, so it overrides the water tint for any code that
                // IsRoad accepts.
                if (TrackMaterialHelper.IsRoad((TrackMaterials)Material[(i % Width) * k + (i / Width) * Width * k * k]))
                {
                    // The float Color constructor reads components on a 0-to-1 scale, so a stored
                    // height of 0.5 gives mid grey.
                    cdata[i] = new Color(HeightData[i], HeightData[i], HeightData[i]);
                }
            }
            MiniMap.SetData<Color>(cdata);
        }

        /// <summary>
        /// Computes each cell's normal from the cross product of the quad's two diagonals, with
        /// heights scaled by H and horizontal spacing MeterInPixel. The Z component is 2 *
        /// MeterInPixel squared, so normals point up. Flat ground gives (m,m,0) x (-m,m,0) =
        /// (0,0,2m²), which normalizes to (0,0,1).
        /// </summary>
        private void GenNormals()
        {
            int s_x = this.HeightDataSize;
            int s_y = this.HeightDataSize;

            this.Normals = new Vector3[s_x * s_y];

            for (int i = 0; i < s_x - 1; i++)
            {
                for (int j = 0; j < s_y - 1; j++)
                {
                    float hxyz = HeightData[i + (s_x) * j] * this.H;
                    float hx1yz = HeightData[(i + 1) + (s_x) * j] * this.H;
                    float hxy1z = HeightData[i + (s_x) * (j + 1)] * this.H;
                    float hx1y1z = HeightData[(i + 1) + (s_x) * (j + 1)] * this.H;

                    Vector3 v1 = new Vector3(this.MeterInPixel, this.MeterInPixel, hx1y1z - hxyz);
                    Vector3 v2 = new Vector3(-this.MeterInPixel, this.MeterInPixel, hxy1z - hx1yz);

                    Normals[i + (s_x) * j] = Vector3.Cross(v1, v2);
                    Normals[i + (s_x) * j].Normalize();
                }
            }
        }
        #endregion
        #region Vertex
        /// <summary>
        /// Simplifies the height grid inside _Rec as a quadtree. It compares every sample with the
        /// bilinear surface through the rectangle's corners and splits into four quadrants when one
        /// sample is off by more than 1/30 or the running error exceeds n/200 (a mean of 0.005).
        /// Otherwise it writes two triangles. Heights stay unscaled because the draw world matrix
        /// applies H.
        /// </summary>
        void DoStep(VertexPositionNormalTexture[] _Vertex, ref int _Start, Rectangle _Rec, int _W, int _H)
        {

            if (_Rec.Width == 0 || _Rec.Height == 0)
            {
                return;
            }

            float hxyz = HeightData[_Rec.X + (_W) * _Rec.Y];
            float hx1yz = HeightData[(_Rec.Right - 1) + (_W) * _Rec.Y];
            float hxy1z = HeightData[_Rec.X + (_W) * (_Rec.Bottom - 1)];
            float hx1y1z = HeightData[(_Rec.Right - 1) + (_W) * (_Rec.Bottom - 1)];

            float sum = 0.0f;
            int n = 0;
            for (int i = _Rec.X; i < _Rec.Right; i++)
            {
                for (int j = _Rec.Y; j < (_Rec.Bottom); j++)
                {
                    float Xk = (i - _Rec.X) * 1.0f / (_Rec.Right - 1 - _Rec.X);
                    float Yk = (j - _Rec.Y) * 1.0f / (_Rec.Bottom - 1 - _Rec.Y);

                    float h1 = MathHelper.Lerp(MathHelper.Lerp(hxyz, hx1yz, Xk), MathHelper.Lerp(hxy1z, hx1y1z, Xk), Yk);
                    float h2 = HeightData[i + (_W) * j];
                    sum = sum + Math.Abs((h2 - h1));
                    n++;

                    if (Math.Abs(h2 - h1) > 1.0f / 30.0f || sum > ((float)n / 200.0f))
                    {

                        //собираем квадрат
                        int w = _Rec.Width / 2;
                        int h = _Rec.Height / 2;

                        DoStep(_Vertex, ref _Start, new Rectangle(_Rec.X, _Rec.Y, w + 1, h + 1), _W, _H);
                        // Quadrants share their middle row or column so neighbouring pieces meet
                        // without gaps. Example: width 9 gives w = 4, so the left part covers
                        // columns 0 to 4 and the right part covers columns 4 to 8.
                        DoStep(_Vertex, ref _Start, new Rectangle(_Rec.X + w, _Rec.Y, w + _Rec.Width % 2, h + 1), _W, _H);
                        DoStep(_Vertex, ref _Start, new Rectangle(_Rec.X, _Rec.Y + h, w + 1, h + _Rec.Height % 2), _W, _H);
                        DoStep(_Vertex, ref _Start, new Rectangle(_Rec.X + w, _Rec.Y + h, w + _Rec.Width % 2, h + _Rec.Height % 2), _W, _H);
                        return;
                    }
                }
            }

            Vector3 p1 = new Vector3(_Rec.X, _Rec.Y, hxyz);
            Vector3 p2 = new Vector3(_Rec.Right - 1, _Rec.Y, hx1yz);
            Vector3 p3 = new Vector3(_Rec.X, _Rec.Bottom - 1, hxy1z);
            Vector3 p4 = new Vector3(_Rec.Right - 1, _Rec.Bottom - 1, hx1y1z);

            // Texture coordinates are the corner cell positions as fractions of _W and _H.
            Vector2 t1 = new Vector2((float)(_Rec.X) / (float)_W, (float)(_Rec.Y) / (float)(_H));
            Vector2 t2 = new Vector2((float)(_Rec.Right - 1) / (float)_W, (float)(_Rec.Y) / (float)(_H));
            Vector2 t3 = new Vector2((float)(_Rec.X) / (float)_W, (float)(_Rec.Bottom - 1) / (float)(_H));
            Vector2 t4 = new Vector2((float)(_Rec.Right - 1) / (float)_W, (float)(_Rec.Bottom - 1) / (float)(_H));

            Vector3 n1 = Normals[_Rec.X + (_W) * _Rec.Y];
            Vector3 n2 = Normals[(_Rec.Right - 1) + (_W) * _Rec.Y];
            Vector3 n3 = Normals[_Rec.X + (_W) * (_Rec.Bottom - 1)];
            Vector3 n4 = Normals[(_Rec.Right - 1) + (_W) * (_Rec.Bottom - 1)];


           // Six vertices per quad: (p1, p3, p2) and (p3, p4, p2). _Vertex must have room for six
           // more vertices at _Start.
           _Vertex[_Start] = new VertexPositionNormalTexture(p1, n1, t1);
           _Vertex[_Start + 1] = new VertexPositionNormalTexture(p3, n3, t3);
           _Vertex[_Start + 2] = new VertexPositionNormalTexture(p2, n2, t2);

           _Vertex[_Start + 3] = new VertexPositionNormalTexture(p3, n3, t3);
           _Vertex[_Start + 4] = new VertexPositionNormalTexture(p4, n4, t4);
           _Vertex[_Start + 5] = new VertexPositionNormalTexture(p2, n2, t2);

            _Start += 6;
        }
        #endregion

        /// <summary>
        /// Places the car five times the gate's Direction in front of or behind the gate, 2 m above
        /// the ground. It zeroes its velocity, applies full brake and runs a zero-time update so
        /// the physics takes the new pose.
        /// </summary>
        public void SetCarToStart(CarPhysics _Car, bool _Forward, int _Checkpoint = 0)
        {
            Vector2 bot;

            if (_Forward)
                bot = Checkpoints[_Checkpoint].Pos + Checkpoints[_Checkpoint].Direction * 5f;
            else
            {
                bot = Checkpoints[_Checkpoint].Pos - Checkpoints[_Checkpoint].Direction * 5f;
            }

            Vector3 pos = new Vector3(bot, GetHeigh(bot));

            {
                pos.Z += 2f;
                // The yaw is the angle of the reversed Direction; a backward start adds Pi so the
                // car faces the other way.
                float ang = (float)Math.Atan2(-Checkpoints[_Checkpoint].Direction.Y, -Checkpoints[_Checkpoint].Direction.X);

                if (!_Forward)
                    ang += MathHelper.Pi;

                _Car.VelocityZero();
                _Car.Brake = 1f;

                _Car.Position = pos;
                _Car.CarRotation = Matrix.CreateRotationZ(ang);

                _Car.Update(this, 0);
            }

        }
        #region Parametrs
        /// <summary>
        /// Converts world meters to a material cell. Example: MaterialSize 1024, Width 512 and
        /// MeterInPixel 2 turn 100 m into cell 100. Positions outside [0, size - 1) return code 0.
        /// </summary>
        public int GetMaterial(Vector2 _Pos)
        {
            int s_x = this.MaterialSize;
            int s_y = this.MaterialSize;

            // Width is used for both axes, so the conversion assumes a square map.
            float x = _Pos.X * this.MaterialSize/ Width / this.MeterInPixel;
            float y = _Pos.Y * this.MaterialSize / Width / this.MeterInPixel;

            if (x < 0 || x >= s_x - 1 || y < 0 || y >= s_y - 1)
                return 0;
           
            {
                uint ix = (uint)x;
                uint iy = (uint)y;

                return this.Material[ix + s_x * iy];

            }

        }

        /// <summary>
        /// Bilinearly interpolates the four surrounding height cells and scales the result by H;
        /// out-of-range positions return 0. Example: grid coordinates (10.25, 3.5) use cells 10 to
        /// 11 and 3 to 4 with dx 0.25 and dy 0.5.
        /// </summary>
        public float GetHeigh(Vector2 _Pos)
        {
            int s_x = this.HeightDataSize;
            int s_y = this.HeightDataSize;

            float x = _Pos.X * this.HeightDataSize / Width / this.MeterInPixel;
            float y = _Pos.Y * this.HeightDataSize / Width / this.MeterInPixel;

            if (x < 0 || x >= s_x - 1 || y < 0 || y >= s_y - 1)
                return 0;

            {
                uint ix = (uint)x;
                uint iy = (uint)y;

                float hxyz = this.HeightData[ix + s_x * iy];
                float hx1yz = this.HeightData[ix + 1 + s_x * iy];
                float hxy1z = this.HeightData[ix + s_x * (iy + 1)];
                float hx1y1z = this.HeightData[ix + 1 + s_x * (iy + 1)];

                float dx = (x) % 1.0f;
                float dy = (y) % 1.0f;

                float zH = MathHelper.Lerp(MathHelper.Lerp(hxyz, hx1yz, dx), MathHelper.Lerp(hxy1z, hx1y1z, dx), dy);

                return zH * this.H;

            }

        }

        /// <summary>
        /// Returns the normal of the containing cell without interpolation, or UnitZ outside the
        /// grid or for NaN input.
        /// </summary>
        public Vector3 GetNormal(Vector2 _Pos)
        {
            int s_x = this.HeightDataSize;
            int s_y = this.HeightDataSize;

            float x = _Pos.X * this.HeightDataSize / Width / this.MeterInPixel;
            float y = _Pos.Y * this.HeightDataSize / Width / this.MeterInPixel;

            if (x < 0 || x >= s_x - 1 || y < 0 || y >= s_y - 1)
                return Vector3.UnitZ;

            // NaN fails every comparison in the range check above, so it passes through there; x
            // != x is true only for NaN.
            if (x != x || y != y)
                return Vector3.UnitZ;

            {
                int ix = (int)x;
                int iy = (int)y;

                return Normals[ix + s_x * iy];

            }

        }
        #endregion
        #region Traces
        /// <summary>
        /// Copies the current traces into WheelTraceTemp, then opens a deferred batch on that
        /// target for DrawTrace calls. EndDrawTrace must follow, and it does not restore the render
        /// target.
        /// </summary>
        public void BeginDrawTrace()
        {
            GraphicsDevice.SetRenderTarget(WheelTraceTemp);
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
                    SamplerState.PointWrap, DepthStencilState.None,
                    RasterizerState.CullNone);

            SpriteBatch.Draw(WheelTrace, Vector2.Zero, Color.White);

            SpriteBatch.End();

            SpriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null);
        }

        public void DrawTrace(Car _Car, Texture2D _Wheel)
        {
            // MapK converts grid cells to trace texels; for example, a 1024-wide trace over Width
            // 512 gives 1024 / 511 ≈ 2.004.
            float MapK = WheelTrace.Width * 1.0f / (float)(this.Width - 1);
            for (int k = 0; k < _Car.Physics.Elements.Count; k++)
            {
                if (_Car.Physics.Elements[k].Skid && !_Car.Physics.Elements[k].Fly)
                {
                    Vector2 pos = (_Car.Physics.GetWheelPosition2D(k)) / MeterInPixel * MapK;
                    // Each skidding wheel on the ground stamps one source texel of _Wheel,
                    // stretched 2x1 and rotated to the wheel angle around its centre, in black at
                    // 30% strength.
                    SpriteBatch.Draw(_Wheel, pos, new Rectangle(0, 0, 1, 1), Color.Black * 0.3f, _Car.Physics.GetWheelAngle(k), new Vector2(0.5f, 0.5f), new Vector2(2.0f, 1.0f), SpriteEffects.None, 0);
                }
            }
        }

        /// <summary>
        /// The swap makes WheelTrace hold the newest marks. The next BeginDrawTrace copies them
        /// forward, so marks accumulate frame after frame.
        /// </summary>
        public void EndDrawTrace()
        {
            SpriteBatch.End();
            RenderTarget2D Temp = this.WheelTraceTemp;
            WheelTraceTemp = WheelTrace;
            WheelTrace = Temp;
        }

        /// <summary>
        /// Clears all marks by overwriting WheelTrace with the map texture, then restores the back
        /// buffer as the render target.
        /// </summary>
        public void ResetTrace()
        {
            GraphicsDevice.SetRenderTarget(WheelTrace);
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Opaque,
                    SamplerState.PointWrap, DepthStencilState.None,
                    RasterizerState.CullNone);

            SpriteBatch.Draw(this.MapTexture, Vector2.Zero, Color.White);
            SpriteBatch.End();

            GraphicsDevice.SetRenderTarget(null);
        }

        #endregion
        #region Draw

        /// <summary>
        /// For each of the 64 chunks it stores the distance and chooses a detail level. The level
        /// is camera distance / 100 / MeterInPixel times a quality factor, clamped to the last
        /// MainIndexs entry, and set to -1 when the chunk's box is outside the frustum.
        /// </summary>
        public void CameraUpdate(Matrix _View, Matrix _Proj)
        {
            BoundingFrustum bf = new BoundingFrustum(_View * _Proj);
            // The camera position is the translation of the inverted view matrix.
            Vector3 CameraPosition = Vector3.Transform(Vector3.Zero, Matrix.Invert(_View));
             int[] Quality = this.Quality;
             for (int i = 0, n = Quality.Length; i < n; i++)
             {  
                 // With Width 512 there are 8 columns; chunk 10 is column 2, row 1, with its
                 // centre at cells (160, 96).
                 float x = (i % (Width / 64) * 64 + 32) * MeterInPixel;
                 float y = (i / (Width / 64) * 64 + 32) * MeterInPixel;
                 int N = 0;

                 float _d =new Vector2(CameraPosition.X - x,CameraPosition.Y - y).Length();

                 Distance[i] = _d - 32.0f * MeterInPixel;

                     int trackQualityLavel = EOptions.TrackQualityLavel;

                float k = 1;

                // Levels other than 1, 2 and 4 keep k = 1. Example: d = 300 m, MeterInPixel 2 and
                // level 2 give 300 / 100 / 2 * 1.8 = 2.7, which becomes 2.
                switch (trackQualityLavel)
                {
                    case 1:
                        k = 1.0f;
                        break;
                    case 2:
                        k = 1.8f;
                        break;
                    case 4:
                        k = 2.5f;
                        break;
                }

                {
                    N = (int)(_d / 100.0f / MeterInPixel * k);

                    if (N >= this.TrackVertex.MainIndexs.Count)
                    {
                        N = this.TrackVertex.MainIndexs.Count - 1;
                    }

                {
                    // The box spans heights 0 to H, the range the draw world matrix gives the
                    // stored heights when they lie between 0 and 1.
                    BoundingBox bb = new BoundingBox(new Vector3(x - 32f * MeterInPixel, y - 32f * MeterInPixel, 0.0f), new Vector3(x + 32f * MeterInPixel, y + 32f * MeterInPixel, H));
                  
                    if (!bf.Intersects(bb))
                    {
                        N = -1;
                    }
                    
                }
                        
                    }
                    

                    Quality[i] = N;

                 
              }
             
        }

        /// <summary>
        /// Binds either MapEffect or the BasicEffect fallback and refreshes the per-chunk levels.
        /// For each visible chunk it draws the main index buffer and the X and Y seam strips, which
        /// are chosen by comparing with the right and lower neighbours.
        /// </summary>
        public void Draw(Matrix _View, Matrix _Proj, bool _TexturingWorks)
        {
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

          

            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            Texture2D T;
            if (EOptions.DrawWheelsTrace)
            {
                T = WheelTrace;
            }
            else
            {
                T = MapTexture;
            }

            if (EOptions.MapTexturing && _TexturingWorks)
            {
                // Scales grid units to meters horizontally and stored heights by H.
                Matrix WM = Matrix.CreateScale(new Vector3(MeterInPixel, MeterInPixel, H));
                Matrix wvp = WM * _View * _Proj;

                MapEffect.Parameters["WVP"].SetValue(wvp);
                MapEffect.Parameters["K"].SetValue(MeterInPixel * 0.2f);
                MapEffect.Parameters["Mask"].SetValue(MiniMap);
                MapEffect.Parameters["Material"].SetValue(MaterialTexture);
                MapEffect.Parameters["Map"].SetValue(T);
                MapEffect.CurrentTechnique.Passes[0].Apply();
            }
            else
            {
                BasicEffect.Texture = T;
                BasicEffect.TextureEnabled = true;

                BasicEffect.World = Matrix.CreateScale(new Vector3(MeterInPixel, MeterInPixel, H));
                BasicEffect.View = _View;

                BasicEffect.Projection = _Proj;
                BasicEffect.VertexColorEnabled = false;

                BasicEffect.LightingEnabled = true;

                BasicEffect.DirectionalLight0.Enabled = true;
                // The light's diffuse colour is black, so it adds only a specular tint, while the
                // white ambient colour lights the texture evenly.
                BasicEffect.DirectionalLight0.Direction = -this.Options.SunPosition;
                BasicEffect.DirectionalLight0.SpecularColor = Color.SandyBrown.ToVector3() * 0.3f;
                BasicEffect.DirectionalLight0.DiffuseColor = Color.Black.ToVector3();

                BasicEffect.DiffuseColor = Color.White.ToVector3();
                BasicEffect.AmbientLightColor = Color.White.ToVector3();

                BasicEffect.CurrentTechnique.Passes[0].Apply();
            }

            this.CameraUpdate(_View, _Proj);

            int[] Quality = this.Quality;
            for (int x = 0; x < 8; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    // j = x + y * 8 matches CameraUpdate's layout: column i % 8 and row i / 8.
                    int j = x + y * 8;
                    int n = Quality[j];
                    if (n >= 0)
                    {
                        int left = n;
                        int top = n;

                        if (x < 8 - 1)
                        {
                           

                            // The last column and row have no neighbour and compare against their
                            // own level.
                            left = Quality[j + 1];
                        }
                        if (y < 8 - 1)
                        {
                          
                          top = Quality[j + 8];
                        }

                        // Culled neighbours count as the same level, so the plain seam strip is
                        // used.
                        if (left < 0)
                        {
                            left = n;
                        }

                        if (top < 0)
                        {
                            top = n;
                        }
                        
                        {
                            if (EOptions.MapTexturing && _TexturingWorks)
                            {
                                if (Distance[j] > 50.0f)
                                {
                                    // Chunks whose distance is beyond 50 use technique 1 and
                                    // closer ones technique 0; the pass is applied again so the
                                    // change takes effect.
                                    MapEffect.CurrentTechnique = MapEffect.Techniques[1];
                                }
                                else
                                {
                                    MapEffect.CurrentTechnique = MapEffect.Techniques[0];
                                }
                                MapEffect.CurrentTechnique.Passes[0].Apply();
                            }
                        }
                        // This replaces the CullCounterClockwise state set at the top before any
                        // draw call.
                        GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
                        GraphicsDevice.SetVertexBuffer(TrackVertex.VertexBuffers[x, y]);
                        GraphicsDevice.Indices = TrackVertex.MainIndexs[n];
                        // The primitive count is the index count divided by 3 because these are
                        // triangle lists.
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, TrackVertex.VertexBuffers[x , y].VertexCount, 0, TrackVertex.MainIndexs[n].IndexCount / 3);
                       
                        IndexBuffer buff = TrackVertex.XIndexs[n];
                        // A neighbour with a lower level selects the Up seam variant and a higher
                        // level selects the Down variant.
                        if (left < n)
                        {
                            buff = TrackVertex.XIndexsUp[n];
                        }
                        if (left > n)
                        {
                            buff = TrackVertex.XIndexsDown[n];
                        }
                        GraphicsDevice.Indices = buff;
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, TrackVertex.VertexBuffers[x , y].VertexCount, 0, buff.IndexCount / 3);
                     
                        IndexBuffer buff2 = TrackVertex.YIndexs[n];
                        if (top < n)
                        {
                            buff2 = TrackVertex.YIndexsUp[n];
                        }
                        if (top > n)
                        {
                            buff2 = TrackVertex.YIndexsDown[n];
                        }
                        GraphicsDevice.Indices = buff2;
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, TrackVertex.VertexBuffers[x,y].VertexCount, 0, buff2.IndexCount / 3);
                    }
                }
            }
          
            // Afterwards the MiniMap is bound as the "Map" parameter and the pass is applied,
            // which leaves that state for later users of MapEffect.
            if (EOptions.MapTexturing && _TexturingWorks)
            {
                MapEffect.Parameters["Mask"].SetValue(MiniMap);
                MapEffect.Parameters["Material"].SetValue(MaterialTexture);
                MapEffect.Parameters["Map"].SetValue(MiniMap);
                MapEffect.CurrentTechnique.Passes[0].Apply();
            }
        }

        /// <summary>
        /// Draws the same chunks and seams with the caller's reflection effect on technique 1, then
        /// switches that effect back to technique 0. It does not call CameraUpdate, so it relies on
        /// the levels from the latest Draw.
        /// </summary>
        public void DrawReflections(Matrix _View, Matrix _Proj, bool _TexturingWorks, Effect _ReflectionEffect)
        {
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;


            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            _ReflectionEffect.CurrentTechnique = _ReflectionEffect.Techniques[1];
            _ReflectionEffect.CurrentTechnique.Passes[0].Apply();
            int[] Quality = this.Quality;
            for (int x = 0; x < 8; x++)
            {
                for (int y = 0; y < 8; y++)
                {
                    int j = x + y * 8;
                    int n = Quality[j];
                    if (n >= 0)
                    {
                        int left = n;
                        int top = n;

                        if (x < 8 - 1)
                        {
                            left = Quality[j + 1];
                        }
                        if (y < 8 - 1)
                        {
                            top = Quality[j + 8];
                        }

                        if (left < 0)
                        {
                            left = n;
                        }

                        if (top < 0)
                        {
                            top = n;
                        }

                        GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;
                        GraphicsDevice.SetVertexBuffer(TrackVertex.VertexBuffers[x, y]);
                        GraphicsDevice.Indices = TrackVertex.MainIndexs[n];
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, TrackVertex.VertexBuffers[x, y].VertexCount, 0, TrackVertex.MainIndexs[n].IndexCount / 3);
                        IndexBuffer buff = TrackVertex.XIndexs[n];
                        if (left < n)
                        {
                            buff = TrackVertex.XIndexsUp[n];
                        }
                        if (left > n)
                        {
                            buff = TrackVertex.XIndexsDown[n];
                        }
                        GraphicsDevice.Indices = buff;
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, TrackVertex.VertexBuffers[x, y].VertexCount, 0, buff.IndexCount / 3);
                        IndexBuffer buff2 = TrackVertex.YIndexs[n];
                        if (top < n)
                        {
                            buff2 = TrackVertex.YIndexsUp[n];
                        }
                        if (top > n)
                        {
                            buff2 = TrackVertex.YIndexsDown[n];
                        }
                        GraphicsDevice.Indices = buff2;
                        GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, TrackVertex.VertexBuffers[x, y].VertexCount, 0, buff2.IndexCount / 3);
                    }
                }
            }

            if (EOptions.MapTexturing && _TexturingWorks)
            {
                MapEffect.Parameters["Mask"].SetValue(MiniMap);
                MapEffect.Parameters["Material"].SetValue(MaterialTexture);
                MapEffect.Parameters["Map"].SetValue(MiniMap);
                MapEffect.CurrentTechnique.Passes[0].Apply();
            }

            _ReflectionEffect.CurrentTechnique = _ReflectionEffect.Techniques[0];
        }
        #endregion
        #region Rebuild
        /// <summary>
        /// Releases the GPU resources, then rebuilds the map texture without object shadows, the
        /// vertex data and the mini map. It reloads Map.png when that file exists. The trace
        /// targets and reflection texture that Dispose releases are not rebuilt here.
        /// </summary>
        public void Reload()
        {
            this.Dispose();

            LoadMapTexture(MapFolder, null);

            TrackVertex.UpdateVertexs(this.HeightData, this.Normals);

            CreateMiniMap();
        }
        #endregion
        /// <summary>
        /// MapTexture and MiniMap are disposed without a null check, so this expects the
        /// constructor to have created them.
        /// </summary>
        public void Dispose()
        {
            if (MapIndexByffer != null) MapIndexByffer.Dispose();
            MapTexture.Dispose();
            if (TypeTexture != null) TypeTexture.Dispose();
            MiniMap.Dispose();

            if (WheelTrace != null) WheelTrace.Dispose();
            if (WheelTraceTemp != null) WheelTraceTemp.Dispose();

            if (ReflectionsTexture != null) ReflectionsTexture.Dispose();
        }
    }

}
