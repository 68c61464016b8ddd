// Stand-in for SharpUnit's runner: runs every [UnitTest] of every TestCase in an assembly,
// prints each failure and ends with "N passed, N failed". A test also fails when `logged` (the host's
// log) answers an exception logged while it ran.
using System;
using System.Linq;
using System.Reflection;

namespace SharpUnit
{
    public static class TestRunner
    {
        public static int RunAll(Assembly assembly, string filter = null, Func<string> logged = null)
        {
            int passed = 0, failed = 0;
            var cases = assembly.GetTypes()
                .Where(t => typeof(TestCase).IsAssignableFrom(t) && !t.IsAbstract)
                .OrderBy(t => t.Name);
            foreach (Type type in cases) {
                foreach (MethodInfo method in type.GetMethods().Where(m => m.GetCustomAttribute<UnitTest>() != null)) {
                    string name = type.Name + "." + method.Name;
                    if (filter != null && !name.Contains(filter)) continue;
                    TestCase test = null;
                    try {
                        if (logged != null) logged();
                        test = (TestCase)Activator.CreateInstance(type);
                        test.SetUp();
                        try {
                            method.Invoke(test, null);
                        } finally {
                            test.TearDown();
                        }
                        string message = logged != null ? logged() : null;
                        if (message != null) throw new TestException("logged " + message);
                        passed++;
                    } catch (Exception e) {
                        Exception cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                        failed++;
                        Console.WriteLine("FAILED " + name + ": " + cause.Message);
                        if (!(cause is TestException)) Console.WriteLine(cause.StackTrace);
                    }
                }
            }
            Console.WriteLine(passed + " passed, " + failed + " failed");
            return failed == 0 ? 0 : 1;
        }
    }
}
