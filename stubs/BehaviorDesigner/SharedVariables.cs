// Stand-in for Behavior Designer's shared variables (BehaviorDesigner.Runtime; the asset is not rebuilt): a named
// value a tree shares between its tasks, typed through SharedVariable<T>, with the built-in Shared* kinds the game
// names and their implicit conversions from the plain value.
using System;
using System.Globalization;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
    [Serializable, Newtonsoft.Json.JsonConverter(typeof(SharedVariableJson))]
    public abstract class SharedVariable
    {
        public string Name { get; set; }
        public abstract object GetValue();
        public abstract void SetValue(object value);
        internal SharedVariable CloneVariable() => (SharedVariable)MemberwiseClone();
    }

    [Serializable]
    public abstract class SharedVariable<T> : SharedVariable
    {
        protected T mValue;

        public T Value { get => mValue; set => mValue = value; }

        public override object GetValue() => mValue;

        // Accepts the value as T, or converts it (a boxed int into a short, float or enum field and the like).
        public override void SetValue(object value)
        {
            if (value is T typed) { mValue = typed; return; }
            if (value == null) { mValue = default; return; }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            mValue = (T)(target.IsEnum ? Enum.ToObject(target, value) : Convert.ChangeType(value, target, CultureInfo.InvariantCulture));
        }

        public override string ToString() => mValue == null ? "null" : mValue.ToString();
    }

    [Serializable] public class SharedFloat : SharedVariable<float> { public static implicit operator SharedFloat(float value) => new SharedFloat { mValue = value }; }
    [Serializable] public class SharedInt : SharedVariable<int> { public static implicit operator SharedInt(int value) => new SharedInt { mValue = value }; }
    [Serializable] public class SharedBool : SharedVariable<bool> { public static implicit operator SharedBool(bool value) => new SharedBool { mValue = value }; }
    [Serializable] public class SharedVector2 : SharedVariable<Vector2> { public static implicit operator SharedVector2(Vector2 value) => new SharedVector2 { mValue = value }; }
    [Serializable] public class SharedVector3 : SharedVariable<Vector3> { public static implicit operator SharedVector3(Vector3 value) => new SharedVector3 { mValue = value }; }
    [Serializable] public class SharedQuaternion : SharedVariable<Quaternion> { public static implicit operator SharedQuaternion(Quaternion value) => new SharedQuaternion { mValue = value }; }
    [Serializable] public class SharedGameObject : SharedVariable<GameObject> { public static implicit operator SharedGameObject(GameObject value) => new SharedGameObject { mValue = value }; }
}
