/*
 * Copies a car's physics constants between CarPhysics and this struct, which DataHalper turns into
 * bytes and back. Car stores those bytes as the second array of its packed data.
 */
using Microsoft.Xna.Framework;


namespace Car_Engine
{
    public struct CarPhysicsData
    {
        public float M;
        public Vector3 I;
        public float H;
        public float G;
        public float AirResistance;
        public float AirDownForce;
        public float EnginePower;

        public CarPhysicsData(CarPhysics _Car)
        {
            M = _Car.M;
            I = _Car.I;
            H = _Car.H;
            G = _Car.G;
            AirResistance = _Car.AirResistance;
            AirDownForce = _Car.AirDownForce;
            EnginePower = _Car.EnginePower;
        }

        public void ApplyToCar(CarPhysics _Car)
        {
            _Car.M = M;
            _Car.I = I;
            _Car.H = H;
            _Car.G = G;
            _Car.AirResistance = AirResistance;
            _Car.AirDownForce = AirDownForce;
            _Car.EnginePower = EnginePower;
        }

        public byte[] Save()
        {
            return Data_Helper.DataHalper.StructToArray(this);
        }

        /// <summary>
        /// Expects bytes that Save wrote for this same struct; Car passes the array at index 1 of
        /// its packed data.
        /// </summary>
        public static CarPhysicsData Load(byte[] _Data)
        {
            return (CarPhysicsData)Data_Helper.DataHalper.ArrayToStruct(_Data, typeof(CarPhysicsData));
        }
    }
}
