/*
 * Builds the shared rendering data for a race map and the fixed rules that go with it.
 * TrackContent loads the material texture, makes a BasicEffect and builds a TrackVertex.
 * TrackVertex splits a 512-unit height map into an 8 by 8 grid of chunks, each 65 by 65 vertices.
 * It also prepares index buffers at six detail levels, including edge strips where one edge is
 * split at midpoints so it meets a grid twice as fine. Vertex heights are written later, when
 * UpdateVertexs receives a height map and a normal map. TrackMaterialHelper maps surface materials
 * to a road flag and a friction value, and Tracks lists five maps, each with a TrackState that
 * turns lap times into medal places and prize money.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Car_Engine
{
    //Карта
    public class TrackContent
    {
        public Texture2D MaterialTexture;
        public BasicEffect BasicEffect;

        public TrackVertex TrackVertex;

        /// <summary>
        /// Stored exactly as passed in; it is not created here.
        /// </summary>
        public Effect MapEffect;

        //Загрузка
        public TrackContent(GraphicsDevice _GraphicsDevice, ContentManager _Content, Effect _MapEffect)
        {
            MapEffect = _MapEffect;
            MaterialTexture = _Content.Load<Texture2D>("MapsTextures\\Material");
            BasicEffect = new BasicEffect(_GraphicsDevice);

            // Building TrackVertex allocates every vertex and index buffer at once, but heights
            // stay at zero until UpdateVertexs is called.
            TrackVertex = new TrackVertex(_GraphicsDevice);
        }
    }

    //Материалы
    public enum TrackMaterials { Asphalt = 7, Markings = 8, Dirt_road = 9 }

    public class TrackMaterialHelper
    {
        //Дорога
        public static bool IsRoad(TrackMaterials _Material)
        {
            // Only the three named members count as road, so any other integer cast into
            // TrackMaterials returns false.
            if (_Material == TrackMaterials.Asphalt || _Material ==
                TrackMaterials.Markings || _Material == TrackMaterials.Dirt_road)
            {
                return true;
            }

            return false;
        }

        //Коефициент сил трения
        public static float GetFriction(TrackMaterials _Material)
        {
            // Asphalt and markings share the highest coefficient and dirt road is lower. Every
            // other value, including integers cast into the enum, gets 0.65.
            if (_Material == TrackMaterials.Asphalt || _Material == TrackMaterials.Markings)
            {
                return 0.95f;
            }
            else
            {
                if (_Material == TrackMaterials.Dirt_road)
                {
                    return 0.8f;
                }
            }

            return 0.65f;
        }
    }

    //Список карт
    public class Tracks
    {
        ContentManager Content;

        public int Count;
        /// <summary>
        /// TracksName and TracksState are parallel lists: entry i of one belongs with entry i of
        /// the other.
        /// </summary>
        public List<string> TracksName = new List<string>();
        public List<TrackState> TracksState = new List<TrackState>();
        public List<Texture2D> TracksPreview = new List<Texture2D>();

        //Создать
        public Tracks(ContentManager _Content)
        {
            Content = _Content;

            // Each map adds its name and its state together, which keeps the two lists aligned.
            // The arguments are the gold, silver and bronze times, then the gold, silver and
            // bronze prizes, then one lap.
            TracksName.Add("Content/Maps/0");
            TracksState.Add(new TrackState(95.0f, 102.0f, 113.0f, 8000, 6000, 4000, 1));

            TracksName.Add("Content/Maps/1");
            TracksState.Add(new TrackState(125.0f, 132.0f, 145.0f, 10000, 8000, 6000, 1));

            TracksName.Add("Content/Maps/2");
            TracksState.Add(new TrackState(100.0f, 107.0f, 118.0f, 12000, 10000, 8000, 1));

            TracksName.Add("Content/Maps/3");
            TracksState.Add(new TrackState(170.0f, 180.0f, 200.0f, 14000, 12000, 10000, 1));

            TracksName.Add("Content/Maps/4");
            TracksState.Add(new TrackState(80.0f, 85.0f, 95.0f, 16000, 14000, 12000, 1));

            // Count is taken once after the lists are filled and does not follow later additions.
            Count = TracksName.Count;
        }
    }

    //Состояние карты
    public class TrackState
    {
        /// <summary>
        /// A lower time is better, and Prize and GetPlace rely on GoldTime &lt;= SilverTime &lt;=
        /// BronzeTime, so meeting one threshold also means meeting every slower one.
        /// </summary>
        public float GoldTime;     //Золото
        public float SilverTime;   //Серебро
        public float BronzeTime;   //Бронза

        public int GoldPrize;      //Приз
        public int SilverPrize;
        public int BronzePrize;

        public int Laps;           //Кругов за один заезд

        //Создать
        public TrackState(float _GoldTime, float _SilverTime, float _BronzeTime,
            int _GoldPrize, int _SilverPrize, int _BronzePrize, int _Laps)
        {
            GoldTime = _GoldTime;
            SilverTime = _SilverTime;
            BronzeTime = _BronzeTime;

            GoldPrize = _GoldPrize;
            SilverPrize = _SilverPrize;
            BronzePrize = _BronzePrize;

            Laps = _Laps;
        }

        //Приз
        public int Prize(float _NewTime, float _OldTime)
        {
            // A run slower than an existing record earns nothing. An old time of zero or below
            // counts as having no record yet.
            if (_NewTime > _OldTime && _OldTime > 0)
            {
                return 0;
            }

            // Each medal pays only once: its prize is added when the new time reaches the
            // threshold and the old time had not. Example on map 0 (95/102/113, prizes
            // 8000/6000/4000): a first run of 100 with no record pays 4000 + 6000 = 10000, and a
            // later 94 against 100 pays only the 8000 gold prize.
            int Value = 0;

            // A new time of zero or below skips every check and pays 0.
            if (_NewTime > 0)
            {
                // The checks are not exclusive, so a single run that clears several thresholds
                // collects every prize it newly reaches.
                if (_NewTime <= BronzeTime)
                {
                    if (_OldTime <= 0 || _OldTime > BronzeTime)
                    {
                        Value += BronzePrize;
                    }
                }
                if (_NewTime <= SilverTime)
                {
                    if (_OldTime <= 0 || _OldTime > SilverTime)
                    {
                        Value += SilverPrize;
                    }
                }
                if (_NewTime <= GoldTime)
                {
                    if (_OldTime <= 0 || _OldTime > GoldTime)
                    {
                        Value += GoldPrize;
                    }
                }
            }

            return Value;
        }

        //Полученное место
        public byte GetPlace(float _Time)
        {
            // Returns 0 for no medal, 1 for bronze, 2 for silver and 3 for gold, testing from the
            // slowest threshold down. Example on map 0: a time of 100 is within 113 and 102 but
            // over 95, so it returns 2. A zero or negative time falls through to 3.
            if (_Time > BronzeTime)
            {
                return 0;
            }
            else
            {
                if (_Time > SilverTime)
                {
                    return 1;
                }
                else
                {
                    if (_Time > GoldTime)
                    {
                        return 2;
                    }
                }
            }

            return 3;
        }
    }

    //Вершины
    public class TrackVertex
    {
        /// <summary>
        /// Indexed by [chunk column, chunk row]. Each array holds 65 by 65 vertices stored row by
        /// row, with vertex (x, y) at x + 65*y.
        /// </summary>
        public VertexPositionNormalTexture[,][] Vertexs;
        /// <summary>
        /// One buffer per chunk, indexed the same way as Vertexs.
        /// </summary>
        public VertexBuffer[,] VertexBuffers;

        public GraphicsDevice GraphicsDevice;

        /// <summary>
        /// Each list holds six buffers, one per detail level. In MainIndexs, XIndexs, YIndexs and
        /// both Up lists, entry L uses N = 64 &gt;&gt; L cells per side and step K = 1 &lt;&lt; L.
        /// </summary>
        public List<IndexBuffer> MainIndexs = new List<IndexBuffer>();
        public List<IndexBuffer> XIndexs = new List<IndexBuffer>();
        public List<IndexBuffer> YIndexs = new List<IndexBuffer>();

        public List<IndexBuffer> XIndexsUp = new List<IndexBuffer>();
        public List<IndexBuffer> YIndexsUp = new List<IndexBuffer>();
        /// <summary>
        /// XIndexsDown and YIndexsDown start at N = 32, so their entry L is one level coarser than
        /// entry L in the other lists.
        /// </summary>
        public List<IndexBuffer> XIndexsDown = new List<IndexBuffer>();
        public List<IndexBuffer> YIndexsDown = new List<IndexBuffer>();

        //Создать
        public TrackVertex(GraphicsDevice _GraphicsDevice)
        {
            // The order matters: CreateVertexBuffers sizes its buffers from Vertexs, so
            // CreateVertexs has to run first.
            GraphicsDevice = _GraphicsDevice;
            CreateVertexs();
            CreateVertexBuffers();
            CreateIndexs();
        }

        //Перезагрузить
        public void Reload()
        {
            // Only the index buffers are rebuilt; the vertices and vertex buffers, with any
            // heights already written, stay as they are.
            CreateIndexs();
        }

        //Создать вершины
        void CreateVertexs()
        {
            // Each chunk has 64 cells and 65 vertices per side, so neighbouring chunks share their
            // border row and column, and 8 chunks span 0 to 512.
            int WCount = 8;
            int HCount = 8;
            int ChunkSize = 65;
            int HMapSize = 512;

            Vertexs = new VertexPositionNormalTexture[WCount, HCount][];

            for (int I = 0; I < WCount; I++)
            {
                for (int J = 0; J < HCount; J++)
                {
                    Vertexs[I, J] = new VertexPositionNormalTexture[ChunkSize * ChunkSize];

                    for (int X = 0; X < ChunkSize; X++)
                    {
                        for (int Y = 0; Y < ChunkSize; Y++)
                        {
                            // Tex runs from 0 to 1 across the whole map and Pos is the same point
                            // in map units. For example, chunk (1, 0) vertex (3, 5) lies at (67,
                            // 5) with texture coordinate (67/512, 5/512). Heights start at 0 and
                            // normals at the zero vector.
                            Vector2 Tex = new Vector2(I * (ChunkSize - 1) + X, J * (ChunkSize - 1) + Y) / HMapSize;
                            Vector3 Pos = new Vector3(Tex * HMapSize, 0);

                            Vertexs[I, J][X + ChunkSize * Y] = new VertexPositionNormalTexture(Pos, new Vector3(), Tex);
                        }
                    }
                }
            }
        }

        //Создать буфера вершин
        public void CreateVertexBuffers()
        {
            // The buffers are created empty, with room for each chunk's vertices; their contents
            // are written only by UpdateVertexs.
            int WCount = Vertexs.GetLength(0);
            int HCount = Vertexs.GetLength(1);

            VertexBuffers = new VertexBuffer[WCount, HCount];

            for (int I = 0; I < WCount; I++)
            {
                for (int J = 0; J < HCount; J++)
                {
                    VertexBuffers[I, J] = new VertexBuffer(GraphicsDevice, typeof(VertexPositionNormalTexture),
                        Vertexs[I, J].Length, BufferUsage.WriteOnly);
                }
            }
        }

        //Создать индексы
        void CreateIndexs()
        {
            // Fresh lists are assigned so that a Reload replaces the previous levels instead of
            // appending to them.
            MainIndexs = new List<IndexBuffer>();
            XIndexs = new List<IndexBuffer>();
            YIndexs = new List<IndexBuffer>();
            
            XIndexsUp = new List<IndexBuffer>();
            YIndexsUp = new List<IndexBuffer>();
            XIndexsDown = new List<IndexBuffer>();
            YIndexsDown = new List<IndexBuffer>();

            //Основные
            int ChunkSize = 64;

            int N = ChunkSize;

            while (N >= 2)
            {
                // The main grid covers only the first N - 1 cells in each direction and leaves the
                // last column and row to the X and Y strips. Example: at N = 64 it has 63*63
                // quads, which is 23814 indices.
                short[] Indexs = new short[(N - 1) * (N - 1) * 6];

                int K = ChunkSize / N;

                int Index = 0;

                for (int X = 0; X < N - 1; X++)
                {
                    for (int Y = 0; Y < N - 1; Y++)
                    {
                        // Each cell (X, Y) becomes two triangles, split along the diagonal from
                        // (X+1, Y) to (X, Y+1).
                        Indexs[Index + 0] = GetIndex(X + 0, Y + 0, ChunkSize, K);
                        Indexs[Index + 1] = GetIndex(X + 1, Y + 0, ChunkSize, K);
                        Indexs[Index + 2] = GetIndex(X + 0, Y + 1, ChunkSize, K);
                        Indexs[Index + 3] = GetIndex(X + 1, Y + 0, ChunkSize, K);
                        Indexs[Index + 4] = GetIndex(X + 1, Y + 1, ChunkSize, K);
                        Indexs[Index + 5] = GetIndex(X + 0, Y + 1, ChunkSize, K);

                        Index += 6;
                    }
                }

                IndexBuffer NewIndex = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, Indexs.Length, BufferUsage.WriteOnly);

                NewIndex.SetData(Indexs);

                MainIndexs.Add(NewIndex);

                N /= 2;
            }

            N = ChunkSize;

            while (N >= 2)
            {
                // This strip covers the last cell column, X = N - 1. It has N - 1 full quads plus
                // one triangle in the corner cell, which gives (N - 1)*6 + 3 indices.
                short[] Indexs = new short[(N - 1) * 6 + 3];

                int K = ChunkSize / N;

                int Index = 0;
                int X = N - 1;
                int Y = 0;

                for (; Y < N - 1; Y++)
                {
                    short I00 = GetIndex(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndex(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndex(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndex(X + 1, Y + 1, ChunkSize, K);

                    Indexs[Index + 0] = I00;
                    Indexs[Index + 1] = I01;
                    Indexs[Index + 2] = I10;
                    Indexs[Index + 3] = I01;
                    Indexs[Index + 4] = I11;
                    Indexs[Index + 5] = I10;

                    Index += 6;
                }

                Y = N - 1;

                {
                    short I00 = GetIndex(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndex(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndex(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndex(X + 1, Y + 1, ChunkSize, K);

                    // The corner cell gets only the half (X, Y), (X+1, Y), (X+1, Y+1). The Y strip
                    // supplies the other half, so both strips are needed to close the corner.
                    Indexs[Index + 0] = I00;
                    Indexs[Index + 1] = I01;
                    Indexs[Index + 2] = I11;
                }
                
                IndexBuffer NewIndex = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, Indexs.Length, BufferUsage.WriteOnly);

                NewIndex.SetData(Indexs);

                XIndexs.Add(NewIndex);

                N /= 2;
            }

            N = ChunkSize;

            while (N >= 2)
            {
                // This covers the same last column, but each cell is fanned around I12 into three
                // triangles, and the corner cell into two, giving (N - 1)*9 + 6 indices.
                short[] Indexs = new short[(N - 1) * 9 + 6];

                int K = ChunkSize / N;

                int Index = 0;
                int X = N - 1;
                int Y = 0;

                for (; Y < N - 1; Y++)
                {
                    short I00 = GetIndex(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndex(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndex(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndex(X + 1, Y + 1, ChunkSize, K);
                    // I12 uses half the step, so it lands on the midpoint of the cell's right
                    // edge. For N = 32 (K = 2), cell Y = 3 gives GetIndex(64, 7, 64, 1), vertex
                    // (64, 7), which lies between (64, 6) and (64, 8).
                    short I12 = GetIndex(X * 2 + 2, Y * 2 + 1, ChunkSize, K / 2);

                    // The right edge is drawn as two segments through I12, while the left edge
                    // stays a single segment of step K.
                    Indexs[Index + 0] = I00;
                    Indexs[Index + 1] = I01;
                    Indexs[Index + 2] = I12;
                    Indexs[Index + 3] = I00;
                    Indexs[Index + 4] = I12;
                    Indexs[Index + 5] = I10;
                    Indexs[Index + 6] = I10;
                    Indexs[Index + 7] = I12;
                    Indexs[Index + 8] = I11;

                    Index += 9;
                }

                Y = N - 1;

                {
                    short I00 = GetIndex(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndex(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndex(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndex(X + 1, Y + 1, ChunkSize, K);
                    short I12 = GetIndex(X * 2 + 2, Y * 2 + 1, ChunkSize, K / 2);

                    Indexs[Index + 0] = I00;
                    Indexs[Index + 1] = I01;
                    Indexs[Index + 2] = I12;
                    Indexs[Index + 3] = I00;
                    Indexs[Index + 4] = I12;
                    Indexs[Index + 5] = I11;
                }

                IndexBuffer NewIndex = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, Indexs.Length, BufferUsage.WriteOnly);

                NewIndex.SetData(Indexs);

                XIndexsUp.Add(NewIndex);

                N /= 2;
            }

            // These levels run from N = 32 down to 1, so K goes from 2 to 64 and K / 2 is never
            // zero.
            N = ChunkSize / 2;

            while (N >= 1)
            {
                // At N = 1 the loop body is skipped and only the corner cell's 6 indices are
                // written.
                short[] Indexs = new short[(N - 1) * 9 + 6];

                int K = ChunkSize / N;

                int Index = 0;
                int X = N - 1;
                int Y = 0;

                for (; Y < N - 1; Y++)
                {
                    short I00 = GetIndex(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndex(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndex(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndex(X + 1, Y + 1, ChunkSize, K);
                    // Here I12 lands on the midpoint of the cell's left edge, (X*K, (Y + 0.5)*K).
                    // The inner edge is split at step K/2 and the outer edge keeps step K.
                    short I12 = GetIndex(X * 2, Y * 2 + 1, ChunkSize, K / 2);

                    // Three triangles fan from I12 to the top, right and bottom edges.
                    Indexs[Index + 0] = I00;
                    Indexs[Index + 1] = I01;
                    Indexs[Index + 2] = I12;
                    Indexs[Index + 3] = I01;
                    Indexs[Index + 4] = I11;
                    Indexs[Index + 5] = I12;
                    Indexs[Index + 6] = I11;
                    Indexs[Index + 7] = I10;
                    Indexs[Index + 8] = I12;

                    Index += 9;
                }

                Y = N - 1;

                {
                    short I00 = GetIndex(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndex(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndex(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndex(X + 1, Y + 1, ChunkSize, K);
                    short I12 = GetIndex(X * 2, Y * 2 + 1, ChunkSize, K / 2);

                    // The corner cell drops the triangle toward I10 and leaves that part to the Y
                    // strip, as the XIndexs corner does.
                    Indexs[Index + 0] = I00;
                    Indexs[Index + 1] = I01;
                    Indexs[Index + 2] = I12;
                    Indexs[Index + 3] = I01;
                    Indexs[Index + 4] = I11;
                    Indexs[Index + 5] = I12;
                }

                IndexBuffer NewIndex = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, Indexs.Length, BufferUsage.WriteOnly);

                NewIndex.SetData(Indexs);

                XIndexsDown.Add(NewIndex);

                N /= 2;
            }

            N = ChunkSize;

            while (N >= 2)
            {
                // The Y strips repeat the X strips using GetIndexYX, which reads its first
                // argument as the row, so X = N - 1 here selects the last row of cells.
                short[] Indexs = new short[(N - 1) * 6 + 3];

                int K = ChunkSize / N;

                int Index = 0;
                int X = N - 1;
                int Y = 0;
                
                for (; Y < N - 1; Y++)
                {
                    short I00 = GetIndexYX(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndexYX(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndexYX(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndexYX(X + 1, Y + 1, ChunkSize, K);

                    // Swapping coordinates mirrors the triangles, so index slots 1 and 2 are
                    // exchanged to keep the same winding as the X strip.
                    Indexs[Index + 0] = I00;
                    Indexs[Index + 2] = I01;
                    Indexs[Index + 1] = I10;
                    Indexs[Index + 3] = I01;
                    Indexs[Index + 5] = I11;
                    Indexs[Index + 4] = I10;

                    Index += 6;
                }

                Y = N - 1;

                {
                    short I00 = GetIndexYX(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndexYX(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndexYX(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndexYX(X + 1, Y + 1, ChunkSize, K);

                    // In grid terms this corner triangle is (N-1, N-1), (N, N), (N-1, N), the half
                    // of the cell that the XIndexs corner leaves open.
                    Indexs[Index + 0] = I00;
                    Indexs[Index + 2] = I01;
                    Indexs[Index + 1] = I11;
                }

                IndexBuffer NewIndex = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, Indexs.Length, BufferUsage.WriteOnly);

                NewIndex.SetData(Indexs);

                YIndexs.Add(NewIndex);

                N /= 2;
            }

            N = ChunkSize;

            while (N >= 2)
            {
                short[] Indexs = new short[(N - 1) * 9 + 6];

                int K = ChunkSize / N;

                int Index = 0;
                int X = N - 1;
                int Y = 0;

                for (; Y < N - 1; Y++)
                {
                    short I00 = GetIndexYX(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndexYX(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndexYX(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndexYX(X + 1, Y + 1, ChunkSize, K);
                    // This is XIndexsUp transposed: I12 sits at the midpoint of the cell's outer
                    // edge on row y = 64, which splits that edge at half the step.
                    short I12 = GetIndexYX(X * 2 + 2, Y * 2 + 1, ChunkSize, K / 2);

                    Indexs[Index + 0] = I00;
                    Indexs[Index + 2] = I01;
                    Indexs[Index + 1] = I12;
                    Indexs[Index + 3] = I00;
                    Indexs[Index + 5] = I12;
                    Indexs[Index + 4] = I10;
                    Indexs[Index + 6] = I10;
                    Indexs[Index + 8] = I12;
                    Indexs[Index + 7] = I11;

                    Index += 9;
                }

                Y = N - 1;

                {
                    short I00 = GetIndexYX(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndexYX(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndexYX(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndexYX(X + 1, Y + 1, ChunkSize, K);
                    short I12 = GetIndexYX(X * 2 + 2, Y * 2 + 1, ChunkSize, K / 2);

                    Indexs[Index + 0] = I00;
                    Indexs[Index + 2] = I01;
                    Indexs[Index + 1] = I12;
                    Indexs[Index + 3] = I00;
                    Indexs[Index + 5] = I12;
                    Indexs[Index + 4] = I11;
                }

                IndexBuffer NewIndex = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, Indexs.Length, BufferUsage.WriteOnly);

                NewIndex.SetData(Indexs);

                YIndexsUp.Add(NewIndex);

                N /= 2;
            }

            N = ChunkSize / 2;

            while (N >= 1)
            {
                short[] Indexs = new short[(N - 1) * 9 + 6];

                int K = ChunkSize / N;

                int Index = 0;
                int X = N - 1;
                int Y = 0;

                for (; Y < N - 1; Y++)
                {
                    short I00 = GetIndexYX(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndexYX(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndexYX(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndexYX(X + 1, Y + 1, ChunkSize, K);
                    // This is XIndexsDown transposed: I12 sits at the midpoint of the cell's inner
                    // edge along the row, splitting that edge at half the step.
                    short I12 = GetIndexYX(X * 2, Y * 2 + 1, ChunkSize, K / 2);

                    Indexs[Index + 0] = I00;
                    Indexs[Index + 2] = I01;
                    Indexs[Index + 1] = I12;
                    Indexs[Index + 3] = I01;
                    Indexs[Index + 5] = I11;
                    Indexs[Index + 4] = I12;
                    Indexs[Index + 6] = I11;
                    Indexs[Index + 8] = I10;
                    Indexs[Index + 7] = I12;

                    Index += 9;
                }

                Y = N - 1;

                {
                    short I00 = GetIndexYX(X + 0, Y + 0, ChunkSize, K);
                    short I01 = GetIndexYX(X + 1, Y + 0, ChunkSize, K);
                    short I10 = GetIndexYX(X + 0, Y + 1, ChunkSize, K);
                    short I11 = GetIndexYX(X + 1, Y + 1, ChunkSize, K);
                    short I12 = GetIndexYX(X * 2, Y * 2 + 1, ChunkSize, K / 2);

                    Indexs[Index + 0] = I00;
                    Indexs[Index + 2] = I01;
                    Indexs[Index + 1] = I12;
                    Indexs[Index + 3] = I01;
                    Indexs[Index + 5] = I11;
                    Indexs[Index + 4] = I12;
                }

                IndexBuffer NewIndex = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, Indexs.Length, BufferUsage.WriteOnly);

                NewIndex.SetData(Indexs);

                YIndexsDown.Add(NewIndex);

                N /= 2;
            }
        }

        //Получить индекс
        short GetIndex(int X, int Y, int Size, int K)
        {
            // Maps grid point (X, Y) at step K to X*K + 65*Y*K in a chunk's vertex array. With
            // Size 64 the largest value is 64 + 65*64 = 4224, which fits in a short.
            return (short)(X * K + (Size + 1) * Y * K);
        }

        //Получить индекс YX
        short GetIndexYX(int Y, int X, int Size, int K)
        {
            // The formula is the same, but the first parameter is the row and the second the
            // column, so any pattern built with GetIndex comes out transposed.
            return (short)(X * K + (Size + 1) * Y * K);
        }

        //Задать вершины
        public void UpdateVertexs(float[] _HMap, Vector3[] _NormalMap)
        {
            int WCount = Vertexs.GetLength(0);
            int HCount = Vertexs.GetLength(1);

            // These values must match CreateVertexs: 65 vertices per chunk side and a 512-wide
            // height map read row by row.
            int ChunkSize = 65;
            int HMapSize = 512;

            for (int I = 0; I < WCount; I++)
            {
                for (int J = 0; J < HCount; J++)
                {
                    for (int X = 0; X < ChunkSize; X++)
                    {
                        for (int Y = 0; Y < ChunkSize; Y++)
                        {
                            // I2 indexes the global map point (I*64 + X, J*64 + Y) as x + 512*y.
                            // For example, chunk (1, 2) vertex (3, 4) reads index 67 + 512*132 =
                            // 67651.
                            int I2 = I * (ChunkSize - 1) + X + HMapSize * (J * (ChunkSize - 1) + Y);

                            // The column test stops x = 512 from wrapping into the next row, and
                            // the length test covers rows past the end. For example, chunk 7 with
                            // X = 64 gives x = 512, so that vertex is set flat with Z = 0 and an
                            // upward normal.
                            if (I2 >= _HMap.Length || I * (ChunkSize - 1) + X >= HMapSize)
                            {
                                Vertexs[I, J][X + ChunkSize * Y].Position.Z = 0;
                                Vertexs[I, J][X + ChunkSize * Y].Normal = Vector3.UnitZ;
                                continue;
                            }

                            Vertexs[I, J][X + ChunkSize * Y].Position.Z = _HMap[I2];
                            // _NormalMap is read at the same index as _HMap, so it must be at
                            // least as long as _HMap.
                            Vertexs[I, J][X + ChunkSize * Y].Normal = _NormalMap[I2];
                        }
                    }

                    // Each chunk is uploaded after all its vertices are set. The X and Y positions
                    // from CreateVertexs are kept; only Z and the normals change.
                    VertexBuffers[I, J].SetData(Vertexs[I, J]);
                }
            }
        }
    }
}
