/*
 * Draws a car from a body model and a wheel model, placing each with its own base matrix combined
 * with transforms from CarPhysics. There are three drawing paths. The first Draw lights each mesh
 * part's own BasicEffect and lets Model.Draw place the body and per-element wheels. The second
 * Draw sends every part through one shared BasicEffect, copying each part's texture and colors,
 * with an optional tint and alpha. DrawEffect feeds matrices to a custom shader and draws only the
 * body. CarRenderData copies the two base matrices out of and back into a CarRender and converts
 * them to and from bytes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Car_Engine
{
/// <summary>
/// Value copy of a CarRender's two base matrices, so they can be stored as bytes and later applied
/// to a render; the models themselves are not included.
/// </summary>
public struct CarRenderData
{
    public Matrix WheelBaseMatrix;
    public Matrix CarBaseMatrix;

    public CarRenderData(CarRender _Render)
    {
        WheelBaseMatrix = _Render.WheelBaseMatrix;
        CarBaseMatrix = _Render.CarBaseMatrix;
    }

    public void ApplyToCarRender(CarRender _Render)
    {
        _Render.WheelBaseMatrix = WheelBaseMatrix;
        _Render.CarBaseMatrix = CarBaseMatrix;
    }

    public byte[] Save()
    {
        // The byte layout is whatever DataHalper.StructToArray produces for the two matrices, so
        // Load expects bytes produced by this method.
        return Data_Helper.DataHalper.StructToArray(this);
    }

    public static CarRenderData Load(byte[] _Data)
    {
        return (CarRenderData)Data_Helper.DataHalper.ArrayToStruct(_Data, typeof(CarRenderData));
    }
}

    //Класс графического представления машины в игре
    public class CarRender
    {
        //Модель колеса
        public Model WheelModel;
        //Модель кузова
        public Model CarModel;
        //Базовые матрицы для локального преобразования

        public Matrix WheelBaseMatrix;
        public Matrix CarBaseMatrix;

        private Vector3[] CarDiffuseColors = new Vector3[200];

        public CarRender(Model _WheelModel, Matrix _WheelBaseMatrix, Model _CarModel, Matrix _CarBaseMatrix)
        {
            WheelModel = _WheelModel;
            WheelBaseMatrix = _WheelBaseMatrix;

            CarModel = _CarModel;
            CarBaseMatrix = _CarBaseMatrix;
        }




        //Отрисовка



        public void Draw(CarPhysics _Car, Matrix _View, Matrix _Proj, BasicEffect _CarEffect)
        {
            // The passed effect is replaced below by each mesh part's own effect, so the lighting
            // is set on the model's effects, which Model.Draw then uses.
            BasicEffect Effect = _CarEffect;

            // With LightValue 0 and PowerUpBuffSin 1, the loops below turn on the warm
            // DirectionalLight0 at half strength and turn off the green DirectionalLight2.
            float LightValue = 0;
            if (LightValue > 1)
            {
                LightValue = 1;
            }

            float PowerUpBuffSin = 1;
            if (PowerUpBuffSin > 1)
            {
                PowerUpBuffSin = 1;
            }

            foreach (ModelMesh mesh in CarModel.Meshes)
            {

                foreach (ModelMeshPart meshpart in mesh.MeshParts)
                {
                    Effect = (BasicEffect)meshpart.Effect;
                    if (PowerUpBuffSin > 0)
                    {
                        Effect.DirectionalLight0.Enabled = true;
                        Effect.DirectionalLight0.Direction = -new Vector3(1, -1, 1);

                        Effect.DirectionalLight0.SpecularColor = new Color(255, 200, 100).ToVector3() * 0.5f * PowerUpBuffSin;
                        Effect.DirectionalLight0.DiffuseColor = new Color(255, 200, 100).ToVector3() * 0.5f * PowerUpBuffSin;
                    }
                    else
                    {
                        Effect.DirectionalLight0.Enabled = false;
                    }

                    if (LightValue > 0)
                    {
                        Effect.DirectionalLight2.Enabled = true;
                        Effect.DirectionalLight2.Direction = Vector3.UnitZ;

                        Effect.DirectionalLight2.SpecularColor = Color.Green.ToVector3() * 0.1f * LightValue;
                        Effect.DirectionalLight2.DiffuseColor = Color.Green.ToVector3() * 0.1f * LightValue;
                    }
                    else
                    {
                        Effect.DirectionalLight2.Enabled = false;
                    }

                    // Texturing is enabled only for parts that have a texture. Body parts get
                    // ambient light 0.5, brighter than the 0.25 the wheels get below.
                    Effect.TextureEnabled = Effect.Texture != null;
                    Effect.LightingEnabled = true;
                    Effect.AmbientLightColor = Vector3.One / 2;
                    Effect.SpecularPower = 130;
                    Effect.Alpha = 1.0f;
                }
            }

            foreach (ModelMesh mesh in WheelModel.Meshes)
            {
                foreach (ModelMeshPart meshpart in mesh.MeshParts)
                {
                    Effect = (BasicEffect)meshpart.Effect;
                    if (PowerUpBuffSin > 1)
                    {
                        PowerUpBuffSin = 1;
                    }
                    if (PowerUpBuffSin > 0)
                    {
                        Effect.DirectionalLight0.Enabled = true;
                        Effect.DirectionalLight0.Direction = -new Vector3(1, -1, 1);

                        Effect.DirectionalLight0.SpecularColor = new Color(255, 200, 100).ToVector3() * 0.5f * PowerUpBuffSin;
                        Effect.DirectionalLight0.DiffuseColor = new Color(255, 200, 100).ToVector3() * 0.5f * PowerUpBuffSin;
                    }
                    else
                    {
                        Effect.DirectionalLight0.Enabled = false;
                    }

                    if (LightValue > 1)
                    {
                        LightValue = 1;
                    }
                    if (LightValue > 0)
                    {
                        Effect.DirectionalLight2.Enabled = true;
                        Effect.DirectionalLight2.Direction = Vector3.UnitZ;

                        Effect.DirectionalLight2.SpecularColor = Color.Green.ToVector3() * 0.1f * LightValue;
                        Effect.DirectionalLight2.DiffuseColor = Color.Green.ToVector3() * 0.1f * LightValue;
                    }
                    else
                    {
                        Effect.DirectionalLight2.Enabled = false;
                    }

                    Effect.TextureEnabled = Effect.Texture != null;
                    Effect.LightingEnabled = true;
                    Effect.AmbientLightColor = Vector3.One / 4;
                }
            }

            {

                // Calculate the base transformation by combining
                // translation, rotation, and scaling  
                Matrix CPos = CarBaseMatrix * _Car.CarWorld;

                // The body world applies the base matrix first, then the car's world; XNA
                // row-vector matrices apply from left to right.
                CarModel.Draw(CPos, _View, _Proj);
            }

            {

                // Each wheel is built per physics element. The matrix is composed in this order:
                // base, optional mirror, scale, spin, offset, body or steering rotation, then a
                // move to the wheel position.
                for (int i = 0; i < _Car.Elements.Count; i++)
                {
                    Matrix WheelPosition = WheelBaseMatrix;

                    Matrix LocalWheelRotation;
                    // Non-steering elements follow the body rotation; steering elements use
                    // WheelRotation.
                    if (_Car.Elements[i].Steering == false)
                    {
                        LocalWheelRotation = _Car.CarRotation;
                    }
                    else
                    {
                        LocalWheelRotation = _Car.WheelRotation;
                    }
                    // Обрабатывает колёса с отрицательным положением по Оу
                    if (_Car.Elements[i].Position.Y < 0)
                    {
                        // Flipping Y mirrors the mesh, so one wheel model serves elements on both
                        // sides.
                        WheelPosition *= Matrix.CreateScale(new Vector3(1, -1, 1));
                    }
                    // Масштабируем колёса
                    if (_Car.Elements[i].Frame)
                    {
                        // Frame elements are drawn at a fixed 0.2 scale with no spin or offset.
                        WheelPosition *= Matrix.CreateScale(0.2f);
                    }
                    else
                    {
                        // The unit wheel is scaled to radius R, spun by Angle about Y and shifted
                        // by -Direction * R. For example, R 0.3 with Direction (0,0,1) moves it to
                        // Z = -0.3.
                        WheelPosition *= Matrix.CreateScale(_Car.Elements[i].R);

                        // и поворачиваем
                        WheelPosition *= Matrix.CreateRotationY(_Car.Elements[i].Angle);
                        WheelPosition *= Matrix.CreateTranslation(-_Car.Elements[i].Direction * _Car.Elements[i].R);
                    }
                    WheelPosition *= LocalWheelRotation;

                    // Перемещаем в своё положение
                    WheelPosition *= Matrix.CreateTranslation(_Car.GetWheelPosition3D(i));

                    // и отображаем
                    WheelModel.Draw(WheelPosition, _View, _Proj);
                }
            }
        }



        /// <summary>
        /// Calls UpdateMatrixs first so that Worlds holds the body matrix at index 0 and wheel i at
        /// index i + 1; Worlds must have Wheels.Count + 1 entries.
        /// </summary>
        public void Draw(CarPhysics _Car, Track _Track, Matrix _View, Matrix _Proj, Color _CastomColor, float _Alpha, BasicEffect _BasicEffect)
        {

            _Car.UpdateMatrixs();
            Matrix CLocalWorld;
            // Вычисляем трансформацию кузова
            // Перемещаем, крутим и отображаем сам кузов
            CLocalWorld = CarBaseMatrix * _Car.Worlds[0];

            // Настраиваем источники света
            BasicEffect Effect = _BasicEffect;
            BasicEffect PartEffect;
            Vector2 CarPos2 = new Vector2(_Car.Position.X, _Car.Position.Y);
            float Height = _Car.Position.Z;
            // LightValue compares terrain height with car height: terrain 0 and car height 1 give
            // 0 - 1 + 2 = 1.
            float TerrainHeight = _Track.GetHeigh(CarPos2);

            float BridgeOffset = 0;

            float LightValue = (TerrainHeight - Height + 2) / 1;
            if (LightValue > 1)
            {
                LightValue = 1;
            }
            float LightValue2 = (Height - BridgeOffset + 1) / 1;
            if (LightValue2 > 1)
            {
                LightValue2 = 1;
            }
            // These assignments replace both computed values, so the sun light is always on at
            // full strength and the green light is always off.
            LightValue2 = 1;
            LightValue = -1;
            if (LightValue2 > 0)
            {
                Effect.DirectionalLight0.Enabled = true;
                // The light points away from the sun position, from the sun toward the scene.
                Effect.DirectionalLight0.Direction = -_Track.Options.SunPosition;

                // Specular is 0.3 * 15 = 4.5 times the color, well above 1, which gives strong
                // highlights.
                Effect.DirectionalLight0.SpecularColor = new Color(255, 230, 150).ToVector3() * 0.3f * LightValue2 * 15;
                Effect.DirectionalLight0.DiffuseColor = new Color(255, 200, 100).ToVector3() * 0.8f * LightValue2;
            }
            else
            {
                Effect.DirectionalLight0.Enabled = false;
            }

            if (LightValue > 0)
            {
                Effect.DirectionalLight2.Enabled = true;
                Effect.DirectionalLight2.Direction = Vector3.UnitZ;

                Effect.DirectionalLight2.SpecularColor = Color.Green.ToVector3() * 0.1f * LightValue;
                Effect.DirectionalLight2.DiffuseColor = Color.Green.ToVector3() * 0.1f * LightValue;
            }
            else
            {
                Effect.DirectionalLight2.Enabled = false;
            }


            Effect.LightingEnabled = true;

            if (_CastomColor != Color.White)
            {
                Effect.DiffuseColor = Effect.DiffuseColor.Length() * Vector3.Lerp(_CastomColor.ToVector3(), Effect.DiffuseColor, 0.1f);
            }

            Effect.AmbientLightColor = Vector3.One / 4;
            Effect.SpecularPower = 100;
            Effect.SpecularColor = new Color(255, 230, 150).ToVector3() * 0.3f * LightValue2;
            Effect.PreferPerPixelLighting = false;

            Effect.World = CLocalWorld;
            Effect.View = _View;
            Effect.Projection = _Proj;
            // Wrap sampling makes texture coordinates outside 0 to 1 repeat.
            Effect.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            // Alpha applies to every body and wheel part drawn with this effect.
            Effect.Alpha = _Alpha;
            Effect.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            // Перебираем все сетки модели и отображаем их
            for (int meshCounter = 0; meshCounter < CarModel.Meshes.Count; meshCounter++)
            {
                ModelMesh mesh = CarModel.Meshes[meshCounter];

                for (int partCounter = 0; partCounter < mesh.MeshParts.Count; partCounter++)
                {
                    ModelMeshPart part = mesh.MeshParts[partCounter];

                    // Отображем часть сетки
                    PartEffect = (BasicEffect)part.Effect;
                    // Each part keeps its own material because its texture, diffuse and emissive
                    // colors are copied from its effect into the shared one before the pass is
                    // applied.
                    Effect.Texture = PartEffect.Texture;
                    Effect.TextureEnabled = Effect.Texture != null;
                    Effect.DiffuseColor = PartEffect.DiffuseColor;

                    // The tint keeps the part's brightness. Diffuse (0.5,0.5,0.5) has length about
                    // 0.87, and Lerp with red gives (0.95,0.05,0.05), so the result is about
                    // (0.82,0.04,0.04).
                    if (_CastomColor != Color.White)
                    {
                        Effect.DiffuseColor = Effect.DiffuseColor.Length() * Vector3.Lerp(_CastomColor.ToVector3(), Effect.DiffuseColor, 0.1f);
                    }

                    Effect.EmissiveColor = PartEffect.EmissiveColor;
                    // The pass is applied after every property change so the part's values reach
                    // the device before drawing.
                    Effect.CurrentTechnique.Passes[0].Apply();
                    Effect.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                    Effect.GraphicsDevice.Indices = (part.IndexBuffer);
                    Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

                }
            }

            // Wheel worlds include a scale of -1 on X, which reverses triangle winding, so the
            // culling mode is flipped to keep their front faces. This state stays set after the
            // method returns.
            Effect.GraphicsDevice.RasterizerState = RasterizerState.CullClockwise;

            // Отображаем колёса
            for (int i = 0; i < _Car.Wheels.Count; i++)
            {
                // The X mirror is applied first in model space, before the base and wheel world
                // matrices.
                Effect.World = Matrix.CreateScale(new Vector3(-1, 1, 1)) * (WheelBaseMatrix * _Car.Worlds[i + 1]);


                // Перебираем все сетки модели и отображаем их
                for (int meshCounter = 0; meshCounter < WheelModel.Meshes.Count; meshCounter++)
                {
                    ModelMesh mesh = WheelModel.Meshes[meshCounter];

                    for (int partCounter = 0; partCounter < mesh.MeshParts.Count; partCounter++)
                    {
                        ModelMeshPart part = mesh.MeshParts[partCounter];

                        // Отображем часть сетки
                        PartEffect = (BasicEffect)part.Effect;
                        Effect.Texture = PartEffect.Texture;
                        Effect.TextureEnabled = Effect.Texture != null;
                        Effect.DiffuseColor = PartEffect.DiffuseColor;
                        Effect.EmissiveColor = PartEffect.EmissiveColor;
                        Effect.CurrentTechnique.Passes[0].Apply();
                        Effect.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                        Effect.GraphicsDevice.Indices = (part.IndexBuffer);
                        Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                    }
                }
            }
        }


        /// <summary>
        /// The custom effect must declare World, WVP and WorldIT parameters, or the Parameters
        /// lookup returns null. Only the body model is drawn, with no per-part textures or colors.
        /// </summary>
        public void DrawEffect(CarPhysics _Car, Matrix _View, Matrix _Proj, Effect _Effect)
        {
            _Car.UpdateMatrixs();
            Matrix CLocalWorld;
            // Вычисляем трансформацию кузова
            // Перемещаем, крутим и отображаем сам кузов
            CLocalWorld = CarBaseMatrix * _Car.Worlds[0];

            Matrix worldView = CLocalWorld * _View;

            _Effect.Parameters["World"].SetValue(CarBaseMatrix * _Car.Worlds[0]);
            _Effect.Parameters["WVP"].SetValue(worldView * _Proj);
            // WorldIT is the inverse transpose of world times view, the usual matrix for
            // transforming normals when scaling is non-uniform.
            _Effect.Parameters["WorldIT"].SetValue(Matrix.Transpose(Matrix.Invert(worldView)));



            // The pass is applied once, before the loop, so every part draws with the same
            // parameters.
            _Effect.CurrentTechnique.Passes[0].Apply();
           
       
            _Effect.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;

            // Перебираем все сетки модели и отображаем их
            for (int meshCounter = 0; meshCounter < CarModel.Meshes.Count; meshCounter++)
            {
                ModelMesh mesh = CarModel.Meshes[meshCounter];

                for (int partCounter = 0; partCounter < mesh.MeshParts.Count; partCounter++)
                {
                    ModelMeshPart part = mesh.MeshParts[partCounter];

                    
                    // Отображем часть сетки
                    _Effect.GraphicsDevice.SetVertexBuffer(part.VertexBuffer);
                    _Effect.GraphicsDevice.Indices = (part.IndexBuffer);

                    _Effect.GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

                }
            }


          
        }
    }
}
