// Part of the plain engine stand-in: UnityEngine.Assertions (a failed assertion throws AssertionException, as in
// development players with assertions raised as exceptions) and UnityEngine.Animations' axis flags.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        readonly string m_UserMessage;
        public AssertionException(string message, string userMessage) : base(message) { m_UserMessage = userMessage; }
        public override string Message { get { return m_UserMessage != null ? base.Message + '\n' + m_UserMessage : base.Message; } }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(userMessage != null ? message + '\n' + userMessage : message);
        }

        public static void IsTrue(bool condition) { IsTrue(condition, null); }
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) { IsFalse(condition, null); }
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull<T>(T value) where T : class { IsNull(value, null); }
        public static void IsNull<T>(T value, string message) where T : class { if (!(value == null || value is Object o && o == null)) Fail("Value was not Null", message); }
        public static void IsNotNull<T>(T value) where T : class { IsNotNull(value, null); }
        public static void IsNotNull<T>(T value, string message) where T : class { if (value == null || value is Object o && o == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) { AreEqual(expected, actual, null); }
        public static void AreEqual<T>(T expected, T actual, string message) { if (!EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message); }
        public static void AreNotEqual<T>(T expected, T actual) { AreNotEqual(expected, actual, null); }
        public static void AreNotEqual<T>(T expected, T actual, string message) { if (EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message); }
        public static void AreApproximatelyEqual(float expected, float actual) { AreApproximatelyEqual(expected, actual, null); }
        public static void AreApproximatelyEqual(float expected, float actual, string message) { if (Math.Abs(actual - expected) > 0.00001f) Fail("Values are not close enough.", message); }
    }
}

namespace UnityEngine.Animations
{
    [Flags]
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}
