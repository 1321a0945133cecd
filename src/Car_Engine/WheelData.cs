/*
 * Holds a copy of a wheel's settings as a plain struct that can be turned into bytes and back, and
 * written onto a Wheel. The constructor copies the values from a Wheel. ApplyToWheel fills in
 * derived values and copies them back, and Save and Load convert through Data_Helper.DataHalper.
 */
using System;
using Microsoft.Xna.Framework;

namespace Car_Engine
{
    //Инфа об колесе
    public struct WheelData
    {
        public float M;                  //Масса
        public float I;                  //Момент инерции
        public float R;                  //Радиус
        public Vector3 Position;         //Расположение
        public Vector3 Direction;        //На что накручивается

        public float KFriction;          //K трения
        public float Elasticity;         //Коэф упрогости колеса
        public float Damping;            //Коэф демпфирования колеса

        public bool Steering;            //Поворачиваемое
        public bool Drive;               //Ведущие
        public bool Frame;               //От рамы
        public bool Brake;               //Тормозное

        public bool Effect;              //Есть эффекты
        public bool EffectBrake;         //Есть эффекты для тормоза
        public bool EffectExhaustPipe;   //Ест эффекты для выхлопной трубы

        //Создать
        public WheelData(Wheel _Wheel)
        {
            M = _Wheel.M;
            I = _Wheel.I;
            R = _Wheel.R;
            Position = _Wheel.Position;
            Direction = _Wheel.Direction;

            KFriction = _Wheel.KFriction;
            Elasticity = _Wheel.Elasticity;
            Damping = _Wheel.Damping;

            Steering = _Wheel.Steering;
            Drive = _Wheel.Drive;
            Frame = _Wheel.Frame;
            Brake = _Wheel.Brake;

            Effect = _Wheel.Effect;
            EffectBrake = _Wheel.EffectBrake;
            EffectExhaustPipe = _Wheel.EffectExhaustPipe;
        }

        //Применить к колесу
        public void ApplyToWheel(Wheel _Wheel)
        {
            // A zero Direction falls back to Position. Either way the direction is normalized to
            // unit length before it is stored.
            if (Direction == Vector3.Zero)
            {
                Direction = Position;
            }

            Direction.Normalize();

            // Frame wheels get fixed spring, damping and friction values, whatever was loaded.
            // Other wheels get friction 1, with mass and inertia derived from R.
            if (Frame)
            {
                Elasticity = 200000;
                Damping = 10000;
                KFriction = 0.4f;
            }
            else
            {
                KFriction = 1.0f;
                // M = 400*R^3 and I = M*R^2/2, the formula for a solid disc; for example, R = 0.3
                // gives M = 10.8 and I = 0.486. These writes also change this struct's own fields,
                // so a later Save on the same instance stores the derived values.
                M = R * R * R * 400;
                I = M / 2 * R * R;
            }

            _Wheel.M = M;
            _Wheel.I = I;
            _Wheel.R = R;
            _Wheel.Position = Position;
            _Wheel.Direction = Direction;
            
            _Wheel.KFriction = KFriction;
            _Wheel.Elasticity = Elasticity;
            _Wheel.Damping = Damping;

            _Wheel.Steering = Steering;
            _Wheel.Drive = Drive;
            _Wheel.Frame = Frame;
            _Wheel.Brake = Brake;

            _Wheel.Effect = Effect;
            _Wheel.EffectBrake = EffectBrake;
            _Wheel.EffectExhaustPipe = EffectExhaustPipe;
        }

        //Сохранить
        public byte[] Save()
        {
            return Data_Helper.DataHalper.StructToArray(this);
        }

        //Загрузить
        public static WheelData Load(byte[] _Data)
        {
            // Load casts the helper's result back to WheelData and is meant for bytes produced by
            // Save.
            return (WheelData)Data_Helper.DataHalper.ArrayToStruct(_Data, typeof(WheelData));
        }
    }
}
