/*
 * Drives the car's audio from its physics state on each Update call. The constructor loads looping
 * engine, skid and rolling sounds, starts them all at zero volume and sets the loudness multiplier
 * SoudK to 3. Update then only adjusts their volume and pitch, plays one-shot hit and shot
 * effects, and rolls a random chance to call the car's EngineShot. Timing uses DateTime ticks (100
 * ns) kept between calls, so cooldowns and the shot chance depend on how often Update runs. When
 * the sound is disabled or no car is given, the loops keep playing silently.
 */
namespace Car_Engine
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;

    public class CarSound
    {
        public SoundEffectInstance CarEngineSound;
        public SoundEffectInstance WheelsAsphaltSkeedSound;
        public SoundEffectInstance WheelsGravelSkeedSound;
        public SoundEffectInstance WheelsAsphaltRideSound;
        public SoundEffectInstance WheelsGravelRideSound;

        public List<SoundEffectInstance> Sounds = new List<SoundEffectInstance>();
        public List<SoundEffect> FrameHitSounds = new List<SoundEffect>();
        public List<SoundEffect> EnginSoundEffects = new List<SoundEffect>();
        public SoundEffect EnginSoundEffect;
        public SoundEffect EnginSoundShotEffect;
        ContentManager Content;
        public bool Enable;
        long LastUpdateTime;

        long LastEngineSoundTime;
        long LastEngineShotTime;

        long LastFrameHitTime;

        float EnginePower;
        float SkeedPower;

        Random Rnd = new Random();

        public bool NeedToShoot = false;

        public float SoudK = 1;

        public CarSound(ContentManager _Content)
        {
            this.Content = _Content;
            this.CarEngineSound = this.Content.Load<SoundEffect>(@"Sounds\engine-loop-1-normalized").CreateInstance();

            this.WheelsAsphaltSkeedSound = this.Content.Load<SoundEffect>(@"Sounds\Tarm_Skeed").CreateInstance();
            this.WheelsAsphaltRideSound = this.Content.Load<SoundEffect>(@"Sounds\Tarm_Ride").CreateInstance();
            this.WheelsGravelSkeedSound = this.Content.Load<SoundEffect>(@"Sounds\Gravel_Skeed").CreateInstance();
            this.WheelsGravelRideSound = this.Content.Load<SoundEffect>(@"Sounds\gravel2").CreateInstance();
            this.FrameHitSounds.Add(this.Content.Load<SoundEffect>(@"Sounds\Hits\1"));
            this.FrameHitSounds.Add(this.Content.Load<SoundEffect>(@"Sounds\Hits\2"));
            this.FrameHitSounds.Add(this.Content.Load<SoundEffect>(@"Sounds\Hits\3"));
            this.FrameHitSounds.Add(this.Content.Load<SoundEffect>(@"Sounds\Hits\4"));
            this.FrameHitSounds.Add(this.Content.Load<SoundEffect>(@"Sounds\Hits\5"));

            this.EnginSoundEffects.Add(this.Content.Load<SoundEffect>(@"Sounds\Shots\1"));
            this.EnginSoundEffects.Add(this.Content.Load<SoundEffect>(@"Sounds\Shots\2"));
            this.EnginSoundEffects.Add(this.Content.Load<SoundEffect>(@"Sounds\Shots\3"));

            this.EnginSoundShotEffect = this.Content.Load<SoundEffect>(@"Sounds\engine_shot");

            this.CarEngineSound.IsLooped = true;
            this.WheelsAsphaltSkeedSound.IsLooped = true;
            this.WheelsGravelSkeedSound.IsLooped = true;
            this.WheelsAsphaltRideSound.IsLooped = true;
            this.WheelsGravelRideSound.IsLooped = true;

            this.CarEngineSound.Volume = 0;
            this.WheelsAsphaltSkeedSound.Volume = 0;
            this.WheelsGravelSkeedSound.Volume = 0;
            this.WheelsAsphaltRideSound.Volume = 0;
            this.WheelsGravelRideSound.Volume = 0;

            // The loops are started here at volume 0 and are not stopped anywhere in this class.
            // Update fades them in and out.
            this.CarEngineSound.Play();
            this.WheelsAsphaltSkeedSound.Play();
            this.WheelsGravelSkeedSound.Play();
            this.WheelsAsphaltRideSound.Play();
            this.WheelsGravelRideSound.Play();

            // Overrides the field's initial value of 1. Volumes below are multiplied by this, so
            // engine volume ranges from 0.15 to 0.375.
            this.SoudK = 3;
        }

        /// <summary>
        /// Loops forever, sleeping 1000 / Lerp(4, 20, EnginePower) ms on each pass: power 0 gives
        /// 250 ms and power 1 gives 50 ms.
        /// </summary>
        void EngineThread()
        {
            float Per;
            while (true)
            {
                Per = this.EnginePower;
                float Per2;
                if (this.Enable)
                {
                    this.Rnd.Next(this.EnginSoundEffects.Count);
                }

                Per2 = MathHelper.Lerp(4, 20, (Per));
                Thread.Sleep((int)(1000 / Per2));
            }
        }

        public void Update(Car _Car)
        {
            // DateTime ticks, 10,000,000 per second. All the cooldowns below compare against this
            // value.
            long NowTime = DateTime.Now.Ticks;
            this.Rnd.NextDouble();

            // Uniform in [0, 1). It is compared at the end against this update's engine-shot
            // probability.
            float Per = (float)this.Rnd.NextDouble();
            this.Rnd.NextDouble();

            if (this.Enable && _Car != null)
            {
                // For egas in 0..1, pitch runs from -1 to 1, the full pitch range. Volume runs
                // from 0.05 to 0.125 before SoudK is applied.
                float egas = Math.Abs(_Car.Physics.egas);
                this.EnginePower = egas;
                this.CarEngineSound.Volume = MathHelper.Lerp(0.05f, 0.125f, egas) * this.SoudK;
                this.CarEngineSound.Pitch = (egas * 2) - 1;
                float WheelsAsphaltSkeedSoundV = 0;
                float WheelsGravelSkeedSoundV = 0;
                float WheelsAsphaltRideSoundV = 0;
                float WheelsGravelRideSoundV = 0;
                // Sums contributions from every element, each cast to Wheel; airborne ones add
                // nothing. Contact with asphalt or markings by a non-frame element feeds the
                // asphalt channels. Anything else, including frame contact, feeds the gravel
                // channels.
                foreach (Wheel W in _Car.Physics.Elements)
                {
                    if (!W.Fly)
                    {
                        if ((W.Material == (int)TrackMaterials.Asphalt || W.Material == (int)TrackMaterials.Markings) && !W.Frame)
                        {
                            // Asphalt skid grows with squared slip speed. A surface speed of 20 at
                            // DownForce 5000 or more adds 400/1000 = 0.4, and lighter load scales
                            // it down linearly.
                            WheelsAsphaltSkeedSoundV += (W.SurfaceVelocity.LengthSquared() / 1000) * Math.Min(W.DownForce / 5000, 1);
                            WheelsAsphaltRideSoundV += Math.Abs(W.Spin) / 700;
                        }
                        else
                        {
                            // Gravel skid uses linear slip speed, so a speed of 20 also adds 0.4
                            // but grows more slowly beyond that.
                            WheelsGravelSkeedSoundV += (W.SurfaceVelocity.Length() / 50) * Math.Min(W.DownForce / 5000, 1);
                            WheelsGravelRideSoundV += Math.Abs(W.Spin) / 1700;
                        }
                    }

                    if (!W.Fly)
                    {
                        if (W.Frame)
                        {
                            // A hit sound needs force above 40000 and 3,000,000 ticks (0.3 s)
                            // since the previous one. Its volume is F²/3e10 × SoudK, capped at 1:
                            // F = 50000 gives 0.25, and F = 100000 reaches the cap.
                            if (W.MaxCollisionForce > 40000 && NowTime - this.LastFrameHitTime > 3000000)
                            {
                                this.FrameHitSounds[this.Rnd.Next(this.FrameHitSounds.Count)].Play(Math.Min((W.MaxCollisionForce * W.MaxCollisionForce) / 30000000000 * this.SoudK, 1), 0, 0);
                                this.LastFrameHitTime = NowTime;
                            }

                            // Reset after each check so the next update sees only collisions
                            // recorded since then. Airborne elements keep their value.
                            W.MaxCollisionForce = 0;
                        }
                    }
                }

                // Each summed level is capped at 1 before mixing.
                if (WheelsAsphaltSkeedSoundV > 1)
                {
                    WheelsAsphaltSkeedSoundV = 1;
                }

                if (WheelsGravelSkeedSoundV > 1)
                {
                    WheelsGravelSkeedSoundV = 1;
                }

                if (WheelsAsphaltRideSoundV > 1)
                {
                    WheelsAsphaltRideSoundV = 1;
                }

                if (WheelsGravelRideSoundV > 1)
                {
                    WheelsGravelRideSoundV = 1;
                }

                // Gravel skid rises fast (20% of the gap per update) and decays slowly (3%). The
                // test compares the current volume with the capped level, while the target is that
                // level × 0.3 × SoudK, which is 0.9 at level 1. Asphalt skid below uses 20% in
                // both directions.
                if (this.WheelsGravelSkeedSound.Volume < WheelsGravelSkeedSoundV)
                {
                    this.WheelsGravelSkeedSound.Volume = MathHelper.Lerp(this.WheelsGravelSkeedSound.Volume, WheelsGravelSkeedSoundV * 0.3f * this.SoudK, 0.2f);
                }
                else
                {
                    this.WheelsGravelSkeedSound.Volume = MathHelper.Lerp(this.WheelsGravelSkeedSound.Volume, WheelsGravelSkeedSoundV * 0.3f * this.SoudK, 0.03f);
                }

                if (this.WheelsAsphaltSkeedSound.Volume < WheelsAsphaltSkeedSoundV)
                {
                    this.WheelsAsphaltSkeedSound.Volume = MathHelper.Lerp(this.WheelsAsphaltSkeedSound.Volume, WheelsAsphaltSkeedSoundV * 0.3f * this.SoudK, 0.2f);
                }
                else
                {
                    this.WheelsAsphaltSkeedSound.Volume = MathHelper.Lerp(this.WheelsAsphaltSkeedSound.Volume, WheelsAsphaltSkeedSoundV * 0.3f * this.SoudK, 0.2f);
                }

                // Rolling volumes are hard caps: 0.2 × 3 = 0.6 on asphalt and 0.07 × 3 = 0.21 on
                // gravel. Asphalt pitch runs from -0.5 at level 0 to 0.3 at level 1.
                this.WheelsAsphaltRideSound.Volume = Math.Min(WheelsAsphaltRideSoundV, 0.2f) * this.SoudK;

                this.WheelsAsphaltRideSound.Pitch = MathHelper.Lerp(-0.5f, 0.3f, WheelsAsphaltRideSoundV);

                this.WheelsGravelRideSound.Volume = Math.Min(WheelsGravelRideSoundV, 0.07f) * this.SoudK;
                int SoundId;
                // A request set from outside plays at most one random shot effect per 300000 ticks
                // (30 ms), at volume 0.03 at zero throttle up to 0.3 at full. The flag clears even
                // inside the cooldown, so requests made then are dropped.
                if (this.NeedToShoot)
                {
                    if (NowTime - this.LastEngineShotTime > 300000)
                    {
                        SoundId = this.Rnd.Next(this.EnginSoundEffects.Count);

                        // A disposed effect is skipped but still starts the cooldown.
                        if (!this.EnginSoundEffects[SoundId].IsDisposed)
                        {
                            this.EnginSoundEffects[SoundId].Play(MathHelper.Lerp(0.1f, 1, egas) * 0.3f, 0, 0);
                        }

                        this.LastEngineShotTime = NowTime;
                    }

                    this.NeedToShoot = false;
                }

                // Resets once the elapsed time, in 40 ms units, exceeds 1 - egas. At egas 0.5 that
                // happens after 20 ms; at full throttle it happens on every update.
                if (1 - egas < (NowTime - this.LastEngineSoundTime) / (400000.0))
                {
                    this.LastEngineSoundTime = NowTime;
                }

                // Positive when |egas| exceeds |egas2|, weighted by |egas| squared. For example,
                // egas 1 and egas2 0.8 give 0.2.
                float Power = (Math.Abs(_Car.Physics.egas) - Math.Abs(_Car.Physics.egas2)) * Math.Abs(_Car.Physics.egas) * Math.Abs(_Car.Physics.egas);
                // Time since the previous Update, in tenths of a second (1,000,000 ticks each).
                float Dtime = (float)((NowTime - this.LastUpdateTime) / 1000000.0);

                // The shot chance per update is Dtime × Power × 5. With Power 0.2 and a 16 ms
                // frame (Dtime 0.16), that is 0.16, about one update in six.
                if (Per < Dtime * Power * 5)
                {
                    _Car.Physics.EngineShot();
                }
            }
            else
            {
                // The loops are muted, not stopped, so enabling again resumes them without another
                // Play call.
                this.CarEngineSound.Volume = 0;
                this.WheelsAsphaltSkeedSound.Volume = 0;
                this.WheelsGravelSkeedSound.Volume = 0;
                this.WheelsAsphaltRideSound.Volume = 0;
                this.WheelsGravelRideSound.Volume = 0;
            }

            // Set on both branches, so after re-enabling, Dtime covers only the gap since the
            // previous call.
            this.LastUpdateTime = NowTime;
        }
    }
}
