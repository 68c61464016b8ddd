// Stand-in for SharpUnit: the assertions the tests call; a failed one throws TestException.
using System;

namespace SharpUnit
{
    public class TestException : Exception
    {
        public TestException(string message) : base(message) {}
    }

    public static class Assert
    {
        public static void True(bool boolean) { True(boolean, "Expected true"); }

        public static void True(bool boolean, string msg)
        {
            if (!boolean) throw new TestException(msg);
        }

        public static void False(bool boolean) { False(boolean, "Expected false"); }

        public static void False(bool boolean, string msg) { True(!boolean, msg); }

        public static void Null(object obj) { True(obj == null, "Expected null, got " + obj); }

        public static void NotNull(object obj) { True(obj != null, "Expected not null"); }

        public static void Equal(int wanted, int got) { Equal(wanted, got, null); }

        public static void Equal(int wanted, int got, string msg) { Equal((long)wanted, (long)got, msg); }

        public static void Equal(long wanted, long got) { Equal(wanted, got, null); }

        public static void Equal(long wanted, long got, string msg)
        {
            True(wanted == got, msg ?? "Expected " + wanted + ", got " + got);
        }

        public static void Equal(float wanted, float got) { True(wanted == got, "Expected " + wanted + ", got " + got); }

        public static void Equal(string wanted, string got) { Equal(wanted, got, null); }

        public static void Equal(string wanted, string got, string msg)
        {
            True(wanted == got, msg ?? "Expected '" + wanted + "', got '" + got + "'");
        }

        public static void Equal(object wanted, object got) { Equal(wanted, got, null); }

        public static void Equal(object wanted, object got, string msg)
        {
            bool same = Equals(wanted, got);
            if (!same && IsWholeNumber(wanted) && IsWholeNumber(got)) {
                same = Convert.ToInt64(wanted) == Convert.ToInt64(got);
            }
            True(same, msg ?? "Expected " + wanted + ", got " + got);
        }

        static bool IsWholeNumber(object o)
        {
            return o is int || o is long || o is short || o is byte || o is uint;
        }
    }
}
