/*
 * Represents a 2D cubic Bezier curve defined by four control points and draws it as a polyline in
 * 3D through a BasicEffect. GetPoint evaluates the curve and GetNearPoint searches the parameter
 * by sampling. The two Draw overloads differ in how height is assigned and in whether they set the
 * effect's DiffuseColor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
namespace Car_Engine
    {
    /// <summary>
    /// Кривая Безье
    /// </summary>
    public struct BezierCurve2D
        {
        /// <summary>
        /// Точка начала дуги
        /// </summary>
        Vector2 P1;
        /// <summary>
        /// точки задают направление начала дуги,
        /// </summary>
        Vector2 P2;
        /// <summary>
        /// направление окончания дуги
        /// </summary>
        Vector2 P3;
        /// <summary>
        /// Конец дуги
        /// </summary>
        Vector2 P4;
        public BezierCurve2D(Vector2 _P1, Vector2 _P2, Vector2 _P3, Vector2 _P4)
            {
            P1 = _P1; P2 = _P2; P3 = _P3;P4 = _P4;
            }
        /// <summary>
        /// Получить текущее значение
        /// </summary>
        public static Vector2 GetPoint( float _K, Vector2 _P1, Vector2 _P2, Vector2 _P3, Vector2 _P4)
            {
            // Cubic Bernstein form: K=0 returns P1, K=1 returns P4, and K=0.5 returns
            // (P1+3*P2+3*P3+P4)/8. A K outside 0..1 extrapolates past the ends of the curve.
            return (1 - _K) * (1 - _K) * (1 - _K) * _P1 + 3 * _K * (1 - _K) * (1 - _K) * _P2 + 3 * _K * _K * (1 - _K) * _P3 + _K * _K * _K * _P4;
            }
        public Vector2 GetPoint(float _K)
            {
            return (1 - _K) * (1 - _K) * (1 - _K) * P1 + 3 * _K * (1 - _K) * (1 - _K) * P2 + 3 * _K * _K * (1 - _K) * P3 + _K * _K * _K * P4;
            }
        /// <summary>
        /// Возвращает K, который наиболее близко к точке
        /// </summary>
        public float GetNearPoint(Vector2 _Pos)
            {
            // Brute-force search over k from -1 to just under 2 in steps of 0.01, about 300
            // evaluations. The result can lie past the curve ends and is only as precise as the
            // step, and on a tie the earliest k wins.
            float min_dist = float.MaxValue;
            float res_k = 0;
            for (float k = -1; k < 2; k += 0.01f)
                {
                float d = Vector2.Distance(GetPoint(k), _Pos);
                if (d < min_dist)
                    {
                    min_dist = d;
                    res_k = k;
                    }
                }
            return res_k;
            }
        /// <summary>
        /// Отрисовка кривой Бизе
        /// </summary>
        public void Draw(GraphicsDevice _GraphicsDevice, BasicEffect _Effect, Matrix _View, Matrix _Proj, float _H)
            {
            // Twenty vertices make 10 line segments, segment i running from k=i/10 to (i+1)/10,
            // all at height _H. The vertices are red, but that color shows only when
            // VertexColorEnabled is on; otherwise the effect's current DiffuseColor is used, which
            // this overload does not change.
            VertexPositionColor[] v = new VertexPositionColor[20];
            for (int i = 0; i < v.Length / 2; i++)
                {
                float k = (i) * 1f / (v.Length / 2), k2 = (i + 1) * 1f / (v.Length / 2);
                v[i * 2] = new VertexPositionColor(new Vector3(GetPoint(k),_H), Color.Red);
                v[i * 2 + 1] = new VertexPositionColor(new Vector3(GetPoint(k2),_H), Color.Red);
                }
            _Effect.World = Matrix.Identity;
            _Effect.View = _View;
            _Effect.Projection = _Proj;
            _Effect.CurrentTechnique.Passes[0].Apply();
            _GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, v, 0, v.Length / 2);
            }
        /// <summary>
        /// Отрисовка кривой Бизе
        /// </summary>
        public void Draw(GraphicsDevice _GraphicsDevice, BasicEffect _Effect, Matrix _View, Matrix _Proj, float _H1, float _H2,Color _Color)
            {
            VertexPositionColor[] v = new VertexPositionColor[20];
            for (int i = 0; i < v.Length / 2; i++)
                {
                float k = (i) * 1f / (v.Length / 2), k2 = (i + 1) * 1f / (v.Length / 2);
                // Height is interpolated linearly from _H1 at k=0 to _H2 at k=1; with heights 2
                // and 4, for example, k=0.5 gives 3.
                v[i * 2] = new VertexPositionColor(new Vector3(GetPoint(k), MathHelper.Lerp(_H1,_H2,k)), Color.Red);
                v[i * 2 + 1] = new VertexPositionColor(new Vector3(GetPoint(k2), MathHelper.Lerp(_H1, _H2, k2)), Color.Red);
                }
            _Effect.World = Matrix.Identity;
            _Effect.View = _View;
            _Effect.Projection = _Proj;
            // _Color has an effect only while VertexColorEnabled is off, because the vertices
            // themselves are always red.
            _Effect.DiffuseColor = _Color.ToVector3();
            _Effect.CurrentTechnique.Passes[0].Apply();
            _GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.LineList, v, 0, v.Length / 2);
            }
        }
    }
