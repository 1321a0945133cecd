/*
 * Hook that gets steering and gas by reference; its body changes neither.
 */
namespace Car_Engine
{
    public class CarControlsCasual
    {
        public static void CalcWheelAngle(Car _Car, ref float _Wheel, ref float _Gas)
        {
        }
    }
}
