/*
 * Holds the catalogue of selectable cars as parallel lists indexed by car number and builds Car
 * instances from them. The constructor fills the body model names, wheel model names and Prizes in
 * the same order, reads each car's parameter file into memory, and sets Count. GetCar loads both
 * models through the ContentManager and passes the stored parameter bytes to Car.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Car_Engine
{
    public class Cars
    {
        public List<string> CarModels = new List<string>();
        public List<string> WheelModels = new List<string>();
        public List<Texture2D> CarsPreview = new List<Texture2D>();
        public List<int> Prizes = new List<int>();
        public List<byte[]> CarFiles = new List<byte[]>();
        ContentManager Content;
        
        public Cars(ContentManager _Content)
        {
            Content = _Content;
            // Each car adds one entry to CarModels, WheelModels and Prizes. Keeping their order
            // the same as CarFiles is what lets one index select all of them.
            CarModels.Add("Cars\\Mini Cooper\\mini_opimized");
            WheelModels.Add("Cars\\wheel2");
            Prizes.Add(100);
            CarModels.Add("Cars\\Lancia_DI\\Lancia_DI_LQ");
            WheelModels.Add("Cars\\wheel2");
            Prizes.Add(900);
            CarModels.Add("Cars\\Subaru\\Subaru_Texured");
            WheelModels.Add("Cars\\wheel2");
            Prizes.Add(10000);
            CarModels.Add("Cars\\Toyota Celica\\Toyota Celica GT_optimized");
            WheelModels.Add("Cars\\wheel2");
            Prizes.Add(20000);
            CarModels.Add("Cars\\MitsubishiLancerEvoX\\LANCEREVOX_optimized");
            WheelModels.Add("Cars\\wheel2");
            Prizes.Add(30000);
            CarModels.Add("Cars\\Audi_Quattro\\Audi_Quattro_Textured");
            WheelModels.Add("Cars\\wheel2");
            Prizes.Add(40000);





            // Parameter files are read once here, using forward-slash paths, unlike the backslash
            // content names above.
            CarFiles.Add(AndroidFileIO.DataHalperAndroid.ReadFile( "Content/Cars/Mini Cooper/MiniCooper.rgm"));
            CarFiles.Add(AndroidFileIO.DataHalperAndroid.ReadFile("Content/Cars/Lancia_DI/Lancia_DI.rgm"));
            CarFiles.Add(AndroidFileIO.DataHalperAndroid.ReadFile("Content/Cars/Subaru/Subaru.rgm"));
            CarFiles.Add(AndroidFileIO.DataHalperAndroid.ReadFile("Content/Cars/Toyota Celica/ToyotaCelica.rgm"));
            CarFiles.Add(AndroidFileIO.DataHalperAndroid.ReadFile("Content/Cars/MitsubishiLancerEvoX/MitsubishiLancerEvoX.rgm"));
            CarFiles.Add(AndroidFileIO.DataHalperAndroid.ReadFile("Content/Cars/Audi_Quattro/Audi_Quattro.rgm"));


            // Count is taken from CarModels after every list is filled, so it matches all four
            // lists only while they are kept the same length.
            Count = CarModels.Count;
        }

        public int Count;

       

        public Car GetCar(int _N)
        {
            
            // _N must be below Count. The same byte array is passed to every Car built for this
            // index, and ContentManager returns its cached Model for a name it has already loaded.
            byte[] CarParameters = CarFiles[_N];

            Car C = new Car(Content.Load<Model>(CarModels[_N]), Content.Load<Model>(WheelModels[_N]), CarParameters, _N);
            return C;
        }
    }
}
