/*
 * Static checks that throw a plain System.Exception carrying a message whenever an expected truth,
 * nullness or equality does not hold. Inconclusive and Fail throw that exception unconditionally
 * with the caller's message.
 */
using System;

namespace PlatinumView
{
    public static class Assert
    {
        public static void IsTrue(bool condition)
        {
            if(!condition)
            {
                throw new Exception("Condition is not true");
            }
        }
        public static void IsFalse(bool condition)
        {
            if (condition)
            {
                throw new Exception("Condition is not false");
            }
        }
        public static void IsNotNull(object o)
        {
            if (o == null)
            {
                throw new Exception(o + " is null");
            }
        }
        public static void IsNull(object o)
        {
            if (o != null)
            {
                throw new Exception(o + " is not null");
            }
        }
        public static void Inconclusive(string message)
        {
            throw new Exception(message);
        }
        public static void Fail (string message)
        {
            throw new Exception(message);
        }
        public static void AreEqual<T>(T o1, T o2)
        {
            // Equality goes through the first argument's Equals override, so value types compare
            // by value. A null first argument throws NullReferenceException from this call instead
            // of the message exception.
            if (!o1.Equals(o2))
            {
                throw new Exception(o1 + " and " + o2 + " are not equal");
            }
        }
    }
}
