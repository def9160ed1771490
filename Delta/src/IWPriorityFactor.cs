/*
 * Decides when a synchronised value is worth sending, and converts such values to and from
 * fixed-layout byte buffers. Each offset registered with AddFactor gets a nested factor object,
 * and every UpdateValue adds the size of the change to that object's accumulated factor.
 * SendRequest approves a send when the factor plus elapsed time crosses the threshold and the
 * offset's minimum interval has passed. It then resets the factor so GetSendBuffer can pack the
 * latest value. The static Unpack overloads read the same layouts back, and calls on unregistered
 * offsets do nothing or return defaults.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IWPriorityFactor
{
    public enum MoveType
    {
        GlobalWalk,
        GlobalRun,
        LocalWalk,
        LocalRun
    }

    public static bool IsLocal(MoveType moveType)
    {
        if (moveType == MoveType.LocalWalk ||
            moveType == MoveType.LocalRun)
            return true;
        return false;
    }

    /// <summary>
    /// Any value that is not LocalWalk or LocalRun counts as global, including integers outside the
    /// enum.
    /// </summary>
    public static bool IsGlobal(MoveType moveType)
    {
        return !IsLocal(moveType);
    }

    /// <summary>
    /// Inside this class the name Transform means this struct, not UnityEngine.Transform; Rot holds
    /// Euler angles, since TransformFactor feeds it to Quaternion.Euler.
    /// </summary>
    public struct Transform
    {
        public Vector3 Pos;
        public Vector3 Rot;
        public int moveType;
    }

    public struct TransformVelocity
    {
        public Vector3 Velocity;
        public Vector3 AngularVelocity;
        public float MaxAngularVelocity;
    }

    public struct TransformParent
    {
        public Vector3 Pos;
        public Vector3 Rot;
        public int moveType;
        public ulong SyncObjId;
        public bool isAttach;
    }

    public const float POS_THRESHOLD = 0.1f;
    public const float ROT_THRESHOLD = 0.1f;

    public const float TRANSFORM_THRESHOLD = 0.1f;
    public const float TRANSFORM_VELOCITY_THRESHOLD = 0.1f;
    public const float ANGULAR_VELOCITY_THRESHOLD = 0.1f;
    public const float MAX_ANGULAR_VELOCITY_THRESHOLD = 0.1f;

    public const float VOICE_THRESHOLD = 0.1f;
    /// <summary>
    /// Factor added per second since the last approved send of any offset, so elapsed time alone
    /// eventually triggers a send.
    /// </summary>
    public const float TIME_WEIGHT = 0.1f;

    public const int BOOLEAN_LEN = 1;
    public const int INT_LEN = 4;
    public const int FLOAT_LEN = 4;
    public const int VECTOR3_LEN = 12;
    public const int TRANSFORM_LEN = 28; // Vector3 + Vector3 + Int
    public const int TRANSFORM_VELOCITY_LEN = 28; // Vector3 + Vector3 + Float
    public const int PARENT_INFO_LEN = 37; // Vector3 + Vector3 + Int + ulong + bool

    public static void Unpack(ref Vector3 v, byte[] data)
    {
        v.x = MrsGen.get_f32(data, 0);
        v.y = MrsGen.get_f32(data, 4);
        v.z = MrsGen.get_f32(data, 8);
    }

    /// <summary>
    /// Offsets match TransformFactor.SendBuffer: six floats at 0 to 20 and the int at 24, 28 bytes
    /// in all.
    /// </summary>
    public static void Unpack(ref Transform t, byte[] data)
    {
        t.Pos.x = MrsGen.get_f32(data, 0);
        t.Pos.y = MrsGen.get_f32(data, 4);
        t.Pos.z = MrsGen.get_f32(data, 8);
        t.Rot.x = MrsGen.get_f32(data, 12);
        t.Rot.y = MrsGen.get_f32(data, 16);
        t.Rot.z = MrsGen.get_f32(data, 20);
        t.moveType = MrsGen.get_i32(data, 24);
    }

    public static void Unpack(ref TransformVelocity t, byte[] data)
    {
        t.Velocity.x = MrsGen.get_f32(data, 0);
        t.Velocity.y = MrsGen.get_f32(data, 4);
        t.Velocity.z = MrsGen.get_f32(data, 8);
        t.AngularVelocity.x = MrsGen.get_f32(data, 12);
        t.AngularVelocity.y = MrsGen.get_f32(data, 16);
        t.AngularVelocity.z = MrsGen.get_f32(data, 20);
        t.MaxAngularVelocity = MrsGen.get_f32(data, 24);
    }
    
    /// <summary>
    /// Same layout as Transform plus the ulong at 28 and the bool at 36, giving the 37 bytes of
    /// PARENT_INFO_LEN.
    /// </summary>
    public static void Unpack(ref TransformParent t, byte[] data)
    {
        t.Pos.x = MrsGen.get_f32(data, 0);
        t.Pos.y = MrsGen.get_f32(data, 4);
        t.Pos.z = MrsGen.get_f32(data, 8);
        t.Rot.x = MrsGen.get_f32(data, 12);
        t.Rot.y = MrsGen.get_f32(data, 16);
        t.Rot.z = MrsGen.get_f32(data, 20);
        t.moveType = MrsGen.get_i32(data, 24);
        t.SyncObjId = MrsGen.get_u64(data, 28);
        t.isAttach = MrsGen.get_bool(data, 36);
    }

    private Dictionary<ushort, FactorCheck> factors 
        = new Dictionary<ushort, FactorCheck>();
    /// <summary>
    /// Shared by all offsets and moved only when some send is approved, so a send on one offset
    /// shortens the time bonus for the others.
    /// </summary>
    private float lastCheckTime;

    public bool SendRequest(ushort offset, ref float pf)
    {
        // pf receives the accumulated factor before any reset, whether or not the send is
        // approved; an unregistered offset returns false and leaves pf unchanged.
        if (factors.ContainsKey(offset))
        {
            float now = Time.realtimeSinceStartup;
            // Example with threshold 0.1: factor 0.05 and 0.6 s since the last approved send give
            // 0.05 + 0.06 = 0.11 > 0.1, so the send goes ahead if this offset's interval has also
            // passed; with factor 0 the wait must exceed 1 s.
            float timeFactor = now - lastCheckTime;

            bool ret = factors[offset].SendRequest(ref pf, now, timeFactor);
            if (ret)
                lastCheckTime = now;
            
            return ret;
        }
        return false;
    }

    public void AddFactor<T>(ushort offset, float threshold)
    {
        // A second call for an already registered offset is ignored, keeping the first type and
        // threshold.
        if (!factors.ContainsKey(offset))
        {
            // The nested class is found by name: float yields IWPriorityFactor+SingleFactor, int
            // Int32Factor, bool BooleanFactor and Vector3 Vector3Factor. Only T types with a
            // matching nested class can be registered; any other T logs an error.
            string name = this.GetType().Name + "+" + typeof(T).Name + "Factor";
            Type t = Type.GetType(name);
            if (t != null)
            {
                var created = Activator.CreateInstance(t) as FactorUnit<T>;
                created.Threshold = threshold;
                factors.Add(offset, created);
            }
            else
            {
                Debug.LogError("AddFactor Fail. No this type: " + name);
            }
        }
    }

    public void UpdateValue<T>(ushort offset, T value)
    {
        if (factors.ContainsKey(offset))
        {
            // A T other than the registered one makes the cast null, and the update is dropped
            // without error.
            FactorUnit<T> fu = factors[offset] as FactorUnit<T>;
            if (fu != null)
            {
                fu.UpdateValue(value);
            }
        }
    }
    
    public T GetValue<T>(ushort offset)
    {
        if (factors.ContainsKey(offset))
        {
            FactorUnit<T> fu = factors[offset] as FactorUnit<T>;
            if (fu != null)
            {
                return fu.Value;
            }
        }
        // Unregistered offsets and type mismatches both return default(T), which cannot be told
        // apart from a stored default.
        return default(T);
    }

    public byte[] GetSendBuffer(ushort offset)
    {
        if (factors.ContainsKey(offset))
        {
            return factors[offset].SendBuffer();
        }
        return null;
    }

    public double GetSendTimeThreshold(ushort offset)
    {
        if (factors.ContainsKey(offset))
        {
            return factors[offset].sendTimeThreshold;
        }
        // An unregistered offset reads 0, not the 0.5 s default.
        return 0;
    }

    public void SetSendTimeThreshold(ushort offset, double sendTimeThreshold)
    {
        if (factors.ContainsKey(offset))
        {
            factors[offset].sendTimeThreshold = sendTimeThreshold;
        }
    }

    abstract class FactorCheck
    {
        public double sendTimeThreshold {
            get { return sendTimeThreshold_; }
            set { sendTimeThreshold_ = value; }
        }
        /// <summary>
        /// Default minimum gap, in Time.realtimeSinceStartup seconds, between approved sends of one
        /// offset.
        /// </summary>
        public const double SEND_TIME_THRESHOLD = 0.5;
        private double sendTimeThreshold_ = SEND_TIME_THRESHOLD;
        public double lastSend;
        public float factor;
        public float Threshold;

        public virtual byte[] SendBuffer() { return null; }

        public bool SendRequest(ref float pf, float now, float timeFactor)
        {
            pf = factor;
            bool overFactor = factor + timeFactor * TIME_WEIGHT > Threshold;
            bool olderSendTime = now - lastSend > sendTimeThreshold_;
            if (overFactor && olderSendTime)
            {
                // Resetting to 0 discards the change counted so far; lastSend starts at 0, so the
                // first check passes once the clock exceeds the interval.
                factor = 0;
                lastSend = now;
                return true;
            }

            return false;
        }
    }

    abstract class FactorUnit<T> : FactorCheck
    {
        public T Value;

        public virtual float Compute(T newValue)
        {
            return 0;
        }

        public void UpdateValue(T newValue)
        {
            // Compute sees the previous Value before it is replaced; the first update compares
            // against default(T), such as a zero vector or false.
            float df = Compute(newValue);
            factor += df;
            Value = newValue;
        }
    }

    class Vector3Factor : FactorUnit<Vector3>
    {
        public override float Compute(Vector3 newValue)
        {
            return Vector3.Distance(Value, newValue);
        }

        public override byte[] SendBuffer()
        {
            byte[] buffer = new byte[VECTOR3_LEN];
            MrsGen.set_f32(buffer, 0, Value.x);
            MrsGen.set_f32(buffer, 4, Value.y);
            MrsGen.set_f32(buffer, 8, Value.z);
            return buffer;
        }
    }
    
    class QuaternionFactor : FactorUnit<Quaternion>
    {
        public override float Compute(Quaternion newValue)
        {
            // Degrees become radians so rotation adds on a scale comparable to distance: a 90
            // degree turn adds about 1.571.
            return Quaternion.Angle(newValue, Value) * Mathf.Deg2Rad;
        }

        public override byte[] SendBuffer()
        {
            // Rotation is sent as three Euler angles in degrees, 12 bytes, not as the four
            // quaternion components.
            byte[] buffer = new byte[VECTOR3_LEN];
            MrsGen.set_f32(buffer, 0, Value.eulerAngles.x);
            MrsGen.set_f32(buffer, 4, Value.eulerAngles.y);
            MrsGen.set_f32(buffer, 8, Value.eulerAngles.z);
            return buffer;
        }
    }

    class SingleFactor : FactorUnit<float>
    {
        public override float Compute(float newValue)
        {
            return Mathf.Abs(newValue - Value);
        }

        public override byte[] SendBuffer()
        {
            byte[] buffer = new byte[FLOAT_LEN];
            MrsGen.set_f32(buffer, 0, Value);
            return buffer;
        }
    }

    class BooleanFactor : FactorUnit<bool>
    {
        public override float Compute(bool newValue)
        {
            // Any change adds float.MaxValue, forcing a send at the next time-allowed check; a
            // second change first may push factor to infinity, which still exceeds the threshold
            // and is reset to 0 on send.
            if (newValue != Value)
                return float.MaxValue;
            return 0;
        }

        public override byte[] SendBuffer()
        {
            byte[] buffer = new byte[BOOLEAN_LEN];
            MrsGen.set_bool(buffer, 0, Value);
            return buffer;
        }
    }

    class Int32Factor : FactorUnit<int>
    {
        public override float Compute(int newValue)
        {
            // Same rule as BooleanFactor: any change forces a send.
            if (newValue != Value)
                return float.MaxValue;
            return 0;
        }

        public override byte[] SendBuffer()
        {
            byte[] buffer = new byte[INT_LEN];
            MrsGen.set_i32(buffer, 0, Value);
            return buffer;
        }
    }

    class TransformFactor : FactorUnit<Transform>
    {
        public override float Compute(Transform newValue)
        {
            // moveType does not contribute, so a change in it alone adds nothing, though it is
            // packed at offset 24.
            return Vector3.Distance(Value.Pos, newValue.Pos) +
                Quaternion.Angle(Quaternion.Euler(Value.Rot), Quaternion.Euler(newValue.Rot)) * Mathf.Deg2Rad;
        }

        public override byte[] SendBuffer()
        {
            byte[] buffer = new byte[TRANSFORM_LEN];
            MrsGen.set_f32(buffer, 0, Value.Pos.x);
            MrsGen.set_f32(buffer, 4, Value.Pos.y);
            MrsGen.set_f32(buffer, 8, Value.Pos.z);
            MrsGen.set_f32(buffer, 12, Value.Rot.x);
            MrsGen.set_f32(buffer, 16, Value.Rot.y);
            MrsGen.set_f32(buffer, 20, Value.Rot.z);
            MrsGen.set_i32(buffer, 24, Value.moveType);
            return buffer;
        }
    }
    
    class TransformVelocityFactor : FactorUnit<TransformVelocity>
    {
        public override float Compute(TransformVelocity newValue)
        {
            // The angular velocity difference is scaled by Deg2Rad, and the max angular velocity
            // difference is added as is.
            return Vector3.Distance(Value.Velocity, newValue.Velocity) +
                Vector3.Distance(Value.AngularVelocity, newValue.AngularVelocity) * Mathf.Deg2Rad +
                Mathf.Abs(Value.MaxAngularVelocity - newValue.MaxAngularVelocity);
        }

        public override byte[] SendBuffer()
        {
            byte[] buffer = new byte[TRANSFORM_VELOCITY_LEN];
            MrsGen.set_f32(buffer, 0, Value.Velocity.x);
            MrsGen.set_f32(buffer, 4, Value.Velocity.y);
            MrsGen.set_f32(buffer, 8, Value.Velocity.z);
            MrsGen.set_f32(buffer, 12, Value.AngularVelocity.x);
            MrsGen.set_f32(buffer, 16, Value.AngularVelocity.y);
            MrsGen.set_f32(buffer, 20, Value.AngularVelocity.z);
            MrsGen.set_f32(buffer, 24, Value.MaxAngularVelocity);
            return buffer;
        }
    }

    class TransformParentFactor : FactorUnit<TransformParent>
    {
        public override float Compute(TransformParent newValue)
        {
            // Only position and rotation count; changes in SyncObjId, isAttach or moveType alone
            // add nothing, though all are packed below.
            return Vector3.Distance(Value.Pos, newValue.Pos) +
                Quaternion.Angle(Quaternion.Euler(Value.Rot), Quaternion.Euler(newValue.Rot)) * Mathf.Deg2Rad;
        }

        public override byte[] SendBuffer()
        {
            byte[] buffer = new byte[PARENT_INFO_LEN];
            MrsGen.set_f32(buffer, 0, Value.Pos.x);
            MrsGen.set_f32(buffer, 4, Value.Pos.y);
            MrsGen.set_f32(buffer, 8, Value.Pos.z);
            MrsGen.set_f32(buffer, 12, Value.Rot.x);
            MrsGen.set_f32(buffer, 16, Value.Rot.y);
            MrsGen.set_f32(buffer, 20, Value.Rot.z);
            MrsGen.set_i32(buffer, 24, Value.moveType);
            MrsGen.set_u64(buffer, 28, Value.SyncObjId);
            MrsGen.set_bool(buffer, 36, Value.isAttach);
            return buffer;
        }
    }
}
